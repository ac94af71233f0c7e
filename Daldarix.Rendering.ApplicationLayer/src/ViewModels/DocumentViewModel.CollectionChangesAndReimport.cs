/*
 * Keeps the models tree of the current model set in sync with the document's collections of
 * models, cut planes and patterns. It records hidden nodes in a capped "recently hidden" list, and
 * it watches imported source files so they can be reimported when they change.
 * SetCurrentModelsTreeViewModelItems builds the tree's ObservableCollection, and the
 * collection-changed handlers later cast Items back to that type and edit it, so it must run
 * first. GetReloadableData builds the list of importable files used both to fill the FileWatcher
 * and to reload. WatchSourceFiles and the prompt methods connect that list to the user's yes/no
 * answer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Project;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.LongJobs;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.Common.Base;
using Daldarix.Exchange;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Newtonsoft.Json.Linq;
using Daldarix.Cloud.Common.Models;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public partial class DocumentViewModel : BaseViewModel
    {
        /// <summary>
        /// Rebuilds the tree items from scratch. The result holds view models from allModels, then
        /// cutPlanes, then _allPatterns, keeping only those whose data model Guid belongs to the
        /// current model set. Nothing happens while no model set is current.
        /// </summary>
        private void SetCurrentModelsTreeViewModelItems()
        {
            if (currentModelSet == null) return;

            var currentDataModels = currentModelSet.DataModel.Models
                .Concat<IBaseDataModel>(currentModelSet.DataModel.CutPlanes)
                .Concat(currentModelSet.DataModel.Patterns);
            // currentGuids is a deferred query, so each Contains call below walks the current
            // set's models, cut planes and patterns again.
            var currentGuids = currentDataModels.Select(model => model.Guid);

            var models = allModels
                .Where(x => currentGuids.Contains(x.BaseDataModel.Guid))
                .Concat<IBaseDataModelViewModel>(cutPlanes
                    .Where(x => currentGuids.Contains(x.BaseDataModel.Guid)))
                .Concat(_allPatterns.Where(pattern => currentGuids.Contains(pattern.DataModel.Guid)));

            // The handlers below cast Items back to ObservableCollection and edit it in place, so
            // they rely on this assignment having run.
            ModelsTreeViewModel.Items = new ObservableCollection<IBaseDataModelViewModel>(models);
        }

        private void HandleCutPlanesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            HandleModelsOrCutPlanesCollectionChanged(e);
        }

        private void HandleAllModelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            HandleModelsOrCutPlanesCollectionChanged(e);
        }

        private void PatternsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every added pattern is subscribed for property changes, but it is only shown in the
            // tree when the current model set's Patterns contains its data model.
            var models = (ObservableCollection<IBaseDataModelViewModel>)ModelsTreeViewModel.Items;
            if (e.NewItems != null)
            {
                foreach (var pattern in e.NewItems.OfType<PatternVm>())
                {
                    pattern.DataModel.PropertyChanged += PatternDataModelPropertyChanged;
                    if (CurrentModelSetDataModel.Patterns.Contains(pattern.DataModel))
                    {
                        models.Add(pattern);
                    }
                }
            }

            if (e.OldItems != null)
            {
                // Removed patterns are unsubscribed and are taken out of the tree only if it holds
                // them, so removing a pattern that was never shown is harmless.
                foreach (var pattern in e.OldItems.OfType<PatternVm>())
                {
                    pattern.DataModel.PropertyChanged -= PatternDataModelPropertyChanged;
                    if (models.Contains(pattern))
                    {
                        models.Remove(pattern);
                    }
                }
            }

            // The event is forwarded to AllPatternsCollectionChanged subscribers after the tree is
            // updated.
            RaiseAllPatternsCollectionChanged(e);
        }

        /// <summary>
        /// Shared by the model and cut plane collections. Add, Remove and Reset are applied to the
        /// tree; any other action changes nothing in the tree, although the event is still
        /// forwarded and the watcher is still rebuilt.
        /// </summary>
        private void HandleModelsOrCutPlanesCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var currentDataModels = currentModelSet.DataModel.Models.Concat<IBaseDataModel>(currentModelSet.DataModel.CutPlanes);
            var currentGuids = currentDataModels.Select(model => model.Guid);

            var models =
                (ObservableCollection<IBaseDataModelViewModel>)ModelsTreeViewModel.Items;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Added items outside the current model set are neither shown nor subscribed.
                    // For example, adding a model that belongs to another model set leaves the
                    // tree unchanged.
                    var addedModels = e.NewItems.OfType<IBaseDataModelViewModel>().Where(baseDataModelViewModel =>
                        currentGuids.Contains(baseDataModelViewModel.BaseDataModel.Guid));

                    foreach (var model in addedModels)
                    {
                        models.Add(model);
                        model.BaseDataModel.PropertyChanged += Model_PropertyChanged;
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // The tree's Guids are copied into a list before the loop, so the filter below
                    // doesn't read the collection while the loop removes from it.
                    var modelTreeViewGuids =
                        models.Select(baseDataModelViewModel => baseDataModelViewModel.BaseDataModel.Guid).ToList();
                    var removedModels = e.OldItems.OfType<IBaseDataModelViewModel>().Where(baseDataModelViewModel =>
                        modelTreeViewGuids.Contains(baseDataModelViewModel.BaseDataModel.Guid));

                    foreach (var model in removedModels)
                    {
                        models.Remove(model);
                        model.BaseDataModel.PropertyChanged -= Model_PropertyChanged;
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // On Reset every tree item is unsubscribed before the tree is cleared,
                    // including patterns shown in it.
                    foreach (var model in models)
                    {
                        model.BaseDataModel.PropertyChanged -= Model_PropertyChanged;
                    }
                    models.Clear();
                    break;
            }

            RaiseAllModelsCollectionChanged(e);

            // The setter returns early when the value doesn't change, so turning watching off and
            // on again disposes the watcher and builds a new one from the current models' files.
            // Nothing happens when watching was off.
            if (WatchSourceFiles)
            {
                WatchSourceFiles = false;
                WatchSourceFiles = true;
            }
        }

        /// <summary>
        /// Clears _canAddtoRecentlyHidden, so the handlers below ignore further hide notifications
        /// until that flag is set true again. It does this even when nothing is selected.
        /// </summary>
        private void AddtoRecentHiddenNodeCollection()
        {
            _canAddtoRecentlyHidden = false;
            // Keeps at most 25 entries. With 25 stored, the oldest at index 0 is dropped before
            // the new entry is added, so the count stays at 25. The oldest is dropped even when no
            // entry is added afterwards.
            if ((RecentlNodeChangesCollection.Count) == 25)
            {
                RecentlNodeChangesCollection.RemoveAt(0);
            }
            if (SelectedItems.Count > 0)
            {
                // One entry records all currently selected items that are IPartParentViewModel,
                // under NodeStatus.Invisible.
                RecentlNodeChangesCollection.Add(new KeyValuePair<NodeStatus, List<IPartParentViewModel>>(NodeStatus.Invisible, SelectedItems.OfType<IPartParentViewModel>().ToList()));
            }
        }

        /// <summary>
        /// Reacts to property changes on model instance data models, keyed by property name.
        /// Senders of any other type are ignored.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var modelInstanceDataModel = sender as IModelInstanceDataModel;
            if (modelInstanceDataModel == null) return;

            if (e.PropertyName == "Active")
            {
                // Only a change to inactive is recorded, and only while the recently-hidden flag
                // allows it.
                if (!modelInstanceDataModel.Active && _canAddtoRecentlyHidden)
                {
                    AddtoRecentHiddenNodeCollection();
                }
            }
            else if (e.PropertyName == "ImportFilePath")
            {
                if (WatchSourceFiles)
                {
                    WatchSourceFiles = false;
                    WatchSourceFiles = true;
                }

                // The question is asked only for models that have import settings and only once
                // the document is loaded.
                if (modelInstanceDataModel.ImportSettings == null || IsLoaded == false) return;

                var notifications = context.GetService<INotifications>();
                var message = ApplicationLayerResource.DVM_Do_you_also_want_to_Message;
                if (notifications.Show(message, NotificationButtons.YesNo,
                                       NotificationTypes.AssetQuestion) == NotificationResult.Yes)
                {
                    // ReimportSpecificModel reimports the currently selected models, not the
                    // sender itself.
                    ReimportSpecificModel();
                }
            }
            else if (e.PropertyName == "AutomaticallyReimportFile")
            {
                // When no watcher exists, only this model's files are watched, and a watcher is
                // created if needed. Otherwise the whole watcher is rebuilt so the watch list
                // reflects the new setting.
                if (!WatchSourceFiles)
                {
                    StartWatchingReImportableModel(modelInstanceDataModel);
                }
                else
                {
                    WatchSourceFiles = false;
                    WatchSourceFiles = true;
                }
            }
            else if (e.PropertyName == "ResetImportSettings")
            {
                // Whether or not import settings remain, an existing watcher is rebuilt. Only when
                // settings exist and nothing is being watched does watching start for this model
                // alone.
                if (modelInstanceDataModel.ImportSettings == null)
                {
                    if (WatchSourceFiles)
                    {
                        WatchSourceFiles = false;
                        WatchSourceFiles = true;
                    }
                }
                else
                {
                    if (WatchSourceFiles)
                    {
                        WatchSourceFiles = false;
                        WatchSourceFiles = true;
                    }
                    else
                    {
                        StartWatchingReImportableModel(modelInstanceDataModel);
                    }
                }
            }
        }

        private void PatternDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A direct cast, so a sender that is not an IPatternInstanceDm throws
            // InvalidCastException.
            var patternInstanceDataModel = (IPatternInstanceDm)sender;
            if ((e.PropertyName == "Active") && !patternInstanceDataModel.Active)
            {
                if (_canAddtoRecentlyHidden)
                    AddtoRecentHiddenNodeCollection();
            }
        }

        private void PartDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var partInstanceDataModel = sender as IPartInstanceDataModel;
            if (partInstanceDataModel == null) return;

            // Parts are tracked through their Visible property rather than Active, and only a
            // change to invisible is recorded.
            if (e.PropertyName == "Visible")
            {
                if (!partInstanceDataModel.Visible && _canAddtoRecentlyHidden)
                {
                    AddtoRecentHiddenNodeCollection();
                }
            }
        }

        private void HandleCamerasCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaiseCamerasCollectionChanged(e);
        }

        private void HandleLightsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Lights go through the shared environment, background-plate and light handler before
            // their own event is raised.
            HandleEnvironmentsBackgroundPlatesLightsCollectionChanged(sender, e);
            RaiseLightsCollectionChanged(e);
        }

        private void RaiseAllModelsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            AllModelsCollectionChanged?.Invoke(this, e);
        }

        private void RaiseAllPatternsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            AllPatternsCollectionChanged?.Invoke(this, e);
        }

        private void RaiseCamerasCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CamerasCollectionChanged?.Invoke(this, e);
        }

        private void RaiseLightsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            LightsCollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Each assembly sub-file that exists on disk is added as a separate importable file, with
        /// the same mapped model and the model sets of the project's first world. Sub-files that
        /// are missing are skipped.
        /// </summary>
        private void AddAssembySubFilesToFileWatcher(IModelInstanceDataModel modelInstanceDataModel,
                                                     ReloadableData result)
        {
            if (modelInstanceDataModel.ImportSettings.AssemblySubFiles.Any())
            {
                foreach (var assemblySubFile in modelInstanceDataModel.ImportSettings.AssemblySubFiles)
                {
                    if (File.Exists(assemblySubFile))
                    {
                        result.ImportFiles.Add(new ImportableFile()
                        {
                            Filename = assemblySubFile,
                            Model = animationDataProvider.GetMappedDataModelAnimationToDocument(modelInstanceDataModel),
                            ModelSetsList = modelInstanceDataModel.DataProvider.Project.Worlds.FirstOrDefault().ModelSets.ToList()
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Builds the list of files to reload. Models without import settings or with an empty
        /// ImportFilePath are skipped. With onlyTheseFiles null, the list holds every existing
        /// original file of models set to reimport automatically, plus their sub-files. Otherwise
        /// only matching files are taken: by file name when platformData is true, or by full path
        /// when it is false.
        /// </summary>
        public ReloadableData GetReloadableData(List<string> onlyTheseFiles = null, bool platformData = false)
        {
            var result = new ReloadableData();

            // Only a model whose Guid equals the one processed just before is skipped. Duplicates
            // that are not next to each other are processed again.
            var lastGuid = Guid.Empty;
            foreach (var modelViewModel in this.AllModels)
            {
                var model = modelViewModel.DataModel;
                if (model.ImportSettings != null && !String.IsNullOrEmpty(model.ImportFilePath))
                {
                    var currentGuid = model.Guid;
                    if (lastGuid == currentGuid) continue;
                    lastGuid = currentGuid;

                    var filename = Path.GetFullPath(model.ImportSettings.OriginalFilePath);
                    // With no world, an empty model set list is used instead.
                    var modelSetsList = model.DataProvider.Project.Worlds.FirstOrDefault()?.ModelSets.ToList() ??
                                        new List<IModelSetDataModel>();

                    if (onlyTheseFiles == null)
                    {
                        if (File.Exists(filename) && model.ImportSettings.AutomaticallyReimportFile)
                        {
                            result.ImportFiles.Add(new ImportableFile()
                            {
                                Filename = filename,
                                Model = animationDataProvider.GetMappedDataModelAnimationToDocument(model),
                                ModelSetsList = modelSetsList
                            });
                            AddAssembySubFilesToFileWatcher(model, result);
                        }
                    }
                    else
                    {
                        var modelName = Path.GetFileName(filename);
                        var importableFile = new ImportableFile
                        {
                            Model = animationDataProvider.GetMappedDataModelAnimationToDocument(model),
                            ModelSetsList = modelSetsList
                        };
                        // Matching ignores case and the folder. For example, an original path
                        // ending in Part.stp matches a supplied file D:\x\part.STP, and that
                        // supplied path becomes the Filename. IgnoreFileCheckAndSubAssemblies is
                        // then set, and sub-files are not added here.
                        if (platformData)
                        {
                            var newFile = onlyTheseFiles.FirstOrDefault(file =>
                                Path.GetFileName(file).ToLower().Equals(modelName.ToLower()));
                            if (newFile != null && File.Exists(newFile))
                            {
                                importableFile.Filename = newFile;
                                importableFile.IgnoreFileCheckAndSubAssemblies = true;
                                result.ImportFiles.Add(importableFile);
                            }
                        }
                        else
                        {
                            // List.Contains compares full paths exactly and with case. Each
                            // sub-file is also matched on its own, so a changed sub-file is
                            // reloaded even when its main file is unchanged.
                            if (File.Exists(filename) && onlyTheseFiles.Contains(filename))
                            {
                                importableFile.Filename = filename;
                                result.ImportFiles.Add(importableFile);
                            }
                            foreach (var assemblySubFile in model.ImportSettings.AssemblySubFiles)
                            {
                                if (File.Exists(assemblySubFile) && onlyTheseFiles.Contains(assemblySubFile))
                                {
                                    result.ImportFiles.Add(new ImportableFile()
                                    {
                                        Filename = assemblySubFile,
                                        Model = animationDataProvider.GetMappedDataModelAnimationToDocument(model),
                                        ModelSetsList = modelSetsList
                                    });
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Handles files queued by PromptForReimport while a long job was running. The queue is
        /// cleared before the user answers, so declining does not keep the files for later.
        /// </summary>
        private void ReloadQueuedFiles()
        {
            if (_changedFilesQueue.Count == 0) return;

            var notifications = context.GetService<INotifications>();
            var reloadables = GetReloadableData(_changedFilesQueue);
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(ApplicationLayerResource.DVM_The_following_original_source_data_Message);
            foreach (var importableFile in reloadables.ImportFiles)
            {
                sb.AppendLine(String.Format("\t- {0}", Path.GetFileName(importableFile.Filename)));
            }
            _changedFilesQueue.Clear();
            sb.AppendLine(ApplicationLayerResource.DVM_Do_you_want_to_reimport_Message);

            var result = notifications.Show(sb.ToString(), NotificationButtons.YesNo,
                                            NotificationTypes.AssetQuestion);
            if (result == NotificationResult.Yes)
            {
                // On Yes the watcher is passed to Reload. On No only the watcher's events are
                // reactivated.
                reloadables.Reload(this.context, this, _fileWatcher);
            }
            else
            {
                _fileWatcher?.ReactivateEvents();
            }
        }

        private void OnSourcesChanged()
        {
            // PopChangedFiles takes the changed files collected by the watcher and passes them on
            // to the prompt.
            PromptForReimport(_fileWatcher.PopChangedFiles());
        }

        private void PromptForReimport(List<string> changedFiles)
        {
            // While a long job is running, the files are only queued, without duplicates, and no
            // question is asked.
            if (((LongJobManager)this.longJobManager).Current != null)
            {
                foreach (var file in changedFiles)
                {
                    if (!_changedFilesQueue.Contains(file))
                        _changedFilesQueue.Add(file);
                }
                return;
            }

            var notifications = context.GetService<INotifications>();
            var reloadables = GetReloadableData(changedFiles);
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(ApplicationLayerResource.DVM_The_following_original_source_data_Message);
            var fileNames = string.Empty;
            // A file name is listed only when it differs from the previous entry. A main file
            // added several times in a row therefore appears once, but repeats that are not next
            // to each other are listed again.
            foreach (var importableFile in reloadables.ImportFiles)
            {
                if (fileNames.CompareTo(importableFile.Filename) != 0)
                {
                    sb.AppendLine(String.Format("\t- {0}", Path.GetFileName(importableFile.Filename)));
                    fileNames = importableFile.Filename;

                }


            }
            sb.AppendLine(ApplicationLayerResource.DVM_Do_you_want_to_reimport_Message);

            var result = notifications.Show(sb.ToString(), NotificationButtons.YesNo,
                                            NotificationTypes.AssetQuestion);
            if (result == NotificationResult.Yes)
            {
                reloadables.Reload(this.context, this, _fileWatcher);
            }
            else
            {
                _fileWatcher?.ReactivateEvents();
            }
        }

        /// <summary>
        /// Watching is on exactly when a watcher object exists. Setting true builds a new watcher
        /// over every file that GetReloadableData(null) returns and registers OnSourcesChanged as
        /// its callback. Setting false disposes it.
        /// </summary>
        public bool WatchSourceFiles
        {
            get { return _fileWatcher != null; }
            set
            {
                // Setting the current value again does nothing, which is why callers set false and
                // then true to force a rebuild.
                if (value == (_fileWatcher != null)) return;
                if (value)
                {
                    _fileWatcher = new FileWatcher();
                    var watchList =
                        GetReloadableData(null).ImportFiles.Select(file => file.Filename)
                            .ToList();
                    _fileWatcher.Watch(watchList);
                    _fileWatcher.SetAction(this.OnSourcesChanged);
                }
                else
                {
                    _fileWatcher.Dispose();
                    _fileWatcher = null;
                }
            }
        }

        public void ReimportAllSourceFiles()
        {
            // Watching is turned off for the reload and then restored. If it was on, a new watcher
            // is built from the models as they stand after the reload.
            bool oldWatchesValue = WatchSourceFiles;
            WatchSourceFiles = false;
            var data = GetReloadableData();
            data.Reload(this.context, this);
            WatchSourceFiles = oldWatchesValue;
        }

        public void ReimportSpecificModel()
        {
            bool oldWatchesValue = WatchSourceFiles;
            WatchSourceFiles = false;
            // The cast to ModelInstanceDataModel requires the concrete type; any other
            // IModelInstanceDataModel in the selection throws InvalidCastException. Import file
            // paths are passed as onlyTheseFiles with platformData false, so they are matched by
            // exact full path.
            var models = SelectedDataModels.OfType<IModelInstanceDataModel>()
                .Select(model => ((ModelInstanceDataModel)model).ImportFilePath).ToList();
            var data = GetReloadableData(models);
            data.Reload(this.context, this);
            WatchSourceFiles = oldWatchesValue;
        }

        /// <summary>
        /// Adds one model's files to the watcher without rebuilding it. The watcher is created on
        /// demand, and from then on WatchSourceFiles reads true. Models without automatic reimport
        /// are ignored.
        /// </summary>
        public void StartWatchingReImportableModel(IModelInstanceDataModel model)
        {
            if (model.ImportSettings != null && model.ImportSettings.AutomaticallyReimportFile)
            {
                if (_fileWatcher == null)
                {
                    _fileWatcher = new FileWatcher();
                    _fileWatcher.SetAction(this.OnSourcesChanged);
                }
                // The watcher can be created even when the original file is missing, but then
                // neither it nor any sub-file is watched.
                if (File.Exists(model.ImportSettings.OriginalFilePath))
                {
                    _fileWatcher.Watch(model.ImportSettings.OriginalFilePath);
                    foreach (var assemblySubFile in model.ImportSettings.AssemblySubFiles)
                    {
                        if (File.Exists(assemblySubFile))
                            _fileWatcher.Watch(assemblySubFile);
                    }
                }
                // Raised because WatchSourceFiles may now read true, even though its setter was
                // not used.
                RaisePropertyChanged("WatchSourceFiles");
            }
        }

        /// <summary>
        /// Runs the same check as the watcher for files changed while the project was closed. It
        /// compares each file's last write time with the model's stored import timestamp and
        /// collects the changed originals case-insensitively. One prompt is then shown for all of
        /// them.
        /// </summary>
        public void ReimportModelsByTimestamp()
        {
            logger.Debug("Opened project. Checking models for liveupdate info...");
            var userSettings = context.Get<IUserSettings>();
            var changedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var modelViewModel in this.AllModels)
            {
                var model = modelViewModel.DataModel;
                if (model.ImportSettings != null && model.ImportSettings.AutomaticallyReimportFile)
                {
                    try
                    {
                        // Each model is checked inside its own try block, so an error on one file
                        // is logged and the loop goes on with the next model.
                        var originalCadFile = new System.IO.FileInfo(model.ImportSettings.OriginalFilePath);
                        logger.Info("Model " + modelViewModel.Name + " has liveupdate info for original CAD file: " +
                                    originalCadFile);
                        if (!originalCadFile.Exists)
                        {
                            logger.Warn("Couldn't find original CAD file, ignoring: " + originalCadFile);
                            continue;
                        }
                        // For an import file inside the default cache folder, compared
                        // case-insensitively, the stored timestamp is set to the file's write time
                        // and no prompt is queued.
                        if (model.ImportFilePath.ToLowerInvariant().Contains(userSettings.DefaultCachePath.ToLowerInvariant()))
                        {
                            uiChanger.ChangeProperty(model, "DataModelImportTimeStamp", originalCadFile.LastWriteTime);
                            continue;
                        }

                        // A file must be at least one second newer than the stored timestamp. For
                        // example, a file written 0.4 seconds after the import gives 0.4 and is
                        // skipped, while 3 seconds gives 3.0 and is queued for the prompt.
                        var diffSeconds =
                            originalCadFile.LastWriteTime.Subtract(model.DataModelImportTimeStamp).TotalSeconds;
                        if (diffSeconds >= 1.0)
                        {
                            logger.Info(
                                "Original CAD file seems to have been saved since last import (" + diffSeconds +
                                " seconds newer), will ask to reimport.");
                            changedFiles.Add(model.ImportSettings.OriginalFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Warn("Couldn't get info for original CAD file: ", ex);
                    }
                }
            }
            // No prompt is shown when no file is newer, and PromptForReimport may still only queue
            // the files if a long job is running.
            if (changedFiles.Any())
            {
                PromptForReimport(changedFiles.ToList());
            }
        }
    }
}
