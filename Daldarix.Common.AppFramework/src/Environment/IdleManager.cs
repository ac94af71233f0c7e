/*
 * Runs idle callbacks on the WPF application dispatcher. Observers register under a
 * DispatcherPriority, and each priority that has observers gets its own repeating one-second
 * DispatcherTimer whose tick calls every observer in that group. DelayIdleness restarts all timers
 * to push the next tick back. Unregistering the last observer of a priority stops its timer.
 * Removals requested while callbacks run are queued and applied after the pass.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.Common.AppFramework.Environment
{
    public class IdleManager : IIdleManager
    {
        private readonly Dictionary<DispatcherPriority, List<IIdleObserver>> observers = new Dictionary<DispatcherPriority, List<IIdleObserver>>();
        private readonly Dictionary<DispatcherPriority, DispatcherTimer> timers = new Dictionary<DispatcherPriority, DispatcherTimer>();
        /// <summary>
        /// Interval of every timer: one second, given as days, hours, minutes, seconds and
        /// milliseconds.
        /// </summary>
        private readonly TimeSpan smallTimeSpan = new TimeSpan(0, 0, 0, 1, 0);
        private bool firing;

        private class DelayedDeleteEntry
        {
            public DispatcherPriority Priority { get; set; }
            public IIdleObserver Observer { get; set; }
        }

        private readonly List<DelayedDeleteEntry> delayedDeleteList = new List<DelayedDeleteEntry>();


        private void StartTimerOnPriority(DispatcherPriority priority)
        {
            lock (_lock)
            {
                // The tick handler captures priority, so each timer fires only its own observer
                // group, on the application's dispatcher.
                var timer = new DispatcherTimer(smallTimeSpan, priority, (s, e) => { FireObservers(priority); }, Application.Current.Dispatcher);
                timers.Add(priority, timer);
                timer.Start();
            }
        }

        private void StopTimerOnPriority(DispatcherPriority priority)
        {
            lock (_lock)
            {
                if (!timers.ContainsKey(priority)) return;
                timers[priority].Stop();
                timers[priority] = null;
                timers.Remove(priority);
            }
        }

        public void DelayIdleness()
        {
            // Iterates over a copy of the keys because stopping and restarting removes and re-adds
            // dictionary entries. Creating a new timer makes the next tick a full interval from
            // now.
            foreach (var priority in new List<DispatcherPriority>(timers.Keys))
            {
                StopTimerOnPriority(priority);
                StartTimerOnPriority(priority);
            }
        }

        private void FireObservers(DispatcherPriority priority)
        {
            firing = true;
            // Looping over a copy lets OnIdle callbacks register observers without breaking the
            // enumeration.
            foreach (var idleObserver in new List<IIdleObserver>(observers[priority]))
            {
                idleObserver.OnIdle();
            }
            firing = false;
            // Removals deferred by UnregisterIdleObserver during the loop are applied here, after
            // firing is cleared.
            foreach (var entry in delayedDeleteList)
            {
                observers[entry.Priority].Remove(entry.Observer);
            }
            delayedDeleteList.Clear();
        }

        public void RegisterIdleObserver(IIdleObserver observer, DispatcherPriority priority)
        {
            if (!observers.ContainsKey(priority))
            {
                observers.Add(priority, new List<IIdleObserver>());
            }
            // Registering the same observer twice at one priority keeps a single entry. Only the
            // first observer of a priority starts a timer.
            if (!observers[priority].Contains(observer))
            {
                observers[priority].Add(observer);
            }

            if (!timers.ContainsKey(priority))
            {
                StartTimerOnPriority(priority);
            }
        }

        public void UnregisterIdleObserver(IIdleObserver observer, DispatcherPriority priority)
        {
            if (!observers.ContainsKey(priority)) return;

            if (firing)
            {
                var delayedDeleteEntry = new DelayedDeleteEntry {Observer = observer, Priority = priority};
                delayedDeleteList.Add(delayedDeleteEntry);
                return;
            }

            observers[priority].Remove(observer);
            if (observers[priority].Count <= 0)
            {
                StopTimerOnPriority(priority);
            }
        }

        public void DoOnce(IIdleObserver observer, DispatcherPriority priority)
        {
            // Queues a single OnIdle call on the current thread's dispatcher, separate from the
            // timers and registration lists.
            Dispatcher.CurrentDispatcher.BeginInvoke(priority, new VoidDelegate(observer.OnIdle));
        }

        private readonly object _lock = new object();
    }
}
