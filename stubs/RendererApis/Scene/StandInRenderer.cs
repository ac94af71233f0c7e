// Stand-in for a renderer of the renderers behind IRendererApi (Stellar, ProRender), which are not rebuilt: each iteration fills the render target plainly with the scene's background colour; no image is synthesised.
using System;
using System.Collections.Generic;
using System.Threading;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Raytrace.RendererApis.Scene
{
    /// <summary>
    /// Renders the named scene of one context. BeginRender runs one iteration on a worker thread and raises
    /// FrameReady when the target holds it; Render runs the iterations on the caller's thread.
    /// </summary>
    public class StandInRenderer : IRenderer
    {
        private readonly SceneStore store;
        private readonly string scene;
        private readonly Dictionary<string, object> options = new Dictionary<string, object>();
        private volatile bool cancelled;

        public StandInRenderer(SceneStore store, string scene, RenderingMethodEnum method)
        {
            this.store = store;
            this.scene = scene;
            Name = method.ToString();
        }

        public event EventHandler<FrameReadyEventArgs> FrameReady;

        public event EventHandler<EventArgs> RenderEvent;

        public bool IsRendering { get; private set; }

        public int Iterations { get; private set; }

        public int RenderUpdateCount { get; private set; }

        public string Name { get; }

        public RendererStatus Status { get; private set; } = RendererStatus.Idle;

        public RendererException LastError { get; private set; }

        public IRenderTarget GetRenderTarget { get; private set; }

        public IReadOnlyDictionary<string, object> Options => options;

        public RenderResult Render(IRenderTarget target, bool invalidate) => Render(target, invalidate, 1);

        public RenderResult Render(IRenderTarget target, bool invalidate, int iterations)
        {
            cancelled = false;
            var result = RenderResult.Continue;
            for (int i = 0; i < Math.Max(1, iterations) && result == RenderResult.Continue; i++)
            {
                result = Iterate(target, invalidate && i == 0);
            }

            return result;
        }

        public bool BeginRender(IRenderTarget target, bool invalidate)
        {
            cancelled = false;
            IsRendering = true;
            Status = RendererStatus.Rendering;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var result = Iterate(target, invalidate);
                FrameReady?.Invoke(this, new FrameReadyEventArgs(result));
            });
            return true;
        }

        public void Cancel(bool quickStop)
        {
            cancelled = true;
        }

        public void SetOption(string name, object value)
        {
            options[name] = value;
        }

        public void Dispose()
        {
            Cancel(true);
            FrameReady = null;
        }

        private RenderResult Iterate(IRenderTarget target, bool invalidate)
        {
            GetRenderTarget = target;
            if (invalidate)
            {
                Iterations = 0;
            }

            try
            {
                if (cancelled)
                {
                    return RenderResult.Cancelled;
                }

                lock (store.SyncRoot)
                {
                    ((StandInRenderTarget)target).Fill(store.BackgroundColor(scene));
                }

                Iterations++;
                RenderUpdateCount++;
                RenderEvent?.Invoke(this, EventArgs.Empty);
                return RenderResult.Continue;
            }
            finally
            {
                IsRendering = false;
                Status = cancelled ? RendererStatus.Idle : RendererStatus.Finished;
            }
        }
    }
}
