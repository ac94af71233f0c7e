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
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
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
