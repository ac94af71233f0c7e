/*
 * Exposes a rotation animation data model to the timeline through the ATimeFrameAnimationViewModel
 * base and relays some of the model's property changes as this view model's own notifications.
 * Assigning RotationAnimationDataModel sets the base DataModel and subscribes to the model, and
 * Dispose removes that subscription. The animated owner is not stored; it is found by searching
 * the project each time it is read.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class RotationAnimationViewModel : ATimeFrameAnimationViewModel
    {
        /// <summary>
        /// Guards Dispose so the unsubscribe runs at most once.
        /// </summary>
        private bool _disposedValue;
        private readonly IAnimationDataProvider dataProvider;
        private IRotationAnimationDataModel rotationAnimationDataModel;

        public RotationAnimationViewModel(IDocumentBaseContext documentContext,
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
                    RotationAnimationDataModel.PropertyChanged -= DataModelPropertyChanged;
                }

                _disposedValue = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Always true; assignments are ignored.
        /// </summary>
        public override bool EnableQuaternionRotation
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// The ribbon toggle is never offered for this animation kind.
        /// </summary>
        public override bool AllowRibbonToggle
        {
            get { return false; }
        }

        public override IAnimationDataModel AnimationDataModel
        {
            get { return rotationAnimationDataModel; }
        }

        /// <summary>
        /// Walks the whole project on every read and returns the first animatable model whose
        /// Animations holds this animation, or null when none does.
        /// </summary>
        public override IAnimatableDataModel AnimatableDataModel
        {
            get
            {
                return this.dataProvider.Project.Traverse().OfType<IAnimatableDataModel>()
                                                           .FirstOrDefault(x => x.Animations.Contains(this.rotationAnimationDataModel));
            }
        }

        public IRotationAnimationDataModel RotationAnimationDataModel
        {
            get { return this.rotationAnimationDataModel; }
            set
            {
                // Reassigning the same instance returns before any notification or a second
                // subscription.
                if (ReferenceEquals(this.rotationAnimationDataModel, value))
                    return;

                this.rotationAnimationDataModel = value;
                this.DataModel = this.rotationAnimationDataModel;
                // Raised after the base DataModel changes, so bound views re-read the values
                // derived from the new model.
                this.RaisePropertyChanged("AnimationDataModel");
                this.RaisePropertyChanged("AnimationType");
                this.RaisePropertyChanged("AllowRibbonToggle");
                this.RaisePropertyChanged("PathStart");
                this.RaisePropertyChanged("PathDuration");
                this.RotationAnimationDataModel.PropertyChanged += DataModelPropertyChanged;
            }
        }

        /// <summary>
        /// Maps model changes to view model names: Name to Name, Active to IsVisible, and
        /// ElementColor to ElementColor. Other names are ignored.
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
