/*
 * Short-circuits a build when a transient argument policy exists for the requested type and id:
 * its preset object is returned and later strategies never run. Otherwise the build passes on
 * unchanged.
 */
namespace Daldarix.ObjectPanarchy.Panarchy.Container.Strategies.Argument
{
	using Microsoft.Practices.ObjectBuilder;
	using System;

	public class ArgumentStrategy : BuilderStrategy
    {
        public override object BuildUp(IBuilderContext context, Type typeToBuild, object existing, string idToBuild)
        {
            if (context.TransientPolicies != null)
            {
                var policy = context.TransientPolicies.Get<IArgumentPolicy>(typeToBuild, idToBuild);
                if (policy != null)
                {
                    return policy.Get();
                }
            }

	        return base.BuildUp(context, typeToBuild, existing, idToBuild);
        }
    }
}
