using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.ViewModels;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels
{
    /// <summary>
    /// A keyframe row whose data model holds a channel set, so its tangents, tension and ease can
    /// be edited.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IChannelSetKeyframeViewModel : IKeyframeViewModel
    {
        IAnimationKeyframeDataModel AnimationKeyframeDataModel { get; }
    }
}
