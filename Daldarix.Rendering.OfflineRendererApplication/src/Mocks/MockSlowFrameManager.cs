/*
 * Implements ISlowFrameManager with empty methods, so slow-frame notices, frame completions and
 * shutdown calls are accepted and ignored.
 */
using Daldarix.Common.Interfaces.Threading;

namespace Daldarix.Rendering.OfflineRendererApplication.Mocks
{
    public class MockSlowFrameManager : ISlowFrameManager
    {
        public void NextFrameWillBeParticularlySlow()
        {
        }

        public void NextFrameWillBeParticularlySlow(string message)
        {
        }

        public void FrameRendered()
        {
        }

        public void Shutdown()
        {
        }
    }
}
