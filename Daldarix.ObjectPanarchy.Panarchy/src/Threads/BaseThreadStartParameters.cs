/*
 * Carries the settings for a worker thread made by ThreadCoordinator, plus the entry point that
 * thread runs. InternalThreadStart runs on the new thread. It promotes that thread's own default
 * manager to ContextType, then registers each initialization object in the resulting context as a
 * service. It then hands the context to the subclass's Start.
 */
using System;
using System.Collections.Generic;
using Daldarix.ObjectPanarchy.Panarchy;
using System.Threading;

namespace Daldarix.ObjectPanarchy.Panarchy.Threads
{
    public abstract class BaseThreadStartParameters
    {
        private ApartmentState apartmentState;
        private bool isBackground;
        private string name;
        private Type contextType;

        private Dictionary<Type, object> initializationObjects;

        internal abstract void Start(IHierarchicalContext context);

        internal void InternalThreadStart()
        {
            // ContextManager gives the new thread its own container and default manager. So this
            // promotion starts from that thread's root, not from the creating thread's context.
            IHierarchicalContext context = (IHierarchicalContext)ContextManager.ValidThreadDefaultManager.PromoteDefault(ContextType);
            // InitializationObjects must be set before the thread runs;
            // ThreadCoordinator.CreateThread sets it.
            foreach (KeyValuePair<Type, object> entry in initializationObjects)
            {
                context.RegisterService(entry.Key, entry.Value);
            }            
            Start(context);
        }

        public ApartmentState ApartmentState
        {
            get { return apartmentState; }
            set { apartmentState = value; }
        }

        public bool IsBackground
        {
            get { return isBackground; }
            set { isBackground = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Set by CreateThread to the mapped context type, which is then promoted on the new
        /// thread.
        /// </summary>
        internal Type ContextType
        {
            get
            {
                return contextType;
            }
            set
            {
                contextType = value;
            }
        }

        internal Dictionary<Type, object> InitializationObjects
        {
            get
            {
                return initializationObjects;
            }
            set
            {
                initializationObjects = value;
            }
        }
    }
}
