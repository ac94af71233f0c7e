namespace Daldarix.Common.DataModel.ViewModels {
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows.Input;

    using Daldarix.Common.DataModel.Base;
    using Daldarix.Common.DataModel.DataModels;

    /// <summary>
    /// The animation timeline of a document: its animation rows, the selection, the visible time
    /// range and the playback rate.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IAnimationTimelineViewModel : INotifyPropertyChanged {
        /// <summary>
        /// The top-level rows of the timeline.
        /// </summary>
        SelectableList<IAnimationViewModel> Animations { get; }

        /// <summary>
        /// The rows of the current animation set.
        /// </summary>
        ObservableCollection<IAnimationViewModel> CurrentAnimations { get; }

        /// <summary>
        /// The rows of the current animation set and every row nested in a group.
        /// </summary>
        List<IAnimationViewModel> CurrentAnimationsRecursive { get; }

        List<IAnimationViewModel> AllAnimationsRecursive { get; }

        ObservableCollection<IAnimationViewModel> SelectedAnimations { get; }

        ObservableCollection<IKeyframeViewModel> SelectedKeyframes { get; }

        IModelSetDataModel CurrentModelSetDataModel { get; set; }

        double FramesPerSecond { get; set; }

        double SecondsPerFrame { get; }

        double Speed { get; set; }

        /// <summary>
        /// The visible time range, in seconds.
        /// </summary>
        double ViewStart { get; set; }

        double ViewEnd { get; set; }

        double RulerTickInterval { get; set; }

        bool IsEditPanelOpen { get; set; }

        bool IsMinimized { get; set; }

        /// <summary>
        /// The physics manager shows in the timeline's edit panel.
        /// </summary>
        bool IsPhysicsManagerOpen { get; set; }

        /// <summary>
        /// Toggled to put the focus on the timeline's search box.
        /// </summary>
        bool StartSearch { get; set; }

        ICommand CreateNewMotionStudyCommand { get; }

        /// <summary>
        /// A generated name for a new motion study.
        /// </summary>
        string NewMotionStudyName { get; }

        void InitializeFilter();

        void InvalidateCommands();

        void Reset();

        void ZoomToTimeline();

        void ZoomToTimeline(bool fitToDuration);

        void CalculateLoopEndSegmentDurations();

        void CreateAutoKeyframeForCameraSequence();

        /// <summary>
        /// Whether the dragged row may be dropped into the target group.
        /// </summary>
        bool CanGroup(IAnimationViewModel draggedAnimation, IAnimationViewModel targetGroup);

        void Group(IAnimationViewModel draggedAnimation, IAnimationViewModel targetGroup);

        /// <summary>
        /// Refreshes a group row after one of its rows changed.
        /// </summary>
        void UpdateGroup(IAnimationViewModel animation);
    }
}
