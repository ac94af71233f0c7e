/*
 * Builds context types through a context factory instead of the rest of the strategy chain. It
 * reuses an instance already in the local locator and registers each new one with the build
 * context. Other types pass straight to the next strategy.
 */
namespace Daldarix.ObjectPanarchy.Panarchy.Container.Strategies
{
    using Microsoft.Practices.ObjectBuilder;
    using System;

    /// <summary>
    /// Attempts to build instances of contexts. It only works when the IContextFactory instance is specified.
    /// </summary>
    public class ContextCreationStrategy : BuilderStrategy
    {
        private readonly ContextContainer container;
        private readonly IContextFactory contextFactory;

        public ContextCreationStrategy(ContextContainer container, IContextFactory contextFactory)
        {
            this.container = container;
            this.contextFactory = contextFactory;
        }

        public override object BuildUp(IBuilderContext context, Type typeToBuild, object existing, string idToBuild)
        {
            // FindInterfaces lists the interfaces a type implements or extends, so this matches
            // any class or interface built on IContext, but not IContext itself.
            if (typeToBuild.FindInterfaces(((m, criteria) => m == typeof (IContext)), null).Length > 0)
            {
                var key = new DependencyResolutionLocatorKey(typeToBuild, idToBuild);
                // SearchMode.Local looks only in this locator and not in its parents, so an
                // instance held only by a parent locator is not reused.
                if (context.Locator != null && context.Locator.Contains(key, SearchMode.Local))
                {
                    base.TraceBuildUp(context, typeToBuild, idToBuild, "");
                    return context.Locator.Get(key);
                }

                // Factorize the instance.
                if (contextFactory != null)
                {
                    var result = contextFactory.GetContextImplementation(typeToBuild, container, true);
                    RegisterObject(context, typeToBuild, result, idToBuild);
                    return result;
                }
                else
                {
                    // Reached only for context types, so a container without a factory cannot
                    // build any context it has not already located.
                    throw new InvalidOperationException("No IContextFactory in current context");
                }
            }
            return base.BuildUp(context, typeToBuild, existing, idToBuild);
        }

        private static void RegisterObject(IBuilderContext context, Type typeToBuild, object existing, string idToBuild)
        {
            context.RegisterObject(typeToBuild, existing, idToBuild);
        }
    }


}
