// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: tells an IBuilderAware object that it has been built.
using System;

namespace Microsoft.Practices.ObjectBuilder
{
    public class BuilderAwareStrategy : BuilderStrategy
    {
        public override object BuildUp(IBuilderContext context, Type typeToBuild, object existing, string idToBuild)
        {
            object result = base.BuildUp(context, typeToBuild, existing, idToBuild);
            IBuilderAware aware = result as IBuilderAware;
            if (aware != null)
            {
                aware.OnBuiltUp(idToBuild);
            }
            return result;
        }
    }
}
