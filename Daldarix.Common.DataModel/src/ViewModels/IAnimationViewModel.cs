/*
 * Declares the bindable state of one timeline animation row: naming and identity, selection, lock
 * and edit flags, its place under a parent row, the animatable and animation data it shows, its
 * keyframes and display options. Change notification and disposal come from the base interfaces.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using System;
    using System.ComponentModel;
    using System.Reflection;

    using Daldarix.Common.Base.Types.Interfaces;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces;

    /// <summary>
    /// One animation row of the timeline.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IAnimationViewModel : ISelectable, INotifyPropertyChanged, IDisposable {
        string Name { get; set; }

        Guid Guid { get; }

        bool IsSelected { get; set; }

        bool IsLocked { get; set; }

        bool IsNameBeingEdited { get; set; }

        IAnimationViewModel Parent { get; }

        /// <summary>
        /// Level is set independently of Parent; callers keep the two consistent.
        /// </summary>
        uint Level { get; set; }

        IAnimatableDataModel AnimatableDataModel { get; }

        IAnimationDataModel AnimationDataModel { get; }

        ICountableEnumerable<IKeyframeViewModel> Frames { get; }
        bool IsVisible { get; set; }
        Daldarix.Common.Base.Types.AnimationOwnerType OwnerType { get; }
        bool AllowRibbonToggle { get; }
        bool ShowRibbonInViewport { get; set; }
        bool EnableQuaternionRotation { get; set; }
        System.Windows.Media.Color ElementColor { get; set; }
    }
}
