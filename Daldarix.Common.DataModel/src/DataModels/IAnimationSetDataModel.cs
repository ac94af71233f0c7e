/*
 * An animation set groups animations under a Duration and DefaultFramesPerSecond, beside a flag,
 * AutomaticallySetDurationToLastKeyframeTime.
 */
using Daldarix.Common.DataModel.Base;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IAnimationSetDataModel : IBaseDataModel
    {
        float Duration { get; }
        bool AutomaticallySetDurationToLastKeyframeTime { get; }
        float DefaultFramesPerSecond { get; }
        IObservableEnumerable<IAnimationDataModel> Animations { get; }
    }
}
