/*
 * Holds three separate sets of viewport drawing extensions: main, pre and post. Each set has its
 * own enumerable view and its own register and unregister pair, so a caller must use the matching
 * pair.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.LorbeTra.ProjectDrawing.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IViewportDrawingExtensionManager
    {
        /// <summary>
        /// Gives only the main set, not the pre or post sets.
        /// </summary>
        IEnumerable<IViewportDrawingExtension> Extensions { get; }
        IEnumerable<IViewportDrawingExtension> PreExtensions { get; }
        IEnumerable<IViewportDrawingExtension> PostExtensions { get; }
        void RegisterExtension(IViewportDrawingExtension extension);
        void UnregisterExtension(IViewportDrawingExtension extension);
        void RegisterPreExtension(IViewportDrawingExtension extension);
        void UnregisterPreExtension(IViewportDrawingExtension extension);
        void RegisterPostExtension(IViewportDrawingExtension extension);
        void UnregisterPostExtension(IViewportDrawingExtension extension);
    }
}
