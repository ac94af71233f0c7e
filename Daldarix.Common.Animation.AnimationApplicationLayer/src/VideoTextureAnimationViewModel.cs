/*
 * Exposes a video texture animation data model to the timeline through
 * ATimeFrameAnimationViewModel and relays name, active state and colour changes from the model as
 * its own notifications. Assigning VideoAnimationDataModel also sets the base DataModel and
 * subscribes to the model, and Dispose unsubscribes. The animatable model that owns the animation
 * is looked up in the project on each read.
 */
using System.ComponentModel;
using System.Linq;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels
{
    public class VideoTextureAnimationViewModel : ATimeFrameAnimationViewModel
    {
        /// <summary>
        /// Ensures the unsubscribe in Dispose runs only once, even if Dispose is called again.
        /// </summary>
        private bool _disposedValue;
        private readonly IAnimationDataProvider dataProvider;
        private IVideoTextureAnimationDataModel videoAnimationDataModel;

        public VideoTextureAnimationViewModel(IDocumentBaseContext documentContext,
                                              IUiChanger uiChanger,
                                              IFrameQueueing frameQueueing,
                                              IAnimationDataProvider dataProvider,
                                              IAnimationTimelineViewModel timelineViewModel)
            : base(documentContext, uiChanger, frameQueueing, timelineViewModel)
        {
            this.dataProvider = dataProvider;
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // The data model may never have been assigned before dispose.
                    if (VideoAnimationDataModel != null)
                        VideoAnimationDataModel.PropertyChanged -= DataModelPropertyChanged;
                }

                _disposedValue = true;
            }

            base.Dispose(disposing);
        }

        public IVideoTextureAnimationDataModel VideoAnimationDataModel
        {
            get { return this.videoAnimationDataModel; }
            set
            {
                // The same instance is ignored, so its handler is not attached twice.
                if (ReferenceEquals(this.videoAnimationDataModel, value))
                    return;

                this.videoAnimationDataModel = value;
                this.DataModel = this.videoAnimationDataModel;
                // These notifications follow the base DataModel assignment, so bindings read the
                // new model.
                this.RaisePropertyChanged("AnimationDataModel");
                this.RaisePropertyChanged("AnimationType");
                this.RaisePropertyChanged("AllowRibbonToggle");
                this.RaisePropertyChanged("PathStart");
                this.RaisePropertyChanged("PathDuration");
                this.VideoAnimationDataModel.PropertyChanged += DataModelPropertyChanged;
            }
        }

        /// <summary>
        /// Fixed at true; the setter discards values.
        /// </summary>
        public override bool EnableQuaternionRotation
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// The ribbon toggle is never allowed here.
        /// </summary>
        public override bool AllowRibbonToggle
        {
            get { return false; }
        }

        public override IAnimationDataModel AnimationDataModel
        {
            get { return videoAnimationDataModel; }
        }

        /// <summary>
        /// Searches the entire project on each read and yields null if no animatable model lists
        /// this animation.
        /// </summary>
        public override IAnimatableDataModel AnimatableDataModel
        {
            get 
            {
                return this.dataProvider.Project.Traverse().OfType<IAnimatableDataModel>().FirstOrDefault(x => x.Animations.Contains(this.videoAnimationDataModel));
            }
        }

        /// <summary>
        /// Name becomes Name, Active becomes IsVisible, and ElementColor stays ElementColor. Other
        /// property names raise nothing.
        /// </summary>
        private void DataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                RaisePropertyChanged("Name");
                return;
            }

            if (e.PropertyName == "Active")
            {
                RaisePropertyChanged("IsVisible");
                return;
            }

            if (e.PropertyName.Equals("ElementColor"))
            {
                RaisePropertyChanged("ElementColor");
            }
        }
    }
}
