/*
 * Represents one nested span of overall progress, running from Minimum to Maximum on a 0–1 scale,
 * and is created by ProgressStack.PushTask. Callers report local progress from 0 to 1 through
 * SetProgress, which raises ProgressUpdated so that the stack can map it to Minimum + Range *
 * Progress. Disposing the task raises Disposing, and the stack then pops it. Tasks must therefore
 * be disposed in the reverse order of creation, and only the task on top of the stack may be
 * updated, or the stack throws.
 */
using System;
using System.Diagnostics;

namespace Daldarix.Common.Interfaces.Progress
{
    public class ProgressTask : IDisposable
    {
        private readonly float minimum;
        private readonly float maximum;
        private readonly bool isIndeterminate;
        private string description;
        private float progress;
        private bool suppressSubtaskDescriptions;

        /// <summary>
        /// Set after the first Dispose. From then on SetProgress returns immediately and later
        /// Dispose calls do nothing, so Disposing fires at most once.
        /// </summary>
        private bool _disposed;

        internal event EventHandler Disposing;

        internal event EventHandler<ProgressEventArgs> ProgressUpdated;

        internal float Minimum
        {
            get
            {
                return minimum;
            }
        }

        internal float Maximum
        {
            get
            {
                return maximum;
            }
        }

        internal float Range
        {
            get
            {
                return maximum - minimum;
            }
        }

        internal bool IsIndeterminate
        {
            get { return isIndeterminate; }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public float Progress
        {
            get
            {
                return progress;
            }
        }

        public bool SuppressSubtaskDescriptions
        {
            get
            {
                return suppressSubtaskDescriptions;
            }
            set
            {
                suppressSubtaskDescriptions = value;
            }
        }

        /// <summary>
        /// Throws when maximum is below minimum. ProgressStack.PushTask catches this and retries
        /// with its overall progress moved up to that maximum, which gives a zero-width task.
        /// </summary>
        internal ProgressTask(float minimum, float maximum, string description, bool isIndeterminate)
        {
            if (maximum < minimum)
            {
                throw new ApplicationException("ProgressTask maximum set to value less than minimum");
            }

            this.description = description;
            this.minimum = minimum;
            this.maximum = maximum;
            this.isIndeterminate = isIndeterminate;
        }

        /// <summary>
        /// Sets the progress for this task; progress must be in the range of 0.0 to 1.0
        /// </summary>
        /// <param name="currentProgress">Current progress (0.0 to 1.0)</param>
        public void SetProgress(float currentProgress)
        {
            SetProgress(currentProgress, false);
        }

        public void SetProgress(float currentProgress, bool async)
        {
            if (_disposed)
            {
                return;
            }
            // A change smaller than 0.01 is dropped and the stored value is left as it was. For
            // example, going from 0.5 to 0.505 is ignored, but a later 0.512 is accepted because
            // it is compared against the stored 0.5, not against 0.505.
            if (Math.Abs(progress - currentProgress) < 0.01f)
            {
                return;
            }
            progress = currentProgress;

            // With async true, the event is raised through the WPF application dispatcher's
            // Invoke. The calling thread blocks until the handlers have run on the dispatcher
            // thread.
            if (async)
            {
                RaiseProgressUpdatedOnDispatcher();
            }
            else
            {
                if (ProgressUpdated != null)
                {
                    // Sends the task's local 0–1 progress, not the overall value, and the stack's
                    // handler converts it. The indeterminate flag is always passed as false here.
                    ProgressUpdated(this, new ProgressEventArgs(progress, description, false));
                }
            }
        }

        private void RaiseProgressUpdatedOnDispatcher()
        {
                global::System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    if (ProgressUpdated != null)
                    {
                        ProgressUpdated(this, new ProgressEventArgs(progress, description, false));
                    }
                });
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [DebuggerStepThrough]
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // Disposing is raised before the task is marked disposed so that ProgressStack can pop
            // it. If that handler throws because the task is not on top, _disposed stays false.
            if (Disposing != null)
            {
                Disposing(this, EventArgs.Empty);
            }

            _disposed = true;
        }

        public override string ToString()
        {
            // Example: minimum 0.25 and maximum 0.5 produce "ProgressTask - 25.000% ~ 50.000% "
            // followed by the description. The n3 format uses the current culture's separators.
            return "ProgressTask - " + (minimum * 100.0f).ToString("n3") + "% ~ " + (maximum * 100.0f).ToString("n3") +
                "% " + description;
        }
    }

    /// <summary>
    /// A task that covers the full 0 to 1 range, with an empty description, and that is not
    /// indeterminate.
    /// </summary>
    internal class DummyProgressTask : ProgressTask
    {
        public DummyProgressTask()
            : base(0, 1, string.Empty, false)
        {
        }
    }
}
