/*
 * A camera sequence is an animation whose keyframes are camera switch keyframes, paired with
 * sequence animation data typed over camera data models.
 */
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.Interfaces;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface ICameraSequenceAnimationDataModel : IAnimationDataModel
    {
        ISequenceAnimationData<ICameraDataModel> SequenceAnimationData { get; }
        IObservableEnumerable<ICameraSwitchKeyframeDm> Keyframes { get; }
    }
}
