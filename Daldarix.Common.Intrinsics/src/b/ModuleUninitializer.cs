/*
 * Collects event handlers and runs them when the application domain unloads or the process exits.
 * The static field creates one instance when the class initializes, and that constructor
 * subscribes one method to both events. AddHandler pushes handlers onto the inherited Stack. The
 * unload method enumerates the stack, so handlers run most recently added first. Both methods hold
 * the same static lock while they work.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Threading;

namespace b
{
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// This lock is shared by adding and running handlers. A handler added on another thread
        /// while shutdown runs waits until the enumeration finishes.
        /// </summary>
        private static object @lock = new object();
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        [System.Security.SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the delegate for a constrained execution region before it is stored,
                // rather than at shutdown when it is called.
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                // lockTaken stays false if Monitor.Enter fails before acquiring, so Exit is called
                // only for a lock this call holds.
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
        [System.Security.SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(SingletonDomainUnload);
            // The same handler is attached to both events. If both fire, every stored handler runs
            // once per event.
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [System.Security.SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(Object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                foreach (EventHandler handler in this)
                {
                    handler(source, arguments);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
}
