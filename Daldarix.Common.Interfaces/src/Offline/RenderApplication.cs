using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Offline
{
    /// <summary>
    /// The applications that can take part in rendering.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public enum RenderApplication
    {
        /// <summary>
        /// Serializable enum: values are stored by name or number, so do not rename or reorder.
        /// </summary>
        Visualize,
        OfflineRenderer,
        Queue
    }
}
