/*
 * Presents one camera sequence animation on the timeline. It follows a single camera sequence data
 * model and turns that model's name, activity and color changes into its own property
 * notifications. It also keeps a list of camera labels, one for each gap between consecutive
 * visible camera switch keyframes. The labels are rebuilt after frames are added or removed, and
 * when a frame's time, target camera or hidden flag changes. Assigning the data model moves the
 * event subscriptions to the new model and replays its keyframes. Disposing clears the assignment,
 * which detaches the handlers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel;
using Daldarix.Common.Interfaces.Contexts;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class CameraSequenceAnimationViewModel : AKeyframeAnimationVm
    {
        private readonly IAnimationDataProvider dataProvider;

        #region IDisposable Support
        private bool _disposedValue = false;
        private ICameraSequenceAnimationDataModel _cameraSequenceAnimationDataModel;
        /// <summary>
        /// Set while AddFrames runs, so each AddFrame call inside it skips rebuilding labels. The
        /// rebuild then happens once at the end.
        /// </summary>
        private bool _isInternalChange;

        /// <summary>
        /// Runs its body only once. Clearing the data model through its setter unsubscribes both
        /// handlers before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Dispose of managed state (managed objects).
                    CameraSequenceAnimationDataModel = null;
                }

                _disposedValue = true;
            }

            base.Dispose(disposing);
        }

        #endregion

        public override ObservableCollection<CameraLabelVm> CameraLabels { get; } =
            new ObservableCollection<CameraLabelVm>();

        public CameraSequenceAnimationViewModel(IDocumentBaseContext documentContext, IUiChanger uiChanger,
            IFrameQueueing frameQueueing, IAnimationDataProvider dataProvider, IAnimationTimelineViewModel timelineViewModel)
            : base(documentContext, uiChanger, frameQueueing, timelineViewModel)
        {
            this.dataProvider = dataProvider;
        }

        public ICameraSequenceAnimationDataModel CameraSequenceAnimationDataModel
        {
            get { return _cameraSequenceAnimationDataModel; }
            set
            {
                // Unhook the previous model first so it no longer drives this view model.
                if (_cameraSequenceAnimationDataModel != null)
                {
                    _cameraSequenceAnimationDataModel.PropertyChanged -= DataModelPropertyChanged;
                    _cameraSequenceAnimationDataModel.Keyframes.CollectionChanged -= ImmediateKeyframesCollectionChanged;
                }

                _cameraSequenceAnimationDataModel = value;

                if (_cameraSequenceAnimationDataModel != null)
                {
                    _cameraSequenceAnimationDataModel.PropertyChanged += DataModelPropertyChanged;
                    _cameraSequenceAnimationDataModel.Keyframes.CollectionChanged += ImmediateKeyframesCollectionChanged;
                    // CollectionChanged only reports later changes, so the handler is called once
                    // with all current keyframes as a single Add.
                    ImmediateKeyframesCollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, _cameraSequenceAnimationDataModel.Keyframes));
                }
            }
        }

        /// <summary>
        /// Camera sequences report no quaternion rotation, and the setter ignores writes.
        /// </summary>
        public override bool EnableQuaternionRotation
        {
            get { return false; }
            set { }
        }

        public override bool AllowRibbonToggle
        {
            get { return false; }
        }

        public override IAnimationDataModel AnimationDataModel
        {
            get { return _cameraSequenceAnimationDataModel; }
        }

        public override IAnimatableDataModel AnimatableDataModel { get; }

        /// <summary>
        /// With fewer than two visible camera keyframes the old labels are cleared and none are
        /// added, since no segment can be formed.
        /// </summary>
        private void AdjustCameraLabels()
        {
            if (Frames.OfType<CameraSwitchKeyframeVm>().Count(frame => !frame.Hidden) < 2)
            {
                CameraLabels.Clear();
                return;
            }

            CameraLabels.Clear();

            // Sorting by time makes each adjacent pair in the list bound one segment.
            var cameraFrames = Frames.OfType<CameraSwitchKeyframeVm>()
                .Where(frame => !frame.Hidden)
                .OrderBy(frame => frame.FrameTime)
                .ToList();

            for (var i = 0; i < cameraFrames.Count - 1; i++)
            {
                // Each label names the camera switched to at the start of its segment. For frames
                // at 10 and 30, LabelTime is 20 (the midpoint) and SegmentTime is 20. N visible
                // frames give N-1 labels.
                var label = new CameraLabelVm(cameraFrames[i].CameraToSwitch)
                {
                    LabelTime = (cameraFrames[i].FrameTime + cameraFrames[i + 1].FrameTime) / 2,
                    SegmentTime = cameraFrames[i + 1].FrameTime - cameraFrames[i].FrameTime
                };
                CameraLabels.Add(label);
            }
        }

        protected override void KeyframeDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Moving a frame can change the path bounds as well as the segments, so both are
            // refreshed.
            if (e.PropertyName == nameof(CameraSwitchKeyframeVm.FrameTime))
            {
                RaisePropertyChanged(nameof(AKeyframeAnimationVm.PathStart));
                RaisePropertyChanged(nameof(AKeyframeAnimationVm.PathDuration));
                RaisePropertyChanged(nameof(AKeyframeAnimationVm.PathEnd));
                AdjustCameraLabels();
            }
            else if (e.PropertyName == nameof(CameraSwitchKeyframeVm.CameraToSwitch) || e.PropertyName.Equals(nameof(CameraSwitchKeyframeVm.Hidden)))
            {
                AdjustCameraLabels();
            }
        }

        /// <summary>
        /// Maps data model property names to this view model's own names; for example, Active is
        /// raised as IsVisible.
        /// </summary>
        private void DataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ICameraSequenceAnimationDataModel.Name))
            {
                RaisePropertyChanged(nameof(Name));
            }
            else if (e.PropertyName == nameof(ICameraSequenceAnimationDataModel.Active))
            {
                RaisePropertyChanged(nameof(IsVisible));
            }
            else if (e.PropertyName.Equals(nameof(ICameraSequenceAnimationDataModel.ElementColor)))
            {
                RaisePropertyChanged(nameof(ElementColor));
            }
        }

        public override void AddFrame(IKeyframeViewModel keyframe)
        {
            base.AddFrame(keyframe);

            // Outside a batch, rebuild the labels right away.
            if (!_isInternalChange)
            {
                AdjustCameraLabels();
            }
        }

        public override void AddFrames(IEnumerable<IKeyframeViewModel> keyframes)
        {
            // The flag is cleared before the single rebuild so that later individual adds rebuild
            // again.
            _isInternalChange = true;
            base.AddFrames(keyframes);
            _isInternalChange = false;
            AdjustCameraLabels();
        }

        public override void RemoveFrame(IKeyframeViewModel keyFrame)
        {
            base.RemoveFrame(keyFrame);
            AdjustCameraLabels();
        }
    }
}
