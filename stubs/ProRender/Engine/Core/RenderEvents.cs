// Stand-in for the ProRender engine's render messages (LANLETRA.ProRender.Engine.Core: RenderIterationStarted, RenderIterationComplete, RenderIterationCancelled, RenderError).
namespace LANLETRA.ProRender.Engine.Core
{
    public class RenderIterationStarted
    {
        public RenderIterationStarted(RprRenderer renderer)
        {
            Renderer = renderer;
        }

        public RprRenderer Renderer { get; }
    }

    public class RenderIterationComplete
    {
        public RenderIterationComplete(RprRenderer renderer, float progress)
        {
            Renderer = renderer;
            Progress = progress;
        }

        public RprRenderer Renderer { get; }

        /// <summary>
        /// 1 once the completion rule is met.
        /// </summary>
        public float Progress { get; }
    }

    public class RenderIterationCancelled
    {
    }

    public class RenderError
    {
        public RenderError(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
