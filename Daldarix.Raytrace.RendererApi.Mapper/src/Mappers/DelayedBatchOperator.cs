/*
 * Collects named deferred actions and runs them on the dispatcher thread of the thread that
 * created this object. Invoke keeps one action per identifier and raises InvocationAdded when the
 * list holds one entry after adding. ExecuteInvocations drains the list in rounds until it stays
 * empty.
 */
using Daldarix.Common.Base.General;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public class DelayedBatchOperator : DispatcherObject, IDelayedBatchOperator
    {
        /// <summary>
        /// Shared by all callers; every access takes a lock on this list.
        /// </summary>
        private readonly List<Entry> _entries = new List<Entry>();

        #region Added Event
        public event EventHandler InvocationAdded;

        private void InvokeInvocationAdded(EventArgs e)
        {
            InvocationAdded?.Invoke(this, e);
        }
        #endregion

        public void Invoke(string identifier, VoidDelegate invoker)
        {
            lock (_entries)
            {
                // Replacing removes the old entry and appends the new one, so the newest action
                // runs and moves to the end of the order.
                var entryIndex = _entries.FindIndex(entry => entry.Identifier == identifier);
                if (entryIndex >= 0)
                {
                    _entries.RemoveAt(entryIndex);
                }

                _entries.Add(new Entry { Identifier = identifier, Invoker = invoker });
                // Fires when the list was empty or held only this identifier: a pending "A"
                // replaced by "A" leaves a count of 1 and raises the event again.
                if (_entries.Count == 1)
                    InvokeInvocationAdded(EventArgs.Empty);
            }
        }

        public void ExecuteInvocations()
        {
            while (true)
            {
                List<Entry> toinvoke;
                lock (_entries)
                {
                    if (_entries.Count == 0)
                        return;

                    // Copies and clears under the lock, then runs outside it, so actions may call
                    // Invoke; anything they queue is run on the next pass.
                    toinvoke = new List<Entry>(_entries);
                    _entries.Clear();
                }

                if (!CheckAccess())
                {
                    // Off the dispatcher thread, the batch runs there synchronously before the
                    // loop continues.
                    Dispatcher.Invoke((Delegate)new System.Action(() =>
                    {
                        foreach (var i in toinvoke)
                        {
                            i.Invoker();
                        }
                    }));
                }
                else
                {
                    foreach (var i in toinvoke)
                    {
                        i.Invoker();
                    }
                }
            }
        }

        public void ClearInvocationsEntries()
        {
            if (!CheckAccess())
            {
                // Re-enters itself on the dispatcher thread and returns, so the clear happens
                // there.
                Dispatcher.Invoke((Delegate)new System.Action(ClearInvocationsEntries));
                return;
            }
            lock (_entries)
            {
                if (_entries.Count > 0)
                    _entries.Clear();
            }
        }

        private class Entry
        {
            public string Identifier { get; set; }
            public VoidDelegate Invoker { get; set; }
        }
    }
}
