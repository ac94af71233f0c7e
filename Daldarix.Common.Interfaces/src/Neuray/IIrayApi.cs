/*
 * Extends INeurayApi with a ClusterManager for cluster connections and a Touched event.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    [Obfuscation(Exclude = true)]
    public interface IIrayApi : INeurayApi, IDisposable
    {
        event EventHandler Touched;
        IClusterManager ClusterManager { get; }
    }
}
