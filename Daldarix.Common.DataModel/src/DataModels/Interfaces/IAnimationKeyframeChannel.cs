/*
 * A keyframe channel's float value together with the curve parameters attached to it; it exposes
 * PropertyChanged and can be cloned.
 */
namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    #region using

    using System;
    using System.ComponentModel;
    using System.Reflection;
    using Daldarix.Common.Base.Types;

    #endregion
    
    [Obfuscation(Exclude = true)]
    public interface IAnimationKeyframeChannel : INotifyPropertyChanged, ICloneable
    {
        float Value { get; }
        IAnimationKeyframeCurveParameters CurveParameters { get; }
    }
}
