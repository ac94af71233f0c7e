// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: replaces the requested type by the one its ITypeMappingPolicy names.
using System;

namespace Microsoft.Practices.ObjectBuilder
{
    public class TypeMappingStrategy : BuilderStrategy
    {
        public override object BuildUp(IBuilderContext context, Type typeToBuild, object existing, string idToBuild)
        {
            ITypeMappingPolicy policy = context.Policies.Get<ITypeMappingPolicy>(typeToBuild, idToBuild);
            if (policy != null)
            {
                DependencyResolutionLocatorKey key = policy.Map(new DependencyResolutionLocatorKey(typeToBuild, idToBuild));
                typeToBuild = key.Type;
                idToBuild = key.ID;
            }
            return base.BuildUp(context, typeToBuild, existing, idToBuild);
        }
    }
}
