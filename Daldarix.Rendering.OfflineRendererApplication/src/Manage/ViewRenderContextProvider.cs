/*
 * Holds one view context reference, which stays null until assigned.
 */
namespace Daldarix.Rendering.OfflineRendererApplication.Manage
{
    public class ViewRenderContextProvider
    {
        public IOfflineRendererViewContext ViewRenderContext { get; set; }

    }
}
