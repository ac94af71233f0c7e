/*
 * Drives one native renderer. Callers can render synchronously with Render, or asynchronously with
 * BeginRender, which hands the job to a single worker thread that reports each result through
 * FrameReady. Callers and the worker share the asyncData instance, and its fields are guarded by
 * locking that instance. Its auto-reset event wakes the worker once per request, and setting the
 * event field to null tells the worker to exit. Render compares a touch counter with the owning
 * NeurayApi to force invalidation, then maps the native result code to a RenderResult and, on
 * failure, to LastError. Dispose stops the worker before releasing the native renderer.
 */
using System;
using System.Threading;
using System.Diagnostics;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Raytrace.Iray;
namespace Daldarix.Raytrace.Neuray.Adapter
{
    public class NeurayRenderer : INeurayRenderer
    {
        private static readonly ILog log = LogManager.GetLogger();
        private bool _disposed;
        private Daldarix.Raytrace.Iray.Renderer _renderer;
        private readonly string _rendererType;
        private readonly NeurayApi _api;
        /// <summary>
        /// The last value of the API touch counter seen by GetDirty.
        /// </summary>
        private int touches;

        /// <summary>
        /// Holds the state shared between callers and the worker. For each pass the worker copies
        /// the request fields into a fresh instance under the lock, so it can render without
        /// holding that lock.
        /// </summary>
        private class AsyncData
        {
            public RendererStatus status;
            public IRenderTarget iTarget;
            public bool invalidate;
            /// <summary>
            /// Created by the first BeginRender and reused for every later request.
            /// </summary>
            public Thread thread;
            /// <summary>
            /// Null until BeginRender starts the worker, and set back to null by Dispose as the
            /// signal for the worker to stop.
            /// </summary>
            public EventWaitHandle wait;
        };

        public NeurayRenderer(string scene, string rendererType, bool batching, NeurayApi api)
        {
            using (log.Scope())
            {
                _rendererType = rendererType;
                _api = api;
                log.InfoFormat("Creating rendererer \"{0}\" for scene {1}", rendererType, scene);
                _renderer = new Daldarix.Raytrace.Iray.Renderer(scene, rendererType, batching);
                // Log events from the native renderer are forwarded to RenderEvent subscribers and
                // may set LastError.
                _renderer.Event += RendererOnEvent;
            }
        }
        private void RendererOnEvent(object sender, EventArgs eventArgs)
        {
            using (log.Scope())
            {
                // Only the first error message since the last reset is kept; Render sets LastError
                // to null before each pass.
                if (LastError == null)
                    if (eventArgs is LogEventArgs logEventArgs && logEventArgs.Level == MessageLevel.Error)
                    {
                        LastError = new RendererException(logEventArgs.Message);
                    }
                RenderEvent?.Invoke(this, eventArgs);
            }
        }
        /// <summary>
        /// With disposing false only the disposed flag changes; the worker and the native renderer
        /// are left as they are.
        /// </summary>
        ~NeurayRenderer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool GetDirty()
        {
            // Example: if the API counter is 5 and this renderer last saw 4, the call records 5
            // and returns true. A second call returns false until Touch runs again.
            if (touches == _api.GetTouches())
                return false;
            touches = _api.GetTouches();
            return true;
        }

        public event EventHandler<EventArgs> Disposing;
        /// <summary>
        /// Measures from the first BeginRender to the first finished asynchronous render. The
        /// worker then sets it to null, so the measurement happens once.
        /// </summary>
        Stopwatch _timer = new Stopwatch();
        private void Dispose(bool disposing)
        {
            using (log.Scope())
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        Thread worker;
                        // Under the lock the stop signal is raised: setting the event wakes a
                        // waiting worker, and clearing the field makes it return at its next
                        // check. A render in progress is cancelled with quickStop before the
                        // thread is joined.
                        lock (asyncData)
                        {
                            worker = asyncData.thread;
                            if (asyncData.wait != null)
                            {
                                asyncData.wait.Set();
                                asyncData.wait = null;
                            }
                            if (Status == RendererStatus.Rendering)
                                _renderer.Cancel(true);
                        }
                        // Wait for the worker to leave before the native renderer is released.
                        if (worker != null && worker != Thread.CurrentThread)
                            worker.Join();
                        // Subscribers, such as the renderer list in NeurayApi, are notified before
                        // the native renderer is released.
                        Disposing?.Invoke(this, EventArgs.Empty);
                        _renderer.Dispose();
                        _renderer = null;
                    }
                    _disposed = true;
                }
            }
        }

        #region IRenderer Members

        public bool IsBusy
        {
            get
            {
                lock (asyncData)
                {
                    // Starting counts as busy, so a second BeginRender issued before the worker
                    // picks up the first request is refused.
                    return Status == RendererStatus.Rendering || Status == RendererStatus.Starting;
                }
            }
        }


        public void Cancel(bool quickStop)
        {
            using (log.Scope())
            {
                lock (asyncData)
                {
                    // The shared status is set before the native cancel. A request the worker has
                    // not yet picked up is then reported as Cancelled without rendering.
                    asyncData.status = RendererStatus.Cancelling;
                    _renderer.Cancel(quickStop);
                    Status = RendererStatus.Cancelling;
                }
            }
        }

        /// <summary>
        /// Turns a native result into an exception or null. The known non-error codes give null,
        /// and so does any other positive code, with a warning. Zero or negative codes give a
        /// RendererException whose ErrorCode is logged, and Other is logged as unrecognized. Render
        /// calls this only for codes other than -1, 0 and 1.
        /// </summary>
        private RendererException ExceptionFromRenderResult(int result)
        {
            switch (result)
            {
                case (int)Result.Rendering:
                    return null;

                case (int)Result.Success:
                    return null;

                case (int)Result.Cancelled:
                    return null;

                default:
                    if (result > 0)
                    {
                        log.WarnFormat("Render returned unrecognized code: {0}.", result);
                        return null;
                    }
                    else
                    {
                        var newEx = new RendererException(result);

                        if (newEx.ErrorCode == RendererErrorCodeEnum.Other)
                        {
                            log.ErrorFormat("Render returned unrecognized error code: {0}.", result);
                        }
                        else
                        {
                            log.ErrorFormat("Render returned error code: {0}.", newEx.ErrorCode.ToString());
                        }
                        return newEx;
                    }
            }
        }

        public bool BeginRender(IRenderTarget iTarget, bool invalidate)
        {
            using (log.Scope())
            {
                lock (asyncData)
                {
                    // IsBusy and the Status setter lock asyncData again on the same thread, which
                    // Monitor locks allow because they are reentrant.
                    if (IsBusy)
                    {
                        log.DebugFormat("Already busy.");
                        return false;
                    }
                    Status = RendererStatus.Starting;

                    // The worker thread and its event are created on the first request only; later
                    // requests just update the fields and signal.
                    if (asyncData.thread == null)
                    {
                        asyncData.thread = new Thread(RendererThread);
                        asyncData.wait = new EventWaitHandle(false, EventResetMode.AutoReset);
                        asyncData.thread.Start();
                    }
                    asyncData.iTarget = iTarget;
                    asyncData.invalidate = invalidate;
                    // One Set wakes the worker for one pass, and the auto-reset event then blocks
                    // it again until the next request.
                    asyncData.wait.Set();
                }
            }
            // The timer is non-null only until the first frame is reported, so later calls skip
            // this.
            if (_timer != null)
                _timer.Start();
            return true;
        }

        /// <summary>
        /// Loops until Dispose clears asyncData.wait. The field is checked before waiting, after
        /// waking and after each render, so a wake-up caused by Dispose ends the loop instead of
        /// starting or reporting a pass.
        /// </summary>
        private void RendererThread(object o)
        {
            using (log.Scope())
            {
                while (true)
                {
                    var wait = asyncData.wait;
                    if (wait == null)
                        return;
                    wait.WaitOne();

                    if (asyncData.wait == null)
                    {
                        return;
                    }

                    var data = new AsyncData();
                    lock (asyncData)
                    {
                        data.status = asyncData.status;
                        data.iTarget = asyncData.iTarget;
                        data.invalidate = asyncData.invalidate;
                    }
                    // A Cancel that arrived before this pass started skips rendering and reports
                    // Cancelled directly.
                    if (data.status == RendererStatus.Cancelling)
                    {
                        Status = RendererStatus.Finished;
                        FrameReady?.Invoke(this, new FrameReadyEventArgs(RenderResult.Cancelled));
                    }
                    else
                    {
                        var renderResult = Render(data.iTarget, data.invalidate);
                        if (asyncData.wait == null)
                        {
                            return;
                        }

                        if (_timer != null)
                        {
                            // Ticks divided by Stopwatch.Frequency give seconds, rounded to three
                            // decimals. For example, 2,500,000 ticks at 10,000,000 per second give
                            // 0.25.
                            var timeToFirstFrame = Math.Round(_timer.ElapsedTicks / (double)Stopwatch.Frequency, 3);
                            _timer.Stop();
                            _timer = null;
                            Console.Out.WriteLine("Time to first iteration: " + timeToFirstFrame);
                        }

                        // An Error result is reported with LastError so subscribers receive the
                        // exception; other results are reported by value.
                        FrameReady?.Invoke(this,
                            renderResult == RenderResult.Error ? new FrameReadyEventArgs(LastError) :
                                new FrameReadyEventArgs(renderResult));
                    }
                }
            }
        }


        /// <summary>
        /// Runs one native render pass on the calling thread and maps its result code.
        /// </summary>
        public RenderResult Render(IRenderTarget iTarget, bool invalidate)
        {
            using (log.Scope())
            {
                LastError = null;

                // A pending API touch forces invalidation even when the caller did not ask for it,
                // and Iterations restarts at zero in that case.
                invalidate = invalidate || GetDirty();
                if (invalidate)
                {
                    Iterations = 0;
                }

                // Only targets created by this adapter carry a native handle; any other
                // IRenderTarget gives an Error result with LastError set.
                var target = iTarget as RenderTarget;
                if (target == null)
                {
                    log.ErrorFormat("Invalid RenderTarget");
                    LastError = new RendererException("Invalid RenderTarget");
                    return (RenderResult.Error);
                }
                // The native renderer field is read once, so the whole pass works on a single
                // instance.
                var renderer = _renderer;
                var result = 0;
                // Locking the target stops RenderTargetBuffer.StoreFromRenderTarget, which locks
                // the same object, from copying while the native render writes to it.
                lock (iTarget)
                {
                    Status = RendererStatus.Rendering;
                    result = renderer.Render(target.Handle, invalidate);
                }

                lock (asyncData)
                {
                    switch (result)
                    {
                        // -1 maps to Cancelled, 0 to Complete and 1 to Continue. Any other code
                        // becomes an Error and is converted by ExceptionFromRenderResult.
                        case -1:
                            if (Status != RendererStatus.Cancelling)
                            {
                                // A cancel result that arrives without status Cancelling is logged
                                // but still reported as Cancelled.
                                log.ErrorFormat("Render was cancelled but status {0} does not match", Status);
                            }
                            Status = RendererStatus.Finished;
                            return (RenderResult.Cancelled);

                        case 0:
                            Status = RendererStatus.Finished;
                            Iterations = renderer.Iterations();
                            return (RenderResult.Complete);

                        case 1:
                            Status = RendererStatus.Finished;
                            Iterations = renderer.Iterations();
                            return (RenderResult.Continue);

                        default:
                            Status = RendererStatus.Error;
                            // LastError can stay null here, because ExceptionFromRenderResult
                            // returns null for positive or known non-error codes.
                            LastError = ExceptionFromRenderResult(result);
                            return (RenderResult.Error);
                    }
                }
            }
        }

        public event EventHandler<FrameReadyEventArgs> FrameReady;
        public event EventHandler<EventArgs> RenderEvent;
        #endregion

        #region INeurayRenderer Members
        /// <summary>
        /// Locked by every status change and by BeginRender, Cancel, IsBusy, Render and Dispose.
        /// </summary>
        private readonly AsyncData asyncData = new AsyncData();

        public string Name => $"{_rendererType}";

        public void SetOption(string name, object value)
        {
            _renderer.SetOption(name, value);
        }

        public int Iterations { get; set; }
        public RendererException LastError { get; set; }

        public RendererStatus Status
        {
            // Read without taking the lock; every write locks asyncData.
            get => asyncData.status;
            private set
            {
                lock (asyncData)
                {
                    asyncData.status = value;
                }
            }
        }

        #endregion
    }
}
