/*
 * Drives one end of a time frame, either its start or its end as chosen at construction, as a
 * timeline keyframe. Dragging it while IsCurrent rewrites the model's StartTime and Duration
 * through the UI changer. Moving an end keyframe that is not current shifts the whole frame. Each
 * move first raises TimeChanging, and any change on the model is mirrored back into FrameTime.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class TimeFrameKeyframeViewModel : AKeyframeViewModel
    {
        private readonly bool isStartFrame;
        private readonly IUiChanger uiChanger;
        private bool _disposedValue;
        /// <summary>
        /// Identity of this keyframe view model, created new per instance and separate from the
        /// model's Guid.
        /// </summary>
        private readonly Guid guid = Guid.NewGuid();
        private ITimeFrameDataModel dataModel;

        public TimeFrameKeyframeViewModel(IUiChanger uiChanger, bool isStartFrame)
        {
            this.uiChanger = uiChanger;
            this.isStartFrame = isStartFrame;
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    this.dataModel.PropertyChanged -= AnimationDataModelPropertyChanged;
                }

                _disposedValue = true;
            }

            base.Dispose(disposing);
        }

        public override Guid Guid
        {
            get { return this.guid; }
        }

        public override Guid AnimationGuid
        {
            get { return this.dataModel == null ? Guid.Empty : this.dataModel.Guid; }
        }

        public ITimeFrameDataModel DataModel
        {
            get { return this.dataModel; }
            set
            {
                if (this.dataModel != null)
                {
                    this.dataModel.PropertyChanged -= AnimationDataModelPropertyChanged;
                }

                this.dataModel = value;
                this.dataModel.PropertyChanged += AnimationDataModelPropertyChanged;
                // A start keyframe sits at StartTime and an end keyframe at StartTime plus
                // Duration, so start 2 and duration 3 give 5.
                this.FrameTime = this.isStartFrame ? dataModel.StartTime : dataModel.StartTime + dataModel.Duration;
                this.RaiseThisPropertyChanged("DataModel");
                this.RaisePropertyChanged("AnimationGuid");
            }
        }

        public event EventHandler<ValueChangingEventArgs<double>> TimeChanging;

        protected override void OnFrameTimeChanged(double t)
        {
            if (this.dataModel == null)
                return;

            if (this.isStartFrame && IsCurrent)
            {
                TimeChanging?.Invoke(this, new ValueChangingEventArgs<double>("FrameTime", this.dataModel.StartTime, (float)t));
                // The end time is read before StartTime changes. With start 2 and duration 3,
                // moving to 4 gives duration 1, while moving to 6 gives start 6 and duration 0
                // rather than a negative duration.
                var endTime = this.dataModel.StartTime + this.dataModel.Duration;
                this.uiChanger.ChangeProperty(this.dataModel, "StartTime", (float)t);
                if (t >= endTime)
                {
                    this.uiChanger.ChangeProperty(this.dataModel, "Duration", 0.0f);
                }
                else
                {
                    this.uiChanger.ChangeProperty(this.dataModel, "Duration", endTime - (float)t);
                }
                return;
            }

            // For the current end keyframe, the event's last value is the new duration, not the
            // new time.
            if (IsCurrent)
            {
                // Dragging the end before the start moves the start there with zero duration.
                // Otherwise only Duration changes, so start 2 and t of 7 give 5.
                if (t < this.dataModel.StartTime)
                {
                    TimeChanging?.Invoke(this, new ValueChangingEventArgs<double>("FrameTime", this.dataModel.StartTime + dataModel.Duration, 0.0));
                    this.uiChanger.ChangeProperty(this.dataModel, "StartTime", (float)t);
                    this.uiChanger.ChangeProperty(this.dataModel, "Duration", 0.0f);
                }
                else
                {
                    TimeChanging?.Invoke(this, new ValueChangingEventArgs<double>("FrameTime", this.dataModel.StartTime + dataModel.Duration, (float)t - this.dataModel.StartTime));
                    this.uiChanger.ChangeProperty(this.dataModel, "Duration", (float)t - this.dataModel.StartTime);
                }
            }
            else
            {
                // When not current, a start keyframe only raises the event. An end keyframe moved
                // to 8 with duration 3 shifts StartTime to 5 and keeps the length.
                if (this.isStartFrame)
                {
                    TimeChanging?.Invoke(this, new ValueChangingEventArgs<double>("FrameTime", this.dataModel.StartTime, (float)t));
                }
                else
                {
                    TimeChanging?.Invoke(this, new ValueChangingEventArgs<double>("FrameTime", this.dataModel.StartTime + dataModel.Duration, (float)t));
                    if (this.dataModel.StartTime != (float)t - dataModel.Duration)
                    {
                        this.uiChanger.ChangeProperty(this.dataModel, "StartTime", (float)t - this.dataModel.Duration);
                    }
                }
            }
        }

        /// <summary>
        /// Any model property change recomputes FrameTime using the same start or end rule as the
        /// DataModel setter.
        /// </summary>
        private void AnimationDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.dataModel == null)
                return;

            FrameTime = isStartFrame ? dataModel.StartTime : dataModel.StartTime + dataModel.Duration;
        }
    }
}
