/*
 * Adapts the engine renderer to the Neuray renderer interface. BeginRender, Cancel and Render
 * drive the engine. Iteration events received through the event aggregator update the busy flag
 * and status and raise FrameReady with a result. The object subscribes on construction and, on
 * Dispose, unsubscribes and resets the context. A stopwatch started by BeginRender measures the
 * time to the first completed iteration and is then discarded.
 */
using System;
using System.Diagnostics;
using LANLETRA.ProRender.Engine.Core;
using LANLETRA.ProRender.Framework.Events;
using LANLETRA.ProRender.Framework.Extensions;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Interfaces.Neuray;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizRenderer : INeurayRenderer,
        IEventHandler<RenderIterationComplete>,
        IEventHandler<RenderIterationStarted>,
        IEventHandler<RenderIterationCancelled>,
        IEventHandler<RenderError>
    {
        public bool IsBusy => !_idle;
        public int Iterations => Renderer.Iteration;
        public RendererException LastError { get; private set; }
        public string Name { get; }
        public RendererStatus Status => _status;
        private RendererStatus _status { get; set; }
        private RprVizContext Context { get; }
        private RprRenderer Renderer { get; }
        private bool _idle = true;
        private IEventAggregator Events { get; }
        private Stopwatch _timer = new Stopwatch();

        public event EventHandler<FrameReadyEventArgs> FrameReady;
        public event EventHandler<System.EventArgs> RenderEvent;

        public RprVizRenderer(RprVizContext context, string name)
        {
            Name = name;
            Context = context;
            Renderer = context.Renderer;
            Events = context.Events;
            Events.Subscribe(this);
            // An engine context that failed to start leaves the renderer in Error status, not as
            // an exception.
            if (Renderer.Context.Status == RprContextStatus.FAIL)
            {
                _status = RendererStatus.Error;
                RenderEvent?.Invoke(this, new LogEventArgs(MessageLevel.Error, "Unable to initialize ProRender"));
            }
        }

        public bool BeginRender(IRenderTarget target, bool invalidate)
        {
            // When invalidate is set, the engine is stopped before the start-or-resume choice
            // below.
            if (invalidate)
            {
                Renderer.Stop();
            }
            // A started engine resumes if paused and otherwise continues; an engine that has not
            // started is started.
            if (Renderer.IsStarted)
            {
                if (Renderer.IsPaused)
                {
                    Renderer.Resume();
                }
                else
                {
                    Renderer.ContinueRender();
                }
            }
            else
            {
                Renderer.Start();
            }

            // The timer is null after the first completed iteration, so later calls skip it.
            if (_timer != null)
            {
                _timer.Start();
            }

            return true;
        }

        public void Cancel(bool quickStop)
        {
            // A quick stop aborts and then stops the engine; otherwise the engine only pauses, so
            // a later BeginRender resumes it.
            if (quickStop)
            {
                Renderer.Abort();
                Renderer.Stop();
            }
            else
            {
                Renderer.Pause();
            }
            // Cancellation is reported at once, without waiting for an engine event.
            _idle = true;
            _status = RendererStatus.Idle;
            FrameReady?.Invoke(this, new FrameReadyEventArgs(RenderResult.Cancelled));
        }

        public void Dispose()
        {
            Events.Unsubscribe(this);
            Context.Reset();
        }

        public RenderResult Render(IRenderTarget target, bool invalidate)
        {
            // Runs through the engine's immediate path and always reports Complete.
            Renderer.RenderImmediate(invalidate);
            return RenderResult.Complete;
        }

        public void SetOption(string name, object value)
        {
            throw new NotSupportedException();
        }

        void IEventHandler<RenderIterationStarted>.Handle(RenderIterationStarted message)
        {
            _idle = false;
            // An iteration that starts while the engine is not rendering is reported as a
            // cancelled frame.
            _status = message.Renderer.IsRendering ? RendererStatus.Rendering : RendererStatus.Idle;
            if (_status == RendererStatus.Idle)
            {
                FrameReady?.Invoke(this, new FrameReadyEventArgs(RenderResult.Cancelled));
            }
        }

        void IEventHandler<RenderIterationCancelled>.Handle(RenderIterationCancelled message)
        {
            _idle = true;
            _status = RendererStatus.Idle;
            FrameReady?.Invoke(this, new FrameReadyEventArgs(RenderResult.Cancelled));
        }

        void IEventHandler<RenderIterationComplete>.Handle(RenderIterationComplete message)
        {
            if (_timer != null)
            {
                double seconds = _timer.GetElapsedSeconds(2);
                // Stop the timing
                _timer.Stop();
                // Only needed for first run
                _timer = null;
                Console.WriteLine($"\nTime to first iteration: {seconds}");
            }

            _idle = true;
            _status = RendererStatus.Idle;
            // A stopped engine yields Cancelled. Otherwise a progress of 1.0 or more means
            // Complete and anything lower means Continue; for example, 0.5 gives Continue.
            if (!Renderer.IsStarted)
            {
                FrameReady?.Invoke(this, new FrameReadyEventArgs(RenderResult.Cancelled));
            }
            else
            {
                FrameReady?.Invoke(this, new FrameReadyEventArgs((message.Progress >= 1.0f) ? RenderResult.Complete : RenderResult.Continue));
            }
        }

        /// <summary>
        /// Errors leave the renderer idle and in Error status, keep the message in LastError and
        /// also log it.
        /// </summary>
        void IEventHandler<RenderError>.Handle(RenderError message)
        {
            _idle = true;
            LastError = new RendererException(message.Message);
            _status = RendererStatus.Error;
            // Listeners handling FrameReady already see the Error status and LastError set.
            FrameReady?.Invoke(this, new FrameReadyEventArgs(RenderResult.Error));
            RenderEvent?.Invoke(this, new LogEventArgs(MessageLevel.Error, message.Message));
        }
    }
}
