// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: what a strategy sees of the build in progress.
using System;

namespace Microsoft.Practices.ObjectBuilder
{
    public interface IBuilderContext
    {
        /// <summary>
        /// The first strategy of the chain; dependencies are built by starting there again.
        /// </summary>
        IBuilderStrategy HeadOfChain { get; }

        IReadWriteLocator Locator { get; }

        PolicyList Policies { get; }

        /// <summary>
        /// Policies given for this build only.
        /// </summary>
        PolicyList TransientPolicies { get; }

        /// <summary>
        /// Null when the strategy is the last one.
        /// </summary>
        IBuilderStrategy GetNextInChain(IBuilderStrategy currentStrategy);

        /// <summary>
        /// Puts an object in the locator under its type and id.
        /// </summary>
        void RegisterObject(Type typeToBuild, object existing, string idToBuild);
    }
}
