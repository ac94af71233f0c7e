/*
 * An animation that groups other animation data models and also exposes its own keyframe
 * collection.
 */
namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.Base;

    [Obfuscation(Exclude = true)]
    public interface IGroupedAnimationDm : IAnimationDataModel
    {
        IObservableEnumerable<IAnimationDataModel> Animations { get; }

        IObservableEnumerable<IAnimationKeyframeDataModel> Keyframes { get; }
    }
}
