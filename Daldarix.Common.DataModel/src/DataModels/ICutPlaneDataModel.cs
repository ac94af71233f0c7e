/*
 * A positionable, animatable cut plane that also carries cap settings: an enabled flag and a
 * Color3F cap color.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface ICutPlaneDataModel : IAnimatableDataModel, IPositionableDataModel
    {
        bool CapEnabled { get; }
        Color3F CapColor { get; }
    }
}
