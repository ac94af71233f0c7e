/*
 * Declares polling for messages, reporting a saved render output and reporting a finished job.
 */
using Daldarix.Common.DataModel.RenderJob;

namespace Daldarix.Rendering.RenderExecutors.Manage
{
    public interface ICommunicationManagement
    {
        void DoPolling();
        void SendSaveRenderOutput(string fileName);
        void JobComplete(IRenderOutputDm output);
    }
}
