// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: policies keyed by policy interface, type to build and id.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.ObjectBuilder
{
    public class PolicyList
    {
        private readonly Dictionary<PolicyKey, IBuilderPolicy> policies = new Dictionary<PolicyKey, IBuilderPolicy>();

        /// <summary>
        /// Returns the policy of kind TPolicy set for exactly this type and id, or null.
        /// </summary>
        public TPolicy Get<TPolicy>(Type typeToBuild, string idToBuild) where TPolicy : IBuilderPolicy
        {
            IBuilderPolicy policy;
            if (policies.TryGetValue(new PolicyKey(typeof(TPolicy), typeToBuild, idToBuild), out policy))
            {
                return (TPolicy)policy;
            }
            return default(TPolicy);
        }

        /// <summary>
        /// Replaces any policy of kind TPolicy already set for this type and id.
        /// </summary>
        public void Set<TPolicy>(TPolicy policy, Type typeToBuild, string idToBuild) where TPolicy : IBuilderPolicy
        {
            policies[new PolicyKey(typeof(TPolicy), typeToBuild, idToBuild)] = policy;
        }

        private struct PolicyKey : IEquatable<PolicyKey>
        {
            private readonly Type policyType;
            private readonly Type typeToBuild;
            private readonly string idToBuild;

            public PolicyKey(Type policyType, Type typeToBuild, string idToBuild)
            {
                this.policyType = policyType;
                this.typeToBuild = typeToBuild;
                this.idToBuild = idToBuild;
            }

            public bool Equals(PolicyKey other)
            {
                return policyType == other.policyType && typeToBuild == other.typeToBuild && idToBuild == other.idToBuild;
            }

            public override bool Equals(object obj)
            {
                return obj is PolicyKey && Equals((PolicyKey)obj);
            }

            public override int GetHashCode()
            {
                int hash = policyType.GetHashCode();
                if (typeToBuild != null)
                    hash = hash * 31 + typeToBuild.GetHashCode();
                if (idToBuild != null)
                    hash = hash * 31 + idToBuild.GetHashCode();
                return hash;
            }
        }
    }
}
