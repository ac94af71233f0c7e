using System;
using System.Reflection;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Renderer;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// Renders a scene into a render target, either synchronously or one iteration at a time.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IRenderer : IDisposable
    {
        //Events
        event EventHandler<FrameReadyEventArgs> FrameReady;

        /// <summary>
        /// Raised for renderer events that are not frame completions.
        /// </summary>
        event EventHandler<EventArgs> RenderEvent;

        // Methods
        RenderResult Render(IRenderTarget target, bool invalidate);

        /// <summary>
        /// Renders a fixed number of iterations; invalidate restarts accumulation instead of
        /// refining the previous passes.
        /// </summary>
        RenderResult Render(IRenderTarget target, bool invalidate, int iterations);

        // Asynchronous render method. Renders only one iteration. It will return immediately and
        // generate the FrameReady every iteration. Call Render(target, false) repeatedly to render more iterations.
        // To cancel an asynchronous rendering, call Cancel()
        bool BeginRender(IRenderTarget target, bool invalidate);

        //Properties
        bool IsRendering { get; }

        /// <summary>
        /// quickStop requests a faster stop than a normal cancel.
        /// </summary>
        void Cancel(bool quickStop);

        /// <summary>
        /// Iterations accumulated so far for the current image.
        /// </summary>
        int Iterations { get; }

        int RenderUpdateCount { get; }

        string Name { get; }

        RendererStatus Status { get; }

        /// <summary>
        /// The most recent error; read it when Status or RenderResult reports a failure.
        /// </summary>
        RendererException LastError { get; }

        void SetOption(string name, object value);
        /// <summary>
        /// The target most recently given to Render or BeginRender.
        /// </summary>
        IRenderTarget GetRenderTarget { get; }
    }
}
