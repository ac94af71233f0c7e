/*
 * View model for a baked animation, whose start and end times come from a baked-animation data
 * model passed in through SetBakedAnimation. Until that call succeeds, the data model field is
 * null, so AnimationDataModel is null too. SetBakedAnimation stores the model, hands it to the
 * base keyframes, decides from the baked samples whether the ribbon can be toggled, announces the
 * changed properties and subscribes to the model's PropertyChanged, which DataModelPropertyChanged
 * maps onto this view model's own property names. The data provider is used only to walk the
 * project tree.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System.ComponentModel;
using System.Linq;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class BakedAnimationViewModel : ATimeFrameAnimationViewModel
    {
        private readonly IAnimationDataProvider dataProvider;
        private IBakedAnimationDataModel bakedAnimationDataModel;
        private bool bakedAnimationDataContainsLocationData;

        public BakedAnimationViewModel(
            IDocumentBaseContext documentContext,
            IUiChanger uiChanger,
            IFrameQueueing frameQueueing,
            IAnimationDataProvider dataProvider,
            IAnimationTimelineViewModel timelineViewModel)
            : base(documentContext, uiChanger, frameQueueing, timelineViewModel)
        {
            this.dataProvider = dataProvider;
        }

        private bool _disposedValue;

        protected override void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // Only unsubscribes when a model was attached; without a successful
                // SetBakedAnimation there is no handler to remove.
                if (disposing && BakedAnimationDataModel != null)
                {
                    BakedAnimationDataModel.PropertyChanged -= DataModelPropertyChanged;
                }
                _disposedValue = true;
            }

            base.Dispose(disposing);
        }


        /// <summary>
        /// Baked animations never use quaternion rotation; assignments are ignored.
        /// </summary>
        public override bool EnableQuaternionRotation { get => false; set { } }

        public override bool AllowRibbonToggle => bakedAnimationDataContainsLocationData;

        public override IAnimationDataModel AnimationDataModel => bakedAnimationDataModel;

        /// <summary>
        /// Walks the whole project tree on every read and returns the first animatable that lists
        /// this animation, or null when none does.
        /// </summary>
        public override IAnimatableDataModel AnimatableDataModel =>
            dataProvider.Project.Traverse().OfType<IAnimatableDataModel>()
            .FirstOrDefault(x => x.Animations.Contains(bakedAnimationDataModel));

        public IBakedAnimationDataModel BakedAnimationDataModel => bakedAnimationDataModel;

        private void DataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Names not listed here are ignored; Active maps to IsVisible and RibbonEnabled to
            // ShowRibbonInViewport.
            if (e.PropertyName == nameof(bakedAnimationDataModel.Name))
            {
                RaisePropertyChanged(nameof(Name));
            }
            else if (e.PropertyName == nameof(bakedAnimationDataModel.Active))
            {
                RaisePropertyChanged(nameof(IsVisible));
            }
            else if (e.PropertyName == nameof(bakedAnimationDataModel.RibbonEnabled))
            {
                RaisePropertyChanged(nameof(ShowRibbonInViewport));
            }
            else if (e.PropertyName.Equals(nameof(bakedAnimationDataModel.ElementColor)))
            {
                RaisePropertyChanged(nameof(ElementColor));
            }
        }

        public void SetBakedAnimation(IBakedAnimationDataModel newAnimationDataModel, IBakedAnimationData bakedAnimationData)
        {
            // Any other implementation of the interface leaves the view model unchanged.
            if (!(newAnimationDataModel is BakedAnimationDataModel newBakedAnimationDataModel))
            {
                return;
            }

            bakedAnimationDataModel = newBakedAnimationDataModel;
            DataModel = bakedAnimationDataModel;

            // Reset first so null data or zero samples give false; otherwise only the first
            // sample's channel ids are checked for a Position prefix.
            bakedAnimationDataContainsLocationData = false;
            if (bakedAnimationData != null && bakedAnimationData.SampleCount > 0)
            {
                var firstSample = bakedAnimationData.GetSampleByIndex(0);
                bakedAnimationDataContainsLocationData = firstSample.GetChannelIds().Any(channelId => channelId.StartsWith("Position"));
            }
            RaisePropertyChanged(nameof(AnimationDataModel));
            RaisePropertyChanged(nameof(AnimationType));
            RaisePropertyChanged(nameof(AllowRibbonToggle));
            RaisePropertyChanged(nameof(PathStart));
            RaisePropertyChanged(nameof(PathDuration));

            BakedAnimationDataModel.PropertyChanged += DataModelPropertyChanged;
        }
    }
}
