/*
 * Tracks, for one thread, the current default context of a context hierarchy and lets callers
 * deepen it. Promoting to a context type creates each missing level between the current default
 * and that type, following parent links from ContextUtils. The manager is bound to the thread that
 * constructed it. The Default getter and the generic PromoteDefault throw when called from another
 * thread.
 */
using System;
using System.Threading;
using Daldarix.ObjectPanarchy.Panarchy.Container;

namespace Daldarix.ObjectPanarchy.Panarchy
{
    public class ContextManagerImplementation : IContextManager
    {
        private readonly Thread thread;
        private HierarchicalContextContainer currentDefaultContext;

        public ContextManagerImplementation(IRootContext rootContext)
        {
            // The `as` cast leaves the default null if the root context is not a
            // HierarchicalContextContainer.
            currentDefaultContext = rootContext as HierarchicalContextContainer;
            thread = Thread.CurrentThread;
        }

        private void CheckThread()
        {
            if (Thread.CurrentThread != thread)
            {
                throw new InvalidOperationException("ContextManager called on a different thread than it was created on.");
            }
        }

        #region IContextManager Members

        public T PromoteDefault<T>() where T : class, IContext
        {
            CheckThread();
            return PromoteDefault(typeof(T)) as T;
        }

        /// <summary>
        /// Throws unless some ancestor of the requested type is already implemented by the current
        /// default. New levels must extend the existing chain rather than start a branch beside it.
        /// </summary>
        public IContext PromoteDefault(Type t)
        {
            if (!IsProperlyRootedAtDefault(t))
            {
                throw new InvalidOperationException("Context Hierarchy does not allow branching.");
            }

            return BuildDefault(t);
        }

        /// <summary>
        /// contextType is only checked to be an IContext type. The service itself is resolved from
        /// the current default context.
        /// </summary>
        public T GetServiceFromContext<T>(Type contextType)
        {
            if(!(typeof(IContext).IsAssignableFrom(contextType)))
            {
                throw new ArgumentException($"GetServiceFromContext called with old style context {contextType}");
            }

            return ((IContext)Default).GetService<T>();
        }

        #endregion

        /// <summary>
        /// Starts from the type's parent, not the type itself, and climbs until IRootContext has
        /// been tested. Example: if T's parent is A and A has no Parent attribute, A is tested
        /// first, then IRootContext, and then the loop stops with false.
        /// </summary>
        private bool IsProperlyRootedAtDefault(Type type)
        {
            do
            {
                type = ContextUtils.GetParentContextType(type);
                if (type.IsAssignableFrom(currentDefaultContext.GetType()))
                {
                    return true;
                }
            }
            while (type != typeof(IRootContext));

            return false;
        }

        /// <summary>
        /// Recurses up to the nearest ancestor the default already implements, then creates each
        /// level downward as a child of the one above. Each new container becomes the default
        /// before its auto-create instances are built.
        /// </summary>
        private HierarchicalContextContainer BuildDefault(Type type)
        {
            if (type.IsAssignableFrom(currentDefaultContext.GetType()))
            {
                return currentDefaultContext;
            }

            var parentContext = ContextUtils.GetParentContextType(type);
            var container = (HierarchicalContextContainer)BuildDefault(parentContext).CreateContext(type, false);
            currentDefaultContext = container;
            container.BuildAutoCreateInstances();
            return currentDefaultContext;
        }

        public IHierarchicalContext Default
        {
            get
            {
                CheckThread();
                return currentDefaultContext;
            }
        }
    }
}
