/*
 * Keeps the IsAnimated flag in step with whether the current data model has animations and whether
 * the product allows animation. The DataModel setter moves the PropertyChanged and
 * Animations.CollectionChanged handlers from the old model to the new one, then recomputes the
 * flag. A later change to the collection, or a replacement of the Animations collection, triggers
 * the same recomputation. Calls made off the dispatcher thread are queued onto it, so the flag may
 * update a little after the event that caused it.
 */
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Threading;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Project;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Image;
using ExtensionMethods = Daldarix.Common.DataModel.DataModels.ExtensionMethods;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    [Obfuscation(Exclude = true)]
    public abstract class AnimatableViewModel<T> : PositionableViewModel<T>
        where T : class, IAnimatableDataModel, IPositionableDataModel
    {
        /// <summary>
        /// Holds the last result of DetermineIsAnimated; it stays false until a model with
        /// animations is assigned.
        /// </summary>
        private bool isAnimated = false;

        protected AnimatableViewModel(IUiChanger changer, IProjectPackageDataStoreProvider projectDataStoreProvider,
            ICurrentViewportContextProvider currentViewportContextProvider,
            IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue, IUserSettings userSettings,
            IUiPositionChanger positionChanger,
            IAnimationAssetAccessor animationAssetAccessor, IDeveloperSettings developerSettings,
            FollowableViewModelProvider followableViewModelProvider,
            IComposerProductSettings productSettings) :
            base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings,
                positionChanger, animationAssetAccessor, developerSettings, followableViewModelProvider, productSettings)
        {
        }

        public override T DataModel
        {
            set
            {
                // Unhook the outgoing model first, so a model that has been replaced can no longer
                // trigger recomputation here.
                if (DataModel != null)
                {
                    DataModel.PropertyChanged -= HandleDataModelPropertyChanged;

                    if (DataModel.Animations != null)
                    {
                        DataModel.Animations.CollectionChanged -= HandleDataModelAnimationsCollectionChanged;
                    }
                }

                base.DataModel = value;

                if (DataModel != null)
                {
                    DataModel.PropertyChanged += HandleDataModelPropertyChanged;

                    if (DataModel.Animations != null)
                    {
                        DataModel.Animations.CollectionChanged += HandleDataModelAnimationsCollectionChanged;
                    }
                }

                // Runs even when value is null, so clearing the model resets IsAnimated to false.
                DetermineIsAnimated();
            }
        }

        public override bool IsAnimated
        {
            get => isAnimated;
            set
            {
                // Notification is raised only when the value actually flips, so recomputing to the
                // same result stays silent.
                if (this.isAnimated == value)
                {
                    return;
                }

                this.isAnimated = value;

                RaiseThisPropertyChanged();
            }
        }

        private void HandleDataModelAnimationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DetermineIsAnimated();
        }

        private void HandleDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only when the Animations collection is replaced: it hooks the new collection
            // so later adds and removes are seen, then recomputes.
            if (e.PropertyName == nameof(IAnimatableDataModel.Animations) && DataModel != null && DataModel.Animations != null)
            {
                DataModel.Animations.CollectionChanged += HandleDataModelAnimationsCollectionChanged;
                DetermineIsAnimated();
            }
        }

        private void DetermineIsAnimated()
        {
            // Off the UI thread, the call re-queues itself asynchronously and returns, so the
            // property is only ever written on the dispatcher thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new VoidDelegate(DetermineIsAnimated));

                return;
            }

            if (this.Dispatcher != null)
            {
                this.VerifyAccess();
            }

            // All four conditions must hold. Only the first element is checked, so a collection
            // whose first entry is null counts as not animated. Example: one animation but
            // SupportsAnimation false gives false.
            IsAnimated = DataModel != null && DataModel.Animations != null && DataModel.Animations.FirstOrDefault() != null && composerProductSettings.FeatureSettings.SupportsAnimation;
        }
    }
}
