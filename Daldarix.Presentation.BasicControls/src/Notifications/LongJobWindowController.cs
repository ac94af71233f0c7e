/*
 * Runs a job on a background thread behind a modal window and turns the final state into a
 * LongJobResult. The worker runs DoIt and posts Succeeded, Failed or Aborted to the window's
 * dispatcher. Each of these sets the shared state and closes the window, after which ShowDialog
 * returns and the state is read. Cancel or closing while Running interrupts the worker. Each
 * instance runs one job: both entry points throw unless state is Created.
 */
using System;
using System.Threading;
using Daldarix.Presentation.Interfaces.Notifications;

namespace Daldarix.Presentation.BasicControls.Notifications
{
    public class LongJobWindowController<RESULT> : WindowControllerBase<LongJobWindow>,
        ILongJobWindowController<RESULT>
    {
        public LongJobWindowController(LongJobWindow window)
            : base(window)
        {
            state = States.Created;
        }

        public LongJobResult ShowAndRunLongJob(string message, LongJob<RESULT> longJob,
            Common.Interfaces.UI.NotificationIcon notificationIcon)
        {
            if (state != States.Created)
            {
                throw new ApplicationException("Sorry this can only be run once");
            }

            // Cancel is offered only when the job can honour an interrupt; OK stays disabled
            // because the window is closed by the completion callbacks, not by the user.
            Window.EnableCancel = longJob.SupportsCancel;
            Window.EnableOK = false;

            Window.NotificationIcon = notificationIcon;
            Window.Title = "SOLIDWORKS Visualize";
            Window.Message = message;
            Window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            Window.Owner = System.Windows.Application.Current.MainWindow;
            // Interrupt raises ThreadInterruptedException in the worker only once it blocks in a
            // wait, sleep or join; a job that never blocks runs to its normal end.
            Window.CancelPressed += delegate
            {
                if (state == States.Running)
                {
                    thread.Interrupt();
                }
            };
            // Closing while running becomes an interrupt instead. The window stays open until a
            // callback sets a final state and calls Close, which this handler then allows.
            Window.Closing += delegate(object sender, System.ComponentModel.CancelEventArgs eventArgs)
            {
                if (state == States.Running)
                {
                    thread.Interrupt();
                    eventArgs.Cancel = true;
                }
            };
            longJob.Window = Window;

            thread = new Thread(ThreadProc)
            {
                IsBackground = true,
                Name = "LongJob Thread"
            };
            thread.Start(longJob);

            ShowDialog();

            if (state == States.CompletedSuccessfully)
            {
                return LongJobResult.Succeeded;
            }
            if (state == States.Failed)
            {
                return LongJobResult.Failed;
            }
            if (state == States.Aborted)
            {
                return LongJobResult.Aborted;
            }
            throw new ApplicationException("Unhandled result");
        }

        private void ThreadProc(object obj)
        {
            var longJob = (LongJob<RESULT>)obj;

            // Written on the worker thread; until this point the Cancel and Closing handlers
            // ignore requests.
            state = States.Running;

            RESULT result;
            try
            {
                result = longJob.DoIt();

                // this slowdown fixes something with the wrong thread message dialog box,
                // though it makes no sense and i have no idea why
                Thread.Sleep(0);
            }
            catch (ThreadInterruptedException)
            {
                Console.WriteLine("DoIt aborted");
                // Queued on the window's dispatcher so that the state change and Close happen on
                // the UI thread while this worker ends.
                Window.Dispatcher.BeginInvoke(new AbortedDelegate(Aborted), longJob);
                return;
            }
            catch (Exception exception)
            {
                Console.WriteLine("DoIt Failed - " + exception);
                Window.Dispatcher.BeginInvoke(new FailedDelegate(Failed), longJob, exception);
                return;
            }

            // The success path requires the worker to be off the dispatcher's thread; if it is on
            // that thread, this throws instead of posting.
            if (Window.Dispatcher.CheckAccess())
            {
                throw new ApplicationException();
            }

            Window.Dispatcher.BeginInvoke(new SucceededDelegate(Succeeded), longJob, result);
        }

        private void Succeeded(LongJob<RESULT> longJob, RESULT result)
        {
            // State leaves Running before Close so the Closing handler does not cancel the close;
            // Failed and Aborted keep this order.
            state = States.CompletedSuccessfully;

            Window.Close();

            longJob.HandleSuccess(result);
        }

        private void Failed(LongJob<RESULT> longJob, Exception exception)
        {
            state = States.Failed;

            Window.Close();

            longJob.HandleFailure(exception);
        }

        private void Aborted(LongJob<RESULT> longJob)
        {
            state = States.Aborted;

            Window.Close();

            longJob.HandleAborted();
        }

        public LongJobResult ShowAndRunLongJobSynchronously(string message, LongJob<RESULT> longJob,
            Common.Interfaces.UI.NotificationIcon notificationIcon)
        {
            if (state != States.Created)
            {
                throw new ApplicationException("Sorry this can only be run once");
            }

            Window.Title = "SOLIDWORKS Visualize";
            Window.Message = message;
            Window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            // Non-modal Show, so DoIt runs on the calling thread; no worker or handlers are
            // attached and state never becomes Running.
            Show();

            RESULT result;
            try
            {
                result = longJob.DoIt();
            }
            catch (Exception exception)
            {
                longJob.HandleFailure(exception);
                return LongJobResult.Failed;
            }

            state = States.CompletedSuccessfully;

            longJob.HandleSuccess(result);

            if (state != States.CompletedSuccessfully)
            {
                return LongJobResult.Failed;
            }
            return LongJobResult.Succeeded;
        }

        /// <summary>
        /// Typed delegates let Dispatcher.BeginInvoke pass the job and its result or exception to
        /// the callbacks.
        /// </summary>
        public delegate void AbortedDelegate(LongJob<RESULT> longJob);

        public delegate void FailedDelegate(LongJob<RESULT> longJob, Exception exception);

        /// <summary>
        /// Created, then Running once the worker starts, then one final state set by its dispatcher
        /// callback; the synchronous path goes from Created straight to CompletedSuccessfully.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public enum States
        {
            Created,
            Running,
            CompletedSuccessfully,
            Failed,
            Aborted
        }

        public delegate void SucceededDelegate(LongJob<RESULT> longJob, RESULT result);

        private States state;
        private Thread thread;
    }
}
