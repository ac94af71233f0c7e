using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Offline
{
    /// <summary>
    /// Whether a job runs on this machine or elsewhere; Queued is a job handed to the render queue.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public enum RenderLocation
    {
        Local,
        Remote,
        Queued
    }
}
