using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Offline
{
    /// <summary>
    /// Whether a job runs on this machine or elsewhere.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public enum RenderLocation
    {
        Local,
        Remote
    }
}
