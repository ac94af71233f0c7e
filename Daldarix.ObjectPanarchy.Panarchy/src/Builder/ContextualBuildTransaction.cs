/*
 * Extends the build transaction so that, once the base injection step has run for an object, any
 * object implementing IHierarchicalContextAware is also given the context passed to the
 * constructor.
 */
using Daldarix.ObjectPanarchy.Panarchy.Container;
namespace Daldarix.ObjectPanarchy.Panarchy.Builder
{
    class ContextualBuildTransaction : BuildTransaction
    {
        private readonly IHierarchicalContext hierContext;

        public ContextualBuildTransaction(ContextContainer factory, IHierarchicalContext hierContext, UberBuildTrace uberTrace) : base(factory, uberTrace)
        {
            this.hierContext = hierContext;
        }

        protected override void CallInjectionMethods(object value)
        {
            // The base call runs the injection methods and queues the object for OnBuiltUp, so the
            // context is set after injection and before Build runs the queued OnBuiltUp callbacks.
            base.CallInjectionMethods(value);
            // With a null context this step is skipped, and aware objects get no context.
            if (hierContext != null)
            {
                IHierarchicalContextAware hca = value as IHierarchicalContextAware;
                if (hca != null)
                    hca.SetHierarchicalContext(hierContext);
            }
        }
    }
}
