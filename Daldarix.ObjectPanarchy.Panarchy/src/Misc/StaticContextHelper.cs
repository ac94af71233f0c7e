/*
 * Keeps a stack of "current" contexts, held by the IStaticContextLocatorHelper each context
 * supplies, for code that has no context reference. The static helper resolves an object to a
 * context, asks that context for its helper and pushes onto it. The returned marker pops its entry
 * when disposed, after running the pop handlers registered while it was on top. FindContext reads
 * the top of the stack reached through the calling thread's default context.
 */
using System;
using System.Collections.Generic;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.ObjectPanarchy.Panarchy.Misc
{
    public static class StaticContextHelper
    {
        public static IContextLocatorMarker Push(object what)
        {
            IContext context = GetContext(what);
            return PushContext(context);
        }

        public static IContextLocatorMarker PushForFormInitialization<T> (object contextParent) where T : class, IContext
        {
            // Throws InvalidCastException if the resolved context is not an IHierarchicalContext.
            // The new child is pushed, not the parent.
            IContext newContext = ((IHierarchicalContext)GetContext(contextParent)).CreateChildContext<T>();
            return PushContext(newContext);
        }

        public static IContextLocatorMarker PushForFormInitialization (object contextParent)
        {
            IHierarchicalContext context = (IHierarchicalContext)GetContext(contextParent);
            return PushContext(context);
        }

        public static IContextLocatorMarker PushForTesting<T> () where T : class, IContext
        {
            // The child is already an IContext, so Push pushes it unchanged.
            return Push(ContextManager.TestingThreadDefaultManager.Default.CreateChildContext<T>());
        }

        public static IContext FindContext ()
        {
            IContext context = ContextManager.TestingThreadDefaultManager.Default;
            return context.Get<IStaticContextLocatorHelper>().CurrentContext;
        }

        /// <summary>
        /// Pushes onto the helper that the context itself supplies, so the stack used depends on
        /// that context.
        /// </summary>
        private static IContextLocatorMarker PushContext(IContext c)
        {
            return c.Get<IStaticContextLocatorHelper>().PushContext(c);
        }

        /// <summary>
        /// Resolution order: the object itself if it is an IContext, then a provider's non-null
        /// Context, otherwise the calling thread's default context. A null argument falls through
        /// to that default.
        /// </summary>
        private static IContext GetContext (object what)
        {
            IContext context = what as IContext;

            if (context != null)
            {
                return context;
            }

            IHierarchicalContextProvider provider = what as IHierarchicalContextProvider;

            if (provider != null && provider.Context != null)
            {
                return provider.Context;
            }

            return ContextManager.TestingThreadDefaultManager.Default;
        }
    }

    public class ContextEventArgs : EventArgs
    {
        private readonly IContext context;

        public ContextEventArgs(IContext context)
        {
            this.context = context;
        }

        public IContext Context
        {
            get { return context; }
        }
    }

    public class StaticContextLocatorHelper : IStaticContextLocatorHelper
    {
        /// <summary>
        /// Never empty: the bottom marker holds a null context and is never handed out. So
        /// CurrentContext returns null when nothing is pushed, and Peek does not throw.
        /// </summary>
        private readonly Stack<ContextLocatorMarker> markerStack = new Stack<ContextLocatorMarker>();

        public StaticContextLocatorHelper()
        {
            markerStack.Push(new ContextLocatorMarker(null, this));
        }

        #region IStaticContextLocatorHelper Members

        public IContext CurrentContext
        {
            get
            {
                return markerStack.Peek().Context;
            }
        }

        #endregion

        public IContextLocatorMarker PushContext(IContext context)
        {
            ContextLocatorMarker marker = new ContextLocatorMarker(context, this);

            markerStack.Push(marker);
            return marker;
        }

        /// <summary>
        /// Pops only when the disposed marker is on top, so markers are disposed in reverse push
        /// order. A marker disposed out of order stays on the stack. Example: push A, push B, then
        /// dispose A, and both remain. Disposing B then pops B, and A is current again.
        /// </summary>
        private void MarkerDisposed(ContextLocatorMarker marker)
        {
            if (marker == markerStack.Peek())
            {
                markerStack.Pop();
            }
        }

        private class ContextLocatorMarker : IContextLocatorMarker
        {
            private readonly IContext context;
            private readonly StaticContextLocatorHelper owner;

            private List<EventHandler<ContextEventArgs>> handlers = new List<EventHandler<ContextEventArgs>>();

            public ContextLocatorMarker(IContext context, StaticContextLocatorHelper owner)
            {
                this.context = context;
                this.owner = owner;
            }

            public IContext Context
            {
                get { return context; }
            }

            #region IDisposable Members

            /// <summary>
            /// Handlers run with the marker's context as sender and in the args before the marker
            /// leaves the stack. So CurrentContext still returns this context while they run.
            /// </summary>
            public void Dispose()
            {
                ContextEventArgs args = new ContextEventArgs(context);

                foreach (var handler in handlers)
                {
                    handler(context, args);
                }

                handlers.Clear();
                handlers = null;

                owner.MarkerDisposed(this);
            }
            #endregion

            public void AddPopHandler(EventHandler<ContextEventArgs> handler)
            {
                handlers.Add(handler);
            }
        }

        #region IStaticContextLocatorHelper Members

        public IContextLocatorMarker PushContext(IHierarchicalContextProvider provider)
        {
            return PushContext(provider.Context);
        }

        /// <summary>
        /// Attaches to the marker on top now, so the handler runs when that push ends, not on later
        /// pushes. A handler added while nothing is pushed goes on the bottom marker.
        /// </summary>
        public void RegisterForContextPopNotification(EventHandler<ContextEventArgs> handler)
        {
            this.markerStack.Peek().AddPopHandler(handler);
        }

        #endregion
    }
}
