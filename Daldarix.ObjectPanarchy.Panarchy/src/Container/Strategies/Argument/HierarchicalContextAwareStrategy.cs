namespace Daldarix.ObjectPanarchy.Panarchy.Container.Strategies.Argument
{
	using System;
	using Microsoft.Practices.ObjectBuilder;

	/// <summary>
	/// Checks to see if the object is an instance of IHierarchicalContextAware and if so
	/// sets the hierarchical context for the object.
	/// </summary>
	public class HierarchicalContextAwareStrategy : BuilderStrategy
    {
        private readonly IHierarchicalContext hierarchicalContext;

        public HierarchicalContextAwareStrategy(IHierarchicalContext hierarchicalContext)
        {
            this.hierarchicalContext = hierarchicalContext;
        }

        /// <summary>
        /// The context is set on the existing object before the rest of the chain runs.
        /// </summary>
        public override object BuildUp(IBuilderContext context, Type t, object existing, string id)
        {
            if (existing is IHierarchicalContextAware that)
            {
                that.SetHierarchicalContext(this.hierarchicalContext);
            }
	        return base.BuildUp(context, t, existing, id);
        }
    }
}
