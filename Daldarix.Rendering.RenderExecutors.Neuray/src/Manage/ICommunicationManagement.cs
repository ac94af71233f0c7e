/*
 * Declares polling, plus notifications about saved render output and finished images, both given
 * by file name.
 */
namespace Daldarix.Rendering.RenderExecutors.Manage
{
    public interface ICommunicationManagement
    {
        void DoPolling();

        void SendSaveRenderOutput(string fileName);

        void ImageComplete(string filename);
    }
}
