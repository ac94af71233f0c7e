/*
 * Runs long jobs either on a background thread while the main window is locked, or synchronously
 * on the caller when threading is off. In threaded mode a LongJobHelper is built with ThreadDone
 * as its done callback, stored in current, the UI is locked and the thread started. ThreadDone
 * later runs on the dispatcher, unlocks the UI, clears current and raises JobComplete. current and
 * uiLocked allow only one job at a time, and LockUI and UnlockUI must alternate. CancelLongJob
 * aborts the running thread so the helper reports cancellation.
 */
namespace Daldarix.Rendering.ApplicationLayer.LongJobs
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.Linq;
	using System.Reflection;
	using System.Threading;
    using System.Windows.Input;

    using Common.Base.General;
    using Common.DataModel.ViewModels;
    using Common.Interfaces;
    using Common.Interfaces.Threading;
	using UI.Main;

    #endregion

    [Obfuscation(Exclude = true)]
	public class LongJobManager : DispatcherViewModel, ILongJobManager, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Cursor shown application-wide while a job runs; UnlockUI clears the override.
        /// </summary>
        private readonly Cursor defaultCursor = Cursors.AppStarting;

        private bool enableThreading = true;
        private bool uiLocked;
        /// <summary>
        /// Non-null from the start of a threaded job until ThreadDone runs; drives IsActive and the
        /// one-job check.
        /// </summary>
        private ILongJob current;
		private Thread currentRunningThread;
        private readonly IMainWindowProvider mainWindowProvider;

        #endregion

        #region Constructors and Destructors

        public LongJobManager(IMainWindowProvider mainWindowProvider)
        {
            this.mainWindowProvider = mainWindowProvider;
            var args = Environment.GetCommandLineArgs();
            // Any argument starting with -nothread, compared case-insensitively, turns threading
            // off; "-NoThreading" matches too.
            this.enableThreading = !args.Any((s) => s.ToLowerInvariant().StartsWith("-nothread"));
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Raised from ThreadDone with null EventArgs after unlocking, before succeeded, failed or
        /// canceled run.
        /// </summary>
        public event EventHandler<EventArgs> JobComplete;

        #endregion

        #region Public Properties

        public bool EnableThreading
        {
            get
            {
                return this.enableThreading;
            }

            set
            {
                if (this.enableThreading == value)
                {
                    return;
                }

                this.enableThreading = value;
                this.RaiseThisPropertyChanged("EnableThreading");
            }
        }

        public bool IsActive
        {
            get
            {
                return this.current != null;
            }
        }

        #endregion

        #region Properties

        internal ILongJob Current
        {
            get
            {
                return this.current;
            }
        }

        #endregion

        #region Public Methods and Operators

        public ILongJob RunLongJob(LongJobDelegate doIt)
        {
			// Threaded: no handlers are passed, so exceptions reach RethrowException on the
			// dispatcher. Unthreaded: doIt runs here and exceptions propagate to the caller.
			if (this.enableThreading)
			{
				return LockUIAndRunAsynchronously(doIt, null, null, null);
			}

			doIt();
			return null;
        }

        public ILongJob RunLongJob(LongJobDelegate doIt, VoidDelegate succeeded)
        {
            return RunLongJob(doIt, succeeded, null);
        }

        public ILongJob RunLongJob(LongJobDelegate doIt, VoidDelegate succeeded, LongJobFailedDelegate failed)
		{
			return RunLongJob(doIt, succeeded, failed, null);
		}

		public ILongJob RunLongJob(LongJobDelegate doIt, VoidDelegate succeeded, LongJobFailedDelegate failed, VoidDelegate canceled)
        {
			if (this.enableThreading)
			{
				return this.LockUIAndRunAsynchronously(doIt, succeeded, failed, canceled);
			}

			// Synchronous path: callbacks run directly on the caller, the UI is not locked,
			// JobComplete is not raised and null is returned.
			try
			{
				doIt();
			}
			catch (System.Threading.ThreadAbortException)
			{
				if (canceled != null)
					canceled();
				return null;
			}
			catch (Exception e)
			{
				if (failed != null)
					failed(e);
				return null;
			}

			if (succeeded != null)
				succeeded();
			return null;
        }

        /// <summary>
        /// Generic overloads mirror the void ones, forwarding null for missing handlers.
        /// </summary>
        public ILongJob RunLongJob<TResult>(Common.Interfaces.Threading.LongJobDelegate<TResult> doIt, Common.Interfaces.Threading.LongJobSucceededDelegate<TResult> succeeded)
        {
            return RunLongJob(doIt, succeeded, null);
        }

        public ILongJob RunLongJob<TResult>(Common.Interfaces.Threading.LongJobDelegate<TResult> doIt, Common.Interfaces.Threading.LongJobSucceededDelegate<TResult> succeeded, LongJobFailedDelegate failed)
        {
            return RunLongJob(doIt, succeeded, failed, null);
        }

        public ILongJob RunLongJob<TResult>(Common.Interfaces.Threading.LongJobDelegate<TResult> doIt, Common.Interfaces.Threading.LongJobSucceededDelegate<TResult> succeeded, LongJobFailedDelegate failed, VoidDelegate canceled)
        {
            if (this.enableThreading)
            {
                return this.LockUIAndRunAsynchronously(doIt, succeeded, failed, canceled);
            }

            TResult result = default(TResult);
            try
            {
                result = doIt();
            }
            catch (System.Threading.ThreadAbortException)
            {
                if (canceled != null)
                    canceled();
                return null;
            }
            catch (Exception e)
            {
                if (failed != null)
                    failed(e);
                return null;
            }

            if (succeeded != null)
                succeeded(result);
            return null;
        }

        /// <summary>
        /// Join blocks the caller until the aborted thread ends. The helper then queues done and
        /// canceled, or the rethrow, so on the dispatcher thread they run only after this returns.
        /// </summary>
        public void CancelLongJob()
		{
			if (this.currentRunningThread == null) return;

			this.currentRunningThread.Abort();
			this.currentRunningThread.Join();
		}


        #endregion


        #region Event Processing

        private ILongJob LockUIAndRunAsynchronously(LongJobDelegate doIt, VoidDelegate succeeded, LongJobFailedDelegate failed, VoidDelegate canceled)
        {
            // A second call before ThreadDone clears current throws.
            if (this.current != null)
            {
                throw new Exception("Another LongJob is active");
            }

            // With ThreadDone as done, the UI is already unlocked and current cleared when the
            // outcome callback runs, so that callback may start another job.
            var longJobHelper = new LongJobHelper(doIt, this.ThreadDone, succeeded, failed, canceled);
            this.current = longJobHelper;
            // Background, so an unfinished job does not keep the process alive at exit.
            var thr = new Thread(longJobHelper.ThreadStart) { IsBackground = true, Name="Long Job"};
            // Locks before starting the thread, so the lock precedes even an instant finish. It
            // touches WPF elements, so the caller must own the main window's thread.
            this.LockUI();
			this.currentRunningThread = thr;
			System.Console.WriteLine("Created LongJob Thread: Hashcode = " + thr.GetHashCode());
            thr.Start();

            return longJobHelper;
        }

        private ILongJob LockUIAndRunAsynchronously<TResult>(LongJobDelegate<TResult> doIt, LongJobSucceededDelegate<TResult> succeeded, LongJobFailedDelegate failed, VoidDelegate canceled)
        {
            if (this.current != null)
            {
                throw new Exception("Another LongJob is active");
            }

            var longJobHelper = new LongJobHelper<TResult>(doIt, this.ThreadDone, succeeded, failed, canceled);
            this.current = longJobHelper;
            var thr = new Thread(longJobHelper.ThreadStart) { IsBackground = true, Name = "Long Job" };
            this.LockUI();
            this.currentRunningThread = thr;
            thr.Start();

            return longJobHelper;
        }

		/// <summary>
		/// Runs on the dispatcher as the helper's done callback; throws if no job is active.
		/// </summary>
		private void ThreadDone()
        {
            if (this.current == null)
            {
                throw new Exception("No LongJob is active");
            }

            this.UnlockUI();
            this.current = null;

            if (this.JobComplete != null)
                this.JobComplete(this, null);
        }

        private void LockUI()
		{
			this.LockUI(this.defaultCursor);
		}

		private void LockUI(Cursor cursor)
        {
            if (this.uiLocked)
            {
                throw new Exception("Already locked");
            }

            // If the window is not a MainWindow, only the cursor changes.
            var mainWindow = this.mainWindowProvider.MainWindow as MainWindow;
            if (mainWindow != null)
            {
                // Disables the document pane, the main menu when present, and each panel's content
                // when it is a FrameworkElement.
                mainWindow.DocumentPane.IsEnabled = false;
                if (((global::Daldarix.Presentation.BasicControls.MainWindowBase)(mainWindow)).MainMenu != null)
                {
                    ((global::Daldarix.Presentation.BasicControls.MainWindowBase)(mainWindow)).MainMenu.IsEnabled = false;
                }

                if (mainWindow.DocumentPanel.Content is System.Windows.FrameworkElement)
                {
                    ((global::System.Windows.FrameworkElement)(mainWindow.DocumentPanel.Content)).IsEnabled = false;
                }

                if (mainWindow.TimelinePanel.Content is System.Windows.FrameworkElement)
                {
                    ((global::System.Windows.FrameworkElement)(mainWindow.TimelinePanel.Content)).IsEnabled = false;
                }
            }
            Mouse.OverrideCursor = cursor;
            this.uiLocked = true;
        }

        private void UnlockUI()
        {
            // Throws unless LockUI preceded it, keeping lock and unlock paired.
            if (!this.uiLocked)
            {
                throw new Exception("Not locked");
            }

            var mainWindow = this.mainWindowProvider.MainWindow as MainWindow;
            if (mainWindow != null)
            {
                // Re-enables the elements LockUI disabled by setting IsEnabled to true.
                mainWindow.DocumentPane.IsEnabled = true;
                if (((global::Daldarix.Presentation.BasicControls.MainWindowBase)(mainWindow)).MainMenu != null)
                {
                    ((global::Daldarix.Presentation.BasicControls.MainWindowBase)(mainWindow)).MainMenu.IsEnabled = true;
                }

                if (mainWindow.DocumentPanel.Content is System.Windows.FrameworkElement)
                {
                    ((global::System.Windows.FrameworkElement)(mainWindow.DocumentPanel.Content)).IsEnabled = true;
                }

                if (mainWindow.TimelinePanel.Content is System.Windows.FrameworkElement)
                {
                    ((global::System.Windows.FrameworkElement)(mainWindow.TimelinePanel.Content)).IsEnabled = true;
                }
            }
            Mouse.OverrideCursor = null;
            this.uiLocked = false;
        }

        #endregion
    }
}
