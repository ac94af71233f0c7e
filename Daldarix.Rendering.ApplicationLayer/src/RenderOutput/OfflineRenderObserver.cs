/*
 * Dispatcher-bound type with nothing beyond its parameterless constructor.
 */
using System.Windows.Threading;

namespace Daldarix.Rendering.ApplicationLayer.RenderOutput
{
    public class OfflineRenderObserver : DispatcherObject
    {
        public OfflineRenderObserver() : base() { }
    }
}
