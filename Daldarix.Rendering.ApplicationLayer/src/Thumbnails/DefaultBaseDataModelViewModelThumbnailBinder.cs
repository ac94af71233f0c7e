/*
 * Keeps a scene view model's thumbnail in step with the data model behind it and with the data
 * models it depends on. Bind maps the view model's model and each dependency to its document
 * counterpart, subscribes to their property changes, seeds the thumbnail from the asset accessor
 * and may queue a build. Later property changes, tree expansion and child-change flags queue
 * further builds through QueueBuildThumbnail. Builds are queued only when live updates are enabled
 * or the primary model is a background type, and never while the document pauses live updates.
 * Queue events are attached lazily and detached after a result, results are applied on the
 * application dispatcher, and Dispose unhooks the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;

namespace Daldarix.Rendering.ApplicationLayer.Thumbnails
{
    class DefaultBaseDataModelViewModelThumbnailBinder : DispatcherObject, IBaseDataModelViewModelThumbnailBinder, IDisposable
    {
        /// <summary>
        /// Holds the primary document model first, then non-null dependencies without duplicates;
        /// each entry has DependencyNodePropertyChanged subscribed while it is listed.
        /// </summary>
        private readonly List<IBaseDataModel> dataModels = new List<IBaseDataModel>();
        private readonly IUserSettings userSettings;
        private readonly IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue;
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly IAssetAccessor assetAccessor;
        private readonly DocumentViewModel documentViewModel;
        private IBaseDataModelViewModel _baseDataModelViewModel;
        private IBaseDataModel documentPrimaryDataModel;
        /// <summary>
        /// Names of primary model properties that trigger a rebuild; null means every property
        /// does.
        /// </summary>
        private IEnumerable<string> propertyNamesToTriggerThumbnailRebuild;

        /// <summary>
        /// Last thumbnail loaded from the asset accessor, restored by ShowOriginalThumbnail while
        /// nothing is dirty.
        /// </summary>
        private System.Windows.Media.ImageSource originalThumbnail;
        /// <summary>
        /// Guards against subscribing the queue events twice.
        /// </summary>
        private bool thumbnailQueueEventsBound;
        /// <summary>
        /// Set when a watched model changes while live updates are off, so ShowOriginalThumbnail
        /// rebuilds instead of restoring an outdated image.
        /// </summary>
        private bool isDirty;
        /// <summary>
        /// Marks a build started by a property change; when it completes, a part asks its parent to
        /// rebuild too.
        /// </summary>
        private bool propertyChangedThumbnailTriggered;
        private bool bound;

        public DefaultBaseDataModelViewModelThumbnailBinder(IUserSettings userSettings, IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
            IAnimationDataProvider animationDataProvider, IAssetAccessor assetAccessor, DocumentViewModel documentViewModel)
        {
            this.userSettings = userSettings;
            this.nodeThumbnailQueue = nodeThumbnailQueue;
            this.animationDataProvider = animationDataProvider;
            this.assetAccessor = assetAccessor;
            this.documentViewModel = documentViewModel;
        }

        /// <summary>
        /// True only for background and background plate primaries, which get thumbnails even with
        /// live updates off.
        /// </summary>
        private bool IsExcludedDataModel()
        {
            if (documentPrimaryDataModel is BackgroundDataModel || documentPrimaryDataModel is BackgroundPlateDataModel)
            {
                return true;
            }
            return false;
        }

        public void Bind(IBaseDataModelViewModel newBaseDataModelViewModel, IEnumerable<string> newPropertyNamesToTriggerThumbnailRebuild,
            IEnumerable<IBaseDataModel> newDependencyNodes, ModelTreeType defaultThumbnail)
        {
            bound = true;

            // VerifyAccess throws when called from a thread other than the one that owns this
            // object.
            if (Dispatcher != null)
            {
                VerifyAccess();
            }

            // The old list is unsubscribed before it is cleared, so a rebind leaves no handlers on
            // previously bound models.
            foreach (var node in dataModels)
            {
                node.PropertyChanged -= DependencyNodePropertyChanged;
            }

            documentPrimaryDataModel = animationDataProvider.GetMappedDataModelAnimationToDocument(newBaseDataModelViewModel.BaseDataModel);

            dataModels.Clear();
            // The primary model is added without a null check. Dependencies skip null mappings and
            // duplicates, so two dependencies that map to the same model are watched once.
            dataModels.Add(documentPrimaryDataModel);
            if (newDependencyNodes != null)
            {
                foreach (var node in newDependencyNodes)
                {
                    IBaseDataModel dependentNode = animationDataProvider.GetMappedDataModelAnimationToDocument(node);
                    if ((dependentNode != null) && !dataModels.Contains(dependentNode))
                        dataModels.Add(dependentNode);
                }
            }

            foreach (var node in dataModels)
            {
                node.PropertyChanged += DependencyNodePropertyChanged;
            }

            propertyNamesToTriggerThumbnailRebuild = newPropertyNamesToTriggerThumbnailRebuild;

            _baseDataModelViewModel = newBaseDataModelViewModel;

            // The stored asset thumbnail is shown at once and cached as the original.
            _baseDataModelViewModel.Thumbnail = assetAccessor.GetThumbnail(documentPrimaryDataModel);
            originalThumbnail = _baseDataModelViewModel.Thumbnail;

            _baseDataModelViewModel.ModelTreeType = defaultThumbnail;

            var generateThumbnail = false;
            if (userSettings.EnableLiveThumbnailUpdate)
            {
                generateThumbnail = true;
            }
            else
            {
                // Background thumbnails are always generated so they stay visible
                if (IsExcludedDataModel())
                {
                    generateThumbnail = true;
                }
            }

            // A build is queued only when the asset accessor had no thumbnail. Collapsed parts
            // wait until their parent's IsExpanded change sets DoGenerateThumbnail on them.
            if (generateThumbnail)
            {
                // Do not generate thumbnails for part view models whose parent tree is not expanded
                if (_baseDataModelViewModel.Thumbnail == null)
                {
                    _baseDataModelViewModel.Thumbnail = null;
                    if (!(this._baseDataModelViewModel is PartViewModel))
                    {
                       QueueBuildThumbnail();
                    }
                    else
                    {
                        PartViewModel partVm = (this._baseDataModelViewModel as PartViewModel);
                        if (partVm.Parent != null && partVm.Parent.IsExpanded)
                        {
                            QueueBuildThumbnail();
                        }
                    }

                }
            }
            else
            {
                // With live updates off for a non-background model the thumbnail is cleared even
                // if the asset accessor returned one; originalThumbnail keeps it for
                // ShowOriginalThumbnail.
                _baseDataModelViewModel.Thumbnail = null;
            }
            // Only parts and models listen for tree flags, because the handler casts the sender to
            // IPartParentViewModel.
            if ((_baseDataModelViewModel is PartViewModel) || (_baseDataModelViewModel is ModelViewModel))
                _baseDataModelViewModel.PropertyChanged += SceneTreeViewModel_PropertyChanged;
        }

        private void SceneTreeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores events from any view model other than the bound one.
            if (sender != _baseDataModelViewModel)
                return;
            if ((sender is PartViewModel) || (sender is ModelViewModel))
            {
                var vm = sender as IPartParentViewModel;
                if (e.PropertyName == "IsExpanded")
                {
                    if (vm.IsExpanded && _baseDataModelViewModel.Thumbnail == null)
                    {
                        QueueBuildThumbnail();
                    }
                    // Every child that is an IPartParentViewModel gets DoGenerateThumbnail set, on
                    // collapse as well as on expand; a binder bound to that child handles it in
                    // the DoGenerateThumbnail branch below.
                    foreach (var childVm in ((_baseDataModelViewModel as IPartParentViewModel).Children))
                    {
                        // Queue only part view models.
                        if (childVm is IPartParentViewModel)
                            (childVm as IPartParentViewModel).DoGenerateThumbnail = true;
                    }
                }
                else if (e.PropertyName == "DoGenerateThumbnail")
                {
                    // The flag acts as a one-shot request. Resetting it in finally raises another
                    // change with false, which this branch ignores, and the reset also happens
                    // when queueing throws.
                    if (vm.DoGenerateThumbnail)
                    {
                        try
                        {
                            if (_baseDataModelViewModel.Thumbnail == null)
                                QueueBuildThumbnail();
                        }
                        finally
                        {
                            vm.DoGenerateThumbnail = false;
                        }
                    }
                }
                else if (e.PropertyName == "ApplyChildChangesToThumbnail")
                {
                    // A child's finished rebuild sets this flag on its parent. The parent rebuilds
                    // and sets propertyChangedThumbnailTriggered, so if the parent is itself a
                    // part the request climbs one more level when its build completes.
                    if (vm.ApplyChildChangesToThumbnail)
                    {
                        try
                        {
                            QueueBuildThumbnail();
                            propertyChangedThumbnailTriggered = true;
                        }
                        finally
                        {
                            vm.ApplyChildChangesToThumbnail = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unhooks the queue, model and view model handlers; dataModels keeps its entries, but none
        /// of them is subscribed any more.
        /// </summary>
        public void Dispose()
        {
            // Disconnect from queue events

            DetachFromThumbnailQueueEvents();

            // Remove all event bindings

            foreach (var node in dataModels)
            {
                node.PropertyChanged -= DependencyNodePropertyChanged;
            }

            if ((_baseDataModelViewModel is PartViewModel) || (_baseDataModelViewModel is ModelViewModel))
            {
                _baseDataModelViewModel.PropertyChanged -= SceneTreeViewModel_PropertyChanged;
            }

            originalThumbnail = null;
        }

        void QueueBuildThumbnail()
        {
            // There is nothing to update before the first Bind.
            if (_baseDataModelViewModel == null)
                return;

            if (documentViewModel.PauseLiveThumbnailUpdate)
                return;

            if (!userSettings.EnableLiveThumbnailUpdate)
            {
                if (!IsExcludedDataModel())
                    return;
            }

            // Events are attached before queueing, so a build that finishes quickly still reaches
            // the completion handler.
            AttachToThumbnailQueueEvents();

            // Only QueueThumbnail if it is not being queued.
            if(!nodeThumbnailQueue.IsQueued(documentPrimaryDataModel))
                nodeThumbnailQueue.QueueThumbnail(documentPrimaryDataModel);
        }

        void AttachToThumbnailQueueEvents()
        {
            if (thumbnailQueueEventsBound)
                return;

            thumbnailQueueEventsBound = true;

            nodeThumbnailQueue.ThumbnailBuildComplete += NodeThumbnailQueueThumbnailBuildComplete;
            nodeThumbnailQueue.ThumbnailBuildFailed += NodeThumbnailQueueThumbnailBuildFailed;
        }

        void DetachFromThumbnailQueueEvents()
        {
            if (!thumbnailQueueEventsBound)
                return;

            nodeThumbnailQueue.ThumbnailBuildComplete -= NodeThumbnailQueueThumbnailBuildComplete;
            nodeThumbnailQueue.ThumbnailBuildFailed -= NodeThumbnailQueueThumbnailBuildFailed;

            thumbnailQueueEventsBound = false;
        }

        void NodeThumbnailQueueThumbnailBuildComplete(object sender, Daldarix.Common.Base.Events.ItemEventArgs<IBaseDataModel> e)
        {
            // The queue reports builds for every item, so only results for this binder's primary
            // model are handled.
            if (documentPrimaryDataModel == e.Item)
            {
                Log.Debug("Received ThumbnailBuildComplete for Node {0}", documentPrimaryDataModel.Name ?? string.Empty);
                // The view model is updated on the application dispatcher through BeginInvoke, so
                // this handler returns without waiting.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new EventHandler<Daldarix.Common.Base.Events.ItemEventArgs<IBaseDataModel>>(DoThumbnailBuildComplete), sender, e);
            }
        }

        void NodeThumbnailQueueThumbnailBuildFailed(object sender, Daldarix.Common.Base.Events.ItemEventArgs<IBaseDataModel> e)
        {
            // Failures are dispatched unfiltered; DoThumbnailBuildFailed checks the item on the
            // dispatcher thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new EventHandler<Daldarix.Common.Base.Events.ItemEventArgs<IBaseDataModel>>(DoThumbnailBuildFailed), sender, e);
        }

        void DoThumbnailBuildComplete(object sender, Daldarix.Common.Base.Events.ItemEventArgs<IBaseDataModel> e)
        {
            if (Dispatcher != null)
                VerifyAccess();

            // The new thumbnail also replaces the cached original, so ShowOriginalThumbnail later
            // restores this image.
            _baseDataModelViewModel.Thumbnail = originalThumbnail = assetAccessor.GetThumbnail(e.Item);
            if (_baseDataModelViewModel is PartViewModel)
            {
                // Only a build started by a property change notifies the parent. The flag is
                // cleared in finally even if the parent's handler throws.
                if (propertyChangedThumbnailTriggered)
                {
                    try
                    {
                        (_baseDataModelViewModel as PartViewModel).Parent.ApplyChildChangesToThumbnail = true;
                    }
                    finally
                    {
                        propertyChangedThumbnailTriggered = false;
                    }
                }
            }

            // Events are detached after each result; the next QueueBuildThumbnail attaches them
            // again.
            DetachFromThumbnailQueueEvents();
        }

        void DoThumbnailBuildFailed(object sender, Daldarix.Common.Base.Events.ItemEventArgs<IBaseDataModel> e)
        {
            if (Dispatcher != null)
                VerifyAccess();

            if (documentPrimaryDataModel == e.Item)
            {
                _baseDataModelViewModel.Thumbnail = null;

                DetachFromThumbnailQueueEvents();
            }
        }

        void DependencyNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // With live updates off for a non-background primary, changes only mark the binder
            // dirty, and the rebuild waits for ShowOriginalThumbnail.
            if (!userSettings.EnableLiveThumbnailUpdate)
            {
                if (!IsExcludedDataModel())
                {
                    isDirty = true;
                    return;
                }
            }

            if (sender == documentPrimaryDataModel)
            {
                if (propertyNamesToTriggerThumbnailRebuild == null || propertyNamesToTriggerThumbnailRebuild.Contains(e.PropertyName))
                {
                    // For decals the material subscription is adjusted before the build is queued.
                    if (documentPrimaryDataModel is IDecalDataModel)
                    {
                        DoSpecialDecalProcessing();
                    }

                    QueueBuildThumbnail();
                    propertyChangedThumbnailTriggered = true;
                }
            }
            else if (dataModels.Contains(sender as IBaseDataModel))
            {
                QueueBuildThumbnail();
            }
        }

        void DoSpecialDecalProcessing()
        {
            if (documentPrimaryDataModel is IDecalDataModel)
            {
                var decalDataModel = documentPrimaryDataModel as IDecalDataModel;
                // A null material drops the material dependencies; a material not yet listed is
                // added and subscribed once.
                if (decalDataModel.Material == null)
                {
                    RemoveDecalMaterialFromDependentNodes(decalDataModel);
                }
                else
                {
                    // If there's already a material subscribed to, the PropertyChanged event would have 
                    // been ignored.  Because we should prevent the possibility of double-subscribing,
                    // it's possible that this will now be receiving events for subscription on a changed
                    // material.  
                    if (!dataModels.Contains(decalDataModel.Material))
                    {
                        dataModels.Add(decalDataModel.Material);
                        decalDataModel.Material.PropertyChanged += DependencyNodePropertyChanged;
                    }
                }
            }
        }

        void RemoveDecalMaterialFromDependentNodes(IDecalDataModel decalDataModel)
        {
            if (decalDataModel.Material == null)
            {
                // Materials are copied to a separate list first, because removing from dataModels
                // while enumerating it would throw. Every listed material model other than the
                // primary is removed, including any passed to Bind as a dependency.
                var materialNodes = dataModels.Where(x => x != documentPrimaryDataModel && x is IInventoryMaterialDataModel).ToList();
                foreach (var materialNode in materialNodes)
                {
                    materialNode.PropertyChanged -= DependencyNodePropertyChanged;
                    dataModels.Remove(materialNode);
                }
            }
        }

        public void ShowOriginalThumbnail()
        {
            // Restores the cache only when nothing changed while live updates were off and a
            // cached image exists; otherwise non-part thumbnails are rebuilt.
            if (!isDirty && originalThumbnail != null)
            {
                _baseDataModelViewModel.Thumbnail = originalThumbnail;
            }
            else
            {
                // Set thumbnail here only if part hierarchy exixts
                // This is because, thumbnail willbe displayed even when part hierarchy may not exists
                if (!(this._baseDataModelViewModel is PartViewModel))
                {
                    QueueBuildThumbnail();
                    // isDirty is cleared even when one of QueueBuildThumbnail's guards skipped the
                    // build; for parts the flag stays set.
                    isDirty = false;
                }
            }
        }

        public void ShowDefaultThumbnail()
        {
            // Background thumbnails are left in place so they stay visible.
            if (!IsExcludedDataModel())
            {
                _baseDataModelViewModel.Thumbnail = null;
            }
        }

        public void RebuildThumbnail()
        {
            // The thumbnail stays null if QueueBuildThumbnail's guards skip the build.
            _baseDataModelViewModel.Thumbnail = null;
            QueueBuildThumbnail();
        }

        public IEnumerable<IBaseDataModel> GetAllDependencies()
        {
            // Builds a new list of the watched models without the primary, so callers cannot
            // change dataModels through the result.
            var depedendencies = new List<IBaseDataModel>();
            foreach (var node in dataModels)
            {
                if (node == documentPrimaryDataModel)
                    continue;
                depedendencies.Add(node);
            }
            return depedendencies;
        }
    }
}
