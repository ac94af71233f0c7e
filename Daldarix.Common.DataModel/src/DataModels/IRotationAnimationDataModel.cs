/*
 * Describes an animation that rotates about an axis and centre by a total amount within the start
 * time and duration from ITimeFrameDataModel. It also has ease-in and ease-out values and a flag
 * to rotate around the aim target.
 */
namespace Daldarix.Common.DataModel.DataModels
{
    using System.Reflection;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels.Interfaces;

    [Obfuscation(Exclude = true)]
    public interface IRotationAnimationDataModel : IAnimationDataModel, ITimeFrameDataModel
    {
        Float3 AxisOfRotation { get; }

        Float3 CenterOfRotation { get; }

        float TotalRotation { get; }

        float EaseIn { get; }

        float EaseOut { get; }

        bool RotateAroundAimTarget { get; }
    }
}
