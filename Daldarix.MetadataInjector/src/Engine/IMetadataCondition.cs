using Daldarix.MetadataInjector.Engine.Strategies;

namespace Daldarix.MetadataInjector.Engine
{
    /// <summary>
    /// Strategy pattern to figure out if we can inject the specified node type, that will get skipped by FilterBox official
    /// implementation
    /// </summary>
    public interface IMetadataCondition
    {
        bool MeetsCondition(ConditionData data);
    }
}
