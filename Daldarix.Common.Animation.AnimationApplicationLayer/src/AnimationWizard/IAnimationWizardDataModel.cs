using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels.AnimationWizard
{
    /// <summary>
    /// What the animation wizard edits.
    /// </summary>
    public interface IAnimationWizardDataModel : IBaseDataModel
    {
    }
}
