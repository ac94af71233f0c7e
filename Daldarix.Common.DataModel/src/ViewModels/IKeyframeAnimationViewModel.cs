/*
 * Adds to an animation view model, which is also selectable, a settable keyframed animation data
 * model, a read-only PathEnd and a settable loop end segment length.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using Daldarix.Common.Base.Types.Interfaces;
    using Daldarix.Common.DataModel.DataModels;
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IKeyframeAnimationViewModel : IAnimationViewModel, ISelectable {
        IKeyframedAnimationDataModel KeyframedAnimationDataModel { get; set; }

        double PathEnd { get; }

        float LoopEndSegmentLength { get; set; }
    }
}
