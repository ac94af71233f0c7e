// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: the default builder: type mapping, singletons, construction, injection methods, built-up callback.
using System;

namespace Microsoft.Practices.ObjectBuilder
{
    public class Builder : IBuilder<BuilderStage>
    {
        private readonly PolicyList policies = new PolicyList();
        private readonly StrategyList<BuilderStage> strategies = new StrategyList<BuilderStage>();

        /// <summary>
        /// Unlike ObjectBuilder's default builder, no reflection or property-setter strategies are
        /// added here, so properties are never injected.
        /// </summary>
        public Builder()
        {
            strategies.AddNew<TypeMappingStrategy>(BuilderStage.PreCreation);
            strategies.AddNew<SingletonStrategy>(BuilderStage.PreCreation);
            strategies.AddNew<CreationStrategy>(BuilderStage.Creation);
            strategies.AddNew<MethodExecutionStrategy>(BuilderStage.Initialization);
            strategies.AddNew<BuilderAwareStrategy>(BuilderStage.PostInitialization);
        }

        public PolicyList Policies
        {
            get { return policies; }
        }

        public StrategyList<BuilderStage> Strategies
        {
            get { return strategies; }
        }

        public object BuildUp(IReadWriteLocator locator, Type typeToBuild, string idToBuild, object existing, PolicyList transientPolicies)
        {
            var context = new BuilderContext(strategies.MakeStrategyChain(), locator, policies, transientPolicies ?? new PolicyList());
            if (context.HeadOfChain == null)
                return existing;
            return context.HeadOfChain.BuildUp(context, typeToBuild, existing, idToBuild);
        }

        public TTypeToBuild BuildUp<TTypeToBuild>(IReadWriteLocator locator, string idToBuild, object existing)
        {
            return (TTypeToBuild)BuildUp(locator, typeof(TTypeToBuild), idToBuild, existing, null);
        }
    }
}
