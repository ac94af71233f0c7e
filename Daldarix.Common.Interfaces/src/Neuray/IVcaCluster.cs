/*
 * An ICluster that also lists its reserved nodes and raises NodePoolChanged.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Interfaces.Neuray
{
    public interface IVcaCluster : ICluster, IDisposable
    {
        event EventHandler<EventArgs> NodePoolChanged;
        IEnumerable<IClusterNode> GetReservedNodes();
    }
}
