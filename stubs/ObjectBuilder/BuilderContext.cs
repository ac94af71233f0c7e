// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: the context of one build, holding the chain, locator and policies.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.ObjectBuilder
{
    public class BuilderContext : IBuilderContext
    {
        private readonly List<IBuilderStrategy> chain;
        private readonly IReadWriteLocator locator;
        private readonly PolicyList policies;
        private readonly PolicyList transientPolicies;

        public BuilderContext(IEnumerable<IBuilderStrategy> chain, IReadWriteLocator locator, PolicyList policies, PolicyList transientPolicies)
        {
            this.chain = new List<IBuilderStrategy>(chain);
            this.locator = locator;
            this.policies = policies;
            this.transientPolicies = transientPolicies;
        }

        public IBuilderStrategy HeadOfChain
        {
            get { return chain.Count > 0 ? chain[0] : null; }
        }

        public IReadWriteLocator Locator
        {
            get { return locator; }
        }

        public PolicyList Policies
        {
            get { return policies; }
        }

        public PolicyList TransientPolicies
        {
            get { return transientPolicies; }
        }

        public IBuilderStrategy GetNextInChain(IBuilderStrategy currentStrategy)
        {
            int index = chain.IndexOf(currentStrategy);
            if (index < 0 || index + 1 >= chain.Count)
                return null;
            return chain[index + 1];
        }

        public void RegisterObject(Type typeToBuild, object existing, string idToBuild)
        {
            if (locator != null)
                locator.Add(new DependencyResolutionLocatorKey(typeToBuild, idToBuild), existing);
        }
    }
}
