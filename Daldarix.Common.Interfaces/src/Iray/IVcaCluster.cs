using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Renderer;

namespace Daldarix.Common.Interfaces.Iray
{                
    /// <summary>
    /// A IVcaCluster class provides mechanisms to connect with a NVIDIA VCA cluster.
    /// </summary>
    public interface IVcaCluster : ICluster, IDisposable
    {        
        /// <summary>
        /// Fires when the cluster manager changes the node pool that has been made available for use.
        /// </summary>
        event EventHandler<EventArgs> NodePoolChanged;
      
        /// <summary>
        /// Returns a list of reserved nodes after a call to <see cref="ICluster.Connect"/> has
        /// been made successfully.
        /// </summary>
        IEnumerable<IClusterNode> GetReservedNodes();
    }
}
