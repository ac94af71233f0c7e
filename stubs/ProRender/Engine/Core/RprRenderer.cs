// Stand-in for the ProRender engine's renderer (LANLETRA.ProRender.Engine.Core.RprRenderer): a renderer is not rebuilt; it keeps the scene it is given and each pass fills the frame of the asked size plainly from the background.
using LANLETRA.ProRender.Framework.Config;
using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Events;

namespace LANLETRA.ProRender.Engine.Core
{
    public class RprRenderer : IEventHandler<SceneDataChanged>, IEventHandler<BackgroundDataChanged>, IEventHandler<CameraDataChanged>
    {
        private readonly IEventAggregator _events;
        private CompletionData _completion;

        public RprRenderer(IEventAggregator events)
        {
            _events = events;
            Context = new RprContext();
            Systems = new RprRendererSystems();
        }

        public RprContext Context { get; }
        public RprRendererSystems Systems { get; }
        public SceneData SceneData { get; private set; }
        public BackgroundData Background { get; private set; } = new BackgroundData();
        public CameraData Camera { get; private set; }
        public bool IsInitialized { get; private set; }
        public bool IsStarted { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsRendering { get; private set; }
        public int Iteration { get; private set; }

        public void Initialize(SceneData sceneData, IConfig config)
        {
            SceneData = sceneData;
            Context.DeviceFlags = config.Renderer.DeviceFlags;
            _events.Subscribe(this);
            IsInitialized = true;
        }

        public void Terminate(int timeout)
        {
            Stop();
            _events.Unsubscribe(this);
            IsInitialized = false;
        }

        public void SetInteractiveMode(RprInteractiveController.Mode mode)
        {
        }

        public void SetInteractive(bool interactive, float scale)
        {
        }

        public void AddRenderSync()
        {
        }

        public void SetRenderWaitTimeout(int timeout)
        {
        }

        public void SetCompletionOverride(CompletionData completion)
        {
            _completion = completion;
        }

        public void Start()
        {
            IsStarted = true;
            IsPaused = false;
            Iteration = 0;
            RenderIteration();
        }

        public void ContinueRender() => RenderIteration();

        public void Resume()
        {
            IsPaused = false;
            RenderIteration();
        }

        public void Pause() => IsPaused = true;

        public void Stop()
        {
            IsStarted = false;
            IsPaused = false;
        }

        /// <summary>
        /// Passes run to their end inside the call that starts them, so nothing is left to abort.
        /// </summary>
        public void Abort()
        {
        }

        public void RenderImmediate(bool invalidate)
        {
            if (invalidate) Iteration = 0;
            RenderIteration();
        }

        void IEventHandler<SceneDataChanged>.Handle(SceneDataChanged message) => SceneData = message.Data;

        void IEventHandler<BackgroundDataChanged>.Handle(BackgroundDataChanged message) => Background = message.Data;

        void IEventHandler<CameraDataChanged>.Handle(CameraDataChanged message) => Camera = message.Data;

        /// <summary>
        /// One pass: the frame buffers take the scene's resolution and background; progress is the
        /// share of the pass limit done, 1 without a limit.
        /// </summary>
        private void RenderIteration()
        {
            IsRendering = true;
            _events.Publish(new RenderIterationStarted(this));
            Systems.FrameBuffers.Fill((int)SceneData.Resolution.Width, (int)SceneData.Resolution.Height, Background);
            Iteration++;
            IsRendering = false;
            float progress = _completion != null && _completion.Type == CompletionType.PassLimit && _completion.PassLimit.LimitCount > 0
                ? Iteration / (float)_completion.PassLimit.LimitCount
                : 1f;
            _events.Publish(new RenderIterationComplete(this, progress));
        }
    }
}
