// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: returns the instance a singleton already has in the locator, and keeps the one it builds.
using System;

namespace Microsoft.Practices.ObjectBuilder
{
    public class SingletonStrategy : BuilderStrategy
    {
        public override object BuildUp(IBuilderContext context, Type typeToBuild, object existing, string idToBuild)
        {
            ISingletonPolicy policy = context.Policies.Get<ISingletonPolicy>(typeToBuild, idToBuild);
            if (policy == null || !policy.IsSingleton || context.Locator == null)
            {
                return base.BuildUp(context, typeToBuild, existing, idToBuild);
            }

            var key = new DependencyResolutionLocatorKey(typeToBuild, idToBuild);
            if (context.Locator.Contains(key, SearchMode.Up))
            {
                TraceBuildUp(context, typeToBuild, idToBuild, "singleton found");
                return context.Locator.Get(key);
            }

            object result = base.BuildUp(context, typeToBuild, existing, idToBuild);
            if (!context.Locator.Contains(key, SearchMode.Local))
            {
                context.RegisterObject(typeToBuild, result, idToBuild);
            }
            return result;
        }
    }
}
