/*
 * Presents one keyframe to a bound UI: its own Guid, the Guid of its animation, its frame time,
 * visibility, current state and in and out tangent rules, with change notification and disposal.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using Daldarix.Common.Base.Animation;
    using Daldarix.Common.Interfaces;
    using System;
    using System.ComponentModel;
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IKeyframeViewModel : INotifyPropertyChanged, IDisposable {
        /// <summary>
        /// The event is typed with ValueChangingEventArgs of double, so handlers get frame time
        /// values as doubles before the change is applied.
        /// </summary>
        event EventHandler<ValueChangingEventArgs<double>> FrameTimeChanging;

        Guid Guid { get; }

        Guid AnimationGuid { get; }

        double FrameTime { get; set; }

        bool IsCurrent { get; set; }

        bool Hidden { get; set; }

        AnimationKeyframeTangentRule TangentRuleIn { get; set; }

        AnimationKeyframeTangentRule TangentRuleOut { get; set; }
    }
}
