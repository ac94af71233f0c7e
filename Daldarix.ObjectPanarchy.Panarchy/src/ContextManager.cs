/*
 * Gives each thread its own ContextManagerContainer, kept in a thread-local data slot, and routes
 * the static entry points to it. Each container holds one default IContextManager for its thread.
 * That manager is either a standalone manager built on first use, or a temporary manager that
 * removes itself from the container when disposed. Managers are built by the container's context
 * factory. The factory is constructed with the container, which exposes the thread's locator
 * helper and build trace.
 */
using System;
using System.Threading;
using Daldarix.ObjectPanarchy.Panarchy.Builder;
using Daldarix.ObjectPanarchy.Panarchy.Container;
using Daldarix.ObjectPanarchy.Panarchy.Misc;

namespace Daldarix.ObjectPanarchy.Panarchy
{
    public static class ContextManager
    {
        /// <summary>
        /// Allocated once for the type. Each thread reads and writes its own value in this same
        /// slot.
        /// </summary>
        private static readonly LocalDataStoreSlot dataSlot;

        static ContextManager()
        {
            dataSlot = Thread.AllocateDataSlot();
        }

        /// <summary>
        /// This and ValidThreadDefaultManager both return the calling thread's current default
        /// manager.
        /// </summary>
        public static IContextManager TestingThreadDefaultManager
        {
            get
            {
                return Container.DefaultManager;
            }
        }

        public static IContextManager ValidThreadDefaultManager
        {
            get
            {
                return Container.DefaultManager;
            }
        }

        private static ContextManagerContainer Container
        {
            get
            {
                // GetData returns null on a thread that has never stored a value. So the first
                // access on each thread creates and stores that thread's container, and later
                // calls on the same thread get the same instance.
                var container = (ContextManagerContainer)System.Threading.Thread.GetData(dataSlot);
                if (container == null)
                {
                    container = new ContextManagerContainer();
                    System.Threading.Thread.SetData(dataSlot, container);
                }
                return container;
            }
        }

        public static IContextManager CreateStandaloneManager()
        {
            return Container.CreateStandaloneManager();
        }

        /// <summary>
        /// Replaces the calling thread's default manager until the returned manager is disposed.
        /// </summary>
        public static ITemporaryContextManager CreateTemporaryUnitTestDefaultManager()
        {
            return Container.CreateTemporaryDefaultManager();
        }
    }

    public class ContextManagerContainer : IContextManagementInternalObjects
    {
        /// <summary>
        /// Constructed with this container as its IContextManagementInternalObjects.
        /// </summary>
        private readonly ContextFactory<HierarchicalContextContainer> factory;
        private readonly IStaticContextLocatorHelper staticContextHelper = new StaticContextLocatorHelper();
        private readonly UberBuildTrace threadBuildTracer = new UberBuildTrace();
        /// <summary>
        /// Null until DefaultManager is first read or a temporary manager is installed. It is reset
        /// to null when that temporary manager is disposed.
        /// </summary>
        private IContextManager defaultManager;

        public ContextManagerContainer()
        {
            factory = new ContextFactory<HierarchicalContextContainer>(this);
        }

        public IContextManager DefaultManager
        {
            get
            {
                if (defaultManager == null)
                {
                    defaultManager = CreateStandaloneManager();
                }
                return defaultManager;
            }
        }

        #region IContextManagementInternalObjects Members

        public IStaticContextLocatorHelper StaticContextLocatorHelper
        {
            get
            {
                return staticContextHelper;
            }
        }

        public UberBuildTrace ThreadBuildTrace
        {
            get
            {
                return threadBuildTracer;
            }
        }

        #endregion

        public IContextManager CreateStandaloneManager()
        {
            return factory.CreateContext<IRootContext>().IContextManager;
        }

        public ITemporaryContextManager CreateTemporaryDefaultManager()
        {
            var rootContext = factory.CreateContext<ITemporaryRootContext>();
            // The cast needs the factory's ITemporaryRootContext to supply a
            // TempContextManagerImplementation. Registering this container lets that manager clear
            // itself from defaultManager when disposed.
            var contextManager = (TempContextManagerImplementation)rootContext.IContextManager;
            contextManager.SetContextManagerContainer(this);
            defaultManager = contextManager;
            return rootContext.ITemporaryContextManager;
        }

        /// <summary>
        /// Clears the default only if it is still this temporary manager. Disposing an older
        /// temporary manager after a newer one replaced it therefore leaves the newer default in
        /// place. After a clear, the next DefaultManager read creates a fresh standalone manager
        /// rather than restoring any earlier one.
        /// </summary>
        public void ContextDisposed(TempContextManagerImplementation implementation)
        {
            if (implementation == defaultManager)
            {
                defaultManager = null;
            }
        }
    }
}
