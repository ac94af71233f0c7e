// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: strategies grouped by stage, chained in stage order.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.ObjectBuilder
{
    public class StrategyList<TStageEnum>
    {
        private readonly SortedDictionary<TStageEnum, List<IBuilderStrategy>> stages = new SortedDictionary<TStageEnum, List<IBuilderStrategy>>();

        public void Add(IBuilderStrategy strategy, TStageEnum stage)
        {
            List<IBuilderStrategy> list;
            if (!stages.TryGetValue(stage, out list))
            {
                list = new List<IBuilderStrategy>();
                stages.Add(stage, list);
            }
            list.Add(strategy);
        }

        public void AddNew<TStrategy>(TStageEnum stage) where TStrategy : IBuilderStrategy, new()
        {
            Add(new TStrategy(), stage);
        }

        /// <summary>
        /// Stages in their enum order; within a stage, strategies in the order they were added.
        /// </summary>
        public List<IBuilderStrategy> MakeStrategyChain()
        {
            var chain = new List<IBuilderStrategy>();
            foreach (List<IBuilderStrategy> list in stages.Values)
            {
                chain.AddRange(list);
            }
            return chain;
        }
    }
}
