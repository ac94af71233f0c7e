// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: one link of the strategy chain a build runs through.
using System;

namespace Microsoft.Practices.ObjectBuilder
{
    public interface IBuilderStrategy
    {
        object BuildUp(IBuilderContext context, Type typeToBuild, object existing, string idToBuild);
    }
}
