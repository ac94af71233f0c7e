/*
 * Prepares unstarted threads whose context is filled from this coordinator's context. CreateThread
 * maps the requested context type, reads its definition and builds its policies. It then collects,
 * on the calling thread, the services marked to be initialized from the parent. The thread runs
 * the start parameters' InternalThreadStart, which registers those objects in the new thread's
 * context.
 */
using System;
using System.Collections.Generic;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.ObjectPanarchy.Panarchy.Container;
using Daldarix.ObjectPanarchy.Panarchy.Container.Strategies;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.ObjectPanarchy.Panarchy.Threads
{
    /// <summary>
    /// Creates worker threads, which the caller starts, whose contexts receive selected services
    /// taken from this coordinator's context.
    /// </summary>
    public class ThreadCoordinator : IThreadCoordinator
    {
        private readonly HierarchicalContextContainer container;

        public ThreadCoordinator(IHierarchicalContext container)
        {
            this.container = (HierarchicalContextContainer)container;
        }

        #region IThreadCoordinator Members

        public System.Threading.Thread CreateThread<T>(BaseThreadStartParameters start) where T : IHierarchicalContext
        {
            Type contextType = typeof(T);
            // The mapped type is used both for the definition lookup here and for the promotion on
            // the new thread.
            start.ContextType = contextType = container.MapContextType(contextType);
            IContextDefinition definition = ((IContextFactoryInternal)container.ContextFactory).GetContextDefinition(contextType);
            
            PolicyBuilder builder = new PolicyBuilder();
            PolicyList policies = new PolicyList();
            // Fills the policy list that GetMappedType uses below to map each entry's target type.
            builder.UpdatePolicies(definition, policies);
            start.InitializationObjects = BuildOnCreationMembers(container, definition, policies);

            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(start.InternalThreadStart));
            // Apartment state can only be set before a thread starts, which holds here because the
            // thread is returned unstarted.
            thread.SetApartmentState(start.ApartmentState);
            thread.IsBackground = start.IsBackground;
            if (start.Name != null)
            {
                thread.Name = start.Name;
            }
            return thread;
        }

        #endregion

        /// <summary>
        /// An entry is copied when its BuildAttribute.When, or failing that its
        /// ImplementationAttribute.Create, is OnThreadInitializeFromParent. Every other entry
        /// counts as OnDemand and is skipped.
        /// </summary>
        protected Dictionary<Type, object> BuildOnCreationMembers(IContext supplier, IContextDefinition contextDefinition, PolicyList policies)
        {
            Dictionary<Type, object> initializationObject = new Dictionary<Type, object>();
            foreach (IContextEntryDefinition contextEntryDefinition in contextDefinition.IContextEntryDefinitions)
            {
                BuildAttribute buildAttribute = ContextContainer.GetFirstAttribute<BuildAttribute>(contextEntryDefinition.MemberInfo);
                CreationRules rule = CreationRules.OnDemand;
                if (buildAttribute != null && buildAttribute.When == CreationRules.OnThreadInitializeFromParent)
                {
                    rule = CreationRules.OnThreadInitializeFromParent;
                }
                else
                {
                    ImplementationAttribute implementationAttribute = ContextContainer.GetFirstAttribute<ImplementationAttribute>(contextEntryDefinition.MemberInfo);
                    if (implementationAttribute != null && implementationAttribute.Create == CreationRules.OnThreadInitializeFromParent)
                    {
                        rule = CreationRules.OnThreadInitializeFromParent;
                    }
                }

                if (rule == CreationRules.OnThreadInitializeFromParent)
                {
                    Type targetType = PolicyBuilder.GetTargetType(contextEntryDefinition.MemberInfo);
                    targetType = PolicyBuilder.GetMappedType(policies, targetType);
                    // Keys are target types after policy mapping. Two entries mapping to the same
                    // type share one key, and only the first is resolved. Values are fetched from
                    // supplier now, on the creating thread, and those same instances are later
                    // registered in the worker's context.
                    if (!initializationObject.ContainsKey(targetType))
                    {
                        initializationObject[targetType] = supplier.Get(targetType);
                    }                    
                }
            }

            return initializationObject;
        }
    }
}
