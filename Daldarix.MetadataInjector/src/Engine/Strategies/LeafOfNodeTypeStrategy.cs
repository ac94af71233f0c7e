using Daldarix.MetadataInjector.Models;

namespace Daldarix.MetadataInjector.Engine.Strategies
{
    /// <summary>
    /// Strategy pattern to figure out if we can inject the specified node type, that will get skipped by FilterBox official
    /// implementation.
    /// </summary>
    public class LeafOfNodeTypeStrategy : IMetadataCondition
    {
        public bool MeetsCondition(ConditionData data)
        {
            return IsLeafOfAtom(data.ParentAtom, data.ConditionType);
        }

        /// <summary>
        /// True when the atom itself or any BaseAtom ancestor has the type; the walk stops at the
        /// first parent that is not a BaseAtom.
        /// </summary>
        private bool IsLeafOfAtom(RawAtom atom, uint masterType)
        {
            if (atom is BaseAtom ba)
            {
                if (ba.Type == masterType)
                {
                    return true;
                }

                if (ba.Parent is BaseAtom parentBa)
                {
                    // if we're not there, recurse..
                    return IsLeafOfAtom(parentBa, masterType);
                }
            }

            return false;
        }
    }
}
