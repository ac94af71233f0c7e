/*
 * A keyframe in a camera sequence, naming the camera the keyframe refers to.
 */
using Daldarix.Common.Interfaces;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface ICameraSwitchKeyframeDm : IAnimationKeyframeDataModel
    {
        ICameraDataModel Camera { get; }
    }
}
