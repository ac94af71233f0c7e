/*
 * Cluster states: good, uploading, or error.
 */
using Daldarix.Common.Base.Diagnostics;
using System.Reflection;

namespace Daldarix.Common.Interfaces.System
{
    [Obfuscation(Exclude = true)]
    public enum ClusterStateEnum
    {
        Good,
        Uploading,
        Error,
    }
}
