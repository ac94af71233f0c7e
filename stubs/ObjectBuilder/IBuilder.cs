// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: a builder with staged strategies and a policy list.
using System;

namespace Microsoft.Practices.ObjectBuilder
{
    public interface IBuilder<TStageEnum>
    {
        PolicyList Policies { get; }

        StrategyList<TStageEnum> Strategies { get; }

        object BuildUp(IReadWriteLocator locator, Type typeToBuild, string idToBuild, object existing, PolicyList transientPolicies);

        TTypeToBuild BuildUp<TTypeToBuild>(IReadWriteLocator locator, string idToBuild, object existing);
    }
}
