using System;
using System.Windows;
using System.Windows.Threading;
using Daldarix.Common.Base.General;

namespace Daldarix.Presentation.BasicControls.Helpers
{
    /// <summary>
    /// Runs an action later on a dispatcher, once the delay has passed.
    /// </summary>
    public static class DelayInvoke
    {
        /// <summary>
        /// Runs the action on the application's dispatcher (the current thread's when there is no
        /// application) after the delay; a zero delay runs it once the dispatcher is idle again.
        /// </summary>
        public static void OnMainDispatcher(VoidDelegate action, TimeSpan delay)
        {
            On(Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher, action, delay);
        }

        /// <summary>
        /// Runs the action on the calling thread's dispatcher after the delay.
        /// </summary>
        public static void OnCurrentDispatcher(VoidDelegate action, TimeSpan delay)
        {
            On(Dispatcher.CurrentDispatcher, action, delay);
        }

        private static void On(Dispatcher dispatcher, VoidDelegate action, TimeSpan delay)
        {
            var timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher) { Interval = delay };
            timer.Tick += (sender, args) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }
    }
}
