/*
 * Describes a pattern that repeats a source model. It is animatable and positionable, gives its
 * model count as a Float3, and holds pattern data, opacity and an environment-pass flag along with
 * the collection of patterned model instances.
 */
namespace Daldarix.Common.DataModel.DataModels
{
    using System.Reflection;
    using Daldarix.Common.DataModel.Base;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Project.Base;

    [Obfuscation(Exclude = true)]
    public interface IPatternInstanceDm : IAnimatableDataModel, IPositionableDataModel
    {
        Float3 ModelCount { get; }

        APatternData PatternData { get; }

        IModelInstanceDataModel SourceModelForPattern { get; }

        float Opacity { get; }

        bool ShowInEnvironmentPassesOnly { get; }

        IObservableEnumerable<IPatternedModelInstanceDm> Models { get; }
    }
}
