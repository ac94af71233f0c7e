/*
 * Queues named callbacks and runs them later as a batch. Invoke removes any pending entry with the
 * same identifier and appends the new one, so only the latest callback for a key runs, in the
 * position of its last request. InvocationAdded fires when the queue holds exactly one entry after
 * the add, which lets a listener schedule one flush. ExecuteInvocations swaps out the list and
 * runs each batch on the dispatcher's thread, looping until no entries remain.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Daldarix.Common.Base.General;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;

#endregion

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    /// <summary>
    /// DispatcherObject supplies CheckAccess and the Dispatcher of the creating thread.
    /// </summary>
    public class DelayedBatchOperator : DispatcherObject, IDelayedBatchOperator
    {
        private class Entry
        {
            public string Identifier { get; set; }
            public VoidDelegate Invoker { get; set; }
        }

        private List<Entry> entries = new List<Entry>();

        public event EventHandler InvocationAdded;

        private void InvokeInvocationAdded(EventArgs e)
        {
            if (InvocationAdded != null)
            {
                InvocationAdded(this, e);
            }
        }

        public void Invoke(string identifier, VoidDelegate invoker)
        {
            // Example: with pending [A, B], Invoke("A", f) gives [B, A(f)] and raises no event.
            int index = entries.FindIndex(entry => entry.Identifier == identifier);

            if (index >= 0)
            {
                entries.RemoveAt(index);
            }

            entries.Add(new Entry { Identifier = identifier, Invoker = invoker });

            // This also fires again when the only pending entry is replaced, because it is removed
            // first and the count returns to one.
            if (entries.Count == 1)
            {
                InvokeInvocationAdded(EventArgs.Empty);
            }
        }

        public void ExecuteInvocations()
        {
            while (true)
            {
                List<Entry> toinvoke = null;
                // The list is swapped out under the lock, so callbacks that call Invoke fill a
                // fresh list instead of the one being iterated; the loop then runs that new work.
                lock (entries)
                {
                    if (entries.Count == 0)
                    {
                        break;
                    }

                    toinvoke = entries;
                    entries = new List<Entry>();
                }

                // Off the dispatcher thread the batch runs synchronously through
                // Dispatcher.Invoke, then the loop checks for entries added meanwhile.
                if (!CheckAccess())
                {
                    Dispatcher.Invoke((Delegate)new Action(() =>
                    {                       
                            foreach (Entry e in toinvoke)
                            {
                                e.Invoker();
                            }
                            
                    }));
                    continue;
                }

                foreach (Entry e in toinvoke)
                {
                    e.Invoker();
                }

            }
        }

        public void ClearInvocationsEntries()
        {
            // Re-enters itself on the dispatcher thread before clearing.
            if (!CheckAccess())
            {
                Dispatcher.Invoke((Delegate)new Action(ClearInvocationsEntries));
                return;
            }

            lock (entries)
            {
                if (entries.Count > 0)
                {
                    entries.Clear();
                }
            }
        }
    }
}
