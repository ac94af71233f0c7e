/*
 * Holds the model-set nodes and the toolbar, duplication, selection, grouping and materials logic
 * of the document view model. Each command is built on the first read of its property and cached
 * in a field. Duplicating the current model set clones its animation sets, models, patterns,
 * decals and cut planes inside one composite command of uiChanger. Two lookup tables carry the
 * links between passes: one maps original data models to their clones, and one maps each new
 * animation to the original object it animated. Later passes read what earlier passes wrote, so
 * the order of the passes matters. Replacing the materials collection also keeps the combined
 * decals-and-materials collection in step.
 */
using Daldarix.Common.Base.Collections;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.TreeView;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Clipboard.Manage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public partial class DocumentViewModel : BaseViewModel
    {
        #region Model Set

        /// <summary>
        /// Collection of model sets in the panel nodes structure
        /// </summary>
        public ObservableCollection<ModelSetNodeViewModel> ModelSets
        {
            get
            {
                return modelSets;
            }
            set
            {
                // Before the field is replaced, NodeDeleted is called on each outgoing model set
                // node. The first time a value is set the field is still null, so this step is
                // skipped.
                if (modelSets != null)
                {
                    foreach (var modelSet in modelSets)
                    {
                        modelSet.NodeDeleted();
                    }
                }
                modelSets = value;
                RaiseThisPropertyChanged("ModelSets");
            }
        }

        /// <summary>
        /// Toggles a camera post filter on the visible viewport
        /// </summary>
        public ICommand CameraFilterCommand
        {
            get
            {
                // Built once, then the same command instance is returned on every later read.
                if (cameraFilterCommand == null)
                {
                    cameraFilterCommand = new ParameterizedDelegateCommand(
                        new ParameterizedDelegateCommand.ParameterizedExecuteHandler(CameraFilter));
                }

                return cameraFilterCommand;
            }
        }

        /// <summary>
        /// The command parameter is expected to be the toolbar Button that was clicked, and its
        /// Name is handed to ActivateCameraPost as the filter to show. Nothing happens when there
        /// is no visible viewport context or when the parameter is not a Button.
        /// </summary>
        private void CameraFilter(object obj)
        {
            ViewportViewModel viewModel = null;

            IContext context = currentViewportContextProvider.FindVisibleViewportViewContext();
            if (context != null)
            {
                viewModel = context.Get<ViewportViewModel>();
            }

            Button button = obj as Button;
            if (button == null || viewModel == null)
            {
                return;
            }

            // Clicking the button that is already highlighted turns the post filter off, and
            // clicking any other button turns its filter on.
            bool wasActive = button.Equals(_activeCameraFilterButton);
            if (wasActive)
            {
                // deactivate branch 
                ((ToolbarViewModel)viewModel.ToolbarViewModel).DeactivateCameraPost();
            }
            else
            {
                // activate branch
                ((ToolbarViewModel)viewModel.ToolbarViewModel).ActivateCameraPost(button.Name);
            }

            // Example: A is active and B is clicked, so B's post is activated, A's highlight is
            // cleared and B is highlighted. If B is then clicked again, the post is deactivated,
            // the highlight is cleared and the method returns. If nothing was active, the method
            // goes straight to highlighting the button.
            if (_activeCameraFilterButton != null)
            {
                ToggleActiveCameraFilterButton(null);

                if (wasActive)
                {
                    return;
                }
            }

            ToggleActiveCameraFilterButton(button);
        }

        /// <summary>
        /// A non-null button becomes the active one and gets the selected-toggle brushes from
        /// application resources. TryFindResource returns null for a missing key, so the cast then
        /// yields a null brush. Null clears the current highlight to transparent and forgets the
        /// button, or does nothing when no button is active.
        /// </summary>
        private void ToggleActiveCameraFilterButton(Button button)
        {
            if (button != null)
            {
                _activeCameraFilterButton = button;

                _activeCameraFilterButton.BorderBrush = 
                                Application.Current.TryFindResource("LibraryToggleButtonBorderBrush") as SolidColorBrush;
                _activeCameraFilterButton.Background = 
                    Application.Current.TryFindResource("LibraryToggleButtonSelectedBackgroundBrush") as SolidColorBrush;
            }
            else 
            {
                if (_activeCameraFilterButton != null)
                {
                    _activeCameraFilterButton.BorderBrush = Brushes.Transparent;
                    _activeCameraFilterButton.Background = Brushes.Transparent;
                    _activeCameraFilterButton = null;
                }
            }
        }

        /// <summary>
        /// Duplicate the selected item
        /// </summary>
        public ICommand DuplicateItemCommand
        {
            get
            {
                if (duplicateItemCommand == null)
                {
                    duplicateItemCommand = new RelayCommand(new Action<object>(DuplicateItem));
                }

                return duplicateItemCommand;
            }
        }

        private void DuplicateItem(object obj)
        {
            // Duplication only happens on the model tab, and other tabs ignore the command.
            if (CurrentTab == DocumentViewTabs.ModelTab)
            {
                DuplicateModelSet(obj);
            }
        }

        /// <summary>
        /// A non-empty string parameter is used as the new name unchanged. Otherwise the name is
        /// the current name plus a space and the C_Copy text, and the name manager's CreateName
        /// gives the final name. A name that already contains that suffix is passed as it is, so
        /// copies of copies do not get the suffix twice.
        /// </summary>
        private void DuplicateModelSet(object duplicatedName)
        {
            string name = null;
            if (string.IsNullOrEmpty(duplicatedName as string))
            {
                name = CurrentModelSet.Name.Contains(" " + CommonResource.C_Copy) ? // if duplicated already
                    CurrentModelSet.Name : CurrentModelSet.Name + " " + CommonResource.C_Copy;
                var manager = context.Get<IObjectNameManager>();
                duplicatedName = manager.CreateName(typeof(ModelSetDataModel), name);
            }

            // Maps original data models to their clones. The cloning helpers fill it through ref,
            // and the pattern pass later uses it to remap source models by Guid.
            DoubleDictionary<IBaseDataModel, IBaseDataModel> dictionary
                    = new DoubleDictionary<IBaseDataModel, IBaseDataModel>();
            // The current model set's data model is mapped through animationDataProvider to its
            // document counterpart. That object is the one searched for in the worlds' ModelSets
            // and whose contents are cloned.
            IModelSetDataModel originalModelset = animationDataProvider.GetMappedDataModelAnimationToDocument<IModelSetDataModel>(this.CurrentModelSet.DataModel);
            IModelSetDataModel newModelSet = new ModelSetDataModel();

            // Every reference added below, and the final name change, are grouped into one
            // composite command that ends when the using block is disposed.
            using (uiChanger.BeginCompositeCommand())
            {
                // The copy is added to the first world whose ModelSets contain the original model
                // set.
                IWorldDataModel world = currentProjectDataModel.Worlds.FirstOrDefault(w => w.ModelSets.Contains(originalModelset));
                uiChanger.AddReference(world, "ModelSets", newModelSet);

                // Key is a newly created animation and value is the original animatable it belongs
                // to. The model, pattern, decal and cut plane passes compare against the value by
                // reference to decide which clone receives the animation.
                Dictionary<IAnimationDataModel, IAnimatableDataModel> animationDictionary = new Dictionary<IAnimationDataModel, IAnimatableDataModel>();

                foreach (var animationSet in originalModelset.AnimationSets)
                {
                    // The set is cloned first, and then each of its animations is taken out and
                    // replaced by a duplicate. The ToList snapshot allows the Animations
                    // collection to change while the loop runs.
                    IAnimationSetDataModel newSet = (IAnimationSetDataModel)animationSet.Clone(true);
                    var nodeActions = new AnimationActions();

                    // 1 Duplicate all animations on model set node
                    foreach (var animation in newSet.Animations.ToList())
                    {
                        newSet.Animations.Remove(animation);

                        IAnimationDataModel newAnim;

                        // 1.A If animation is of group animation type, then it has to collect referred model set 
                        // because it can include some deeper dependencies.
                        if (animation is IGroupedAnimationDm)
                        {
                            Dictionary<IAnimationDataModel, IAnimatableDataModel> groupDictionary = new Dictionary<IAnimationDataModel, IAnimatableDataModel>();
                            // Nested animations found while duplicating a grouped animation are
                            // collected only for referrers inside the original model set, and each
                            // one is copied into the shared mapping.
                            newAnim = nodeActions.Duplicate(animation, this.dataProvider, ref groupDictionary, referrer => originalModelset.TraverseDataRefs().Contains(referrer));
                            foreach (var anim in groupDictionary.Keys)
                            {
                                animationDictionary.Add(anim, groupDictionary[anim]);
                            }

                            newSet.Animations.Add(newAnim);
                        }
                        // 1.B The rest (Camera, Environment, Model, etc.) should try to find animatable root and work with it
                        else
                        {
                            newAnim = (IAnimationDataModel)nodeActions.Duplicate(animation, documentContext);
                            // The owner is the first animatable in the project whose Animations
                            // contain the original animation. If that owner lies outside the
                            // original model set, the loop continues, so the duplicate is dropped
                            // from the new set. If no owner is found at all, the duplicate stays
                            // in the set but is not mapped to any object.
                            var animViewModel = dataProvider.Project.Traverse().OfType<IAnimatableDataModel>().FirstOrDefault(x => x.Animations.Contains(animation));
                            if (animViewModel != null)
                            {
                                if (!originalModelset.TraverseDataRefs().Contains(animViewModel))
                                {
                                    continue;
                                }
                                animationDictionary.Add(newAnim, animViewModel);
                            }
                            newSet.Animations.Add(newAnim);
                        }
                    }

                    // 2 Add newly created animation set into new model set
                    uiChanger.AddReference(world, "AnimationSets", newSet);
                    uiChanger.AddReference(newModelSet, "AnimationSets", newSet);
                }

                // Regular models
                foreach (var model in originalModelset.Models.Where(m => !(m is IPatternedModelInstanceDm)))
                {
                    // The clone records its original-to-clone pairs in the mapping. Its own
                    // animations are then cleared and replaced with the duplicates whose original
                    // owner is this model.
                    var newModel = ModelInstanceActions.SomewhatDeepCloneExceptInventory(model, dataProvider, uiChanger, ref dictionary, ref animationDictionary, documentContext);
                    foreach (var animationDataModel in newModel.Animations.ToList())
                    {
                        newModel.Animations.Remove(animationDataModel);
                    }

                    // duplicate animations that were attached to the animated model
                    foreach (var animationDataModel in animationDictionary.Keys)
                    {
                        if (model == animationDictionary[animationDataModel])
                        {
                            newModel.Animations.Add(animationDataModel);
                        }
                    }

                    uiChanger.AddReference(newModelSet, "Models", newModel);
                }

                // Pattern models
                foreach (IPatternInstanceDm pattern in originalModelset.Patterns)
                {
                    // The source model is found by Guid among the clones made by the regular-model
                    // pass, so that pass has to run first. First throws when no cloned key has a
                    // matching Guid.
                    PatternInstanceDm newPattern = (PatternInstanceDm)pattern.Clone(true);

                    if (pattern.SourceModelForPattern != null)
                    {
                        var sourceKey = dictionary.Keys.First(key => key.Guid == pattern.SourceModelForPattern.Guid);
                        newPattern.SourceModelForPattern = (IModelInstanceDataModel)dictionary[sourceKey];
                    }

                    // animations for pattern
                    foreach (var animationDataModel in newPattern.Animations.ToList())
                    {
                        newPattern.Animations.Remove(animationDataModel);
                    }

                    // models
                    foreach (var model in newPattern.Models.ToList())
                    {
                        newPattern.Models.Remove(model);
                    }

                    foreach (var animationDataModel in animationDictionary.Keys)
                    {
                        if (pattern == animationDictionary[animationDataModel])
                        {
                            newPattern.Animations.Add(animationDataModel);
                        }
                    }
                    uiChanger.AddReference(newModelSet, "Patterns", newPattern);

                    // The first IViewBaseContext under the document context, itself included, is
                    // used for every patterned clone. First throws if there is none.
                    var cxt = documentContext.FindAllDescendentsInclusive<IViewBaseContext>().First();
                    foreach (IPatternedModelInstanceDm model in pattern.Models.ToList())
                    {
                        PatternedModelInstanceDm clone = (PatternedModelInstanceDm)PatternInstanceActions.CloneModelInstanceIntoPatternModelInstance(model, cxt, uiChanger, dataProvider, false);

                        // update source model guids for new patterns
                        var dictionaryIndex = dictionary.Keys.FirstOrDefault(key => key.Guid == model.SourceModelGuid);
                        if (dictionaryIndex != null)
                        {
                            clone.SourceModelGuid = dictionary[dictionaryIndex].Guid;
                        }
                        else
                        {
                            clone.SourceModelGuid = Guid.Empty;
                        }
                        // Each patterned clone is parented to the new pattern and is referenced
                        // both by the model set's Models and by the pattern's Models.
                        clone.Parent = newPattern;

                        uiChanger.AddReference(newModelSet, "Models", clone);
                        uiChanger.AddReference(newPattern, "Models", clone);
                    }
                }

                // decals
                foreach (var decal in originalModelset.Decals)
                {
                    // The shallow clone records itself in the mapping, and then gets the same
                    // animation reattachment as the models.
                    var newDecal = decal.ShallowClone(true, ref dictionary);

                    // cleanup old animations
                    foreach (var animationDataModel in newDecal.Animations.ToList())
                    {
                        newDecal.Animations.Remove(animationDataModel);
                    }

                    // duplicate animations that were attached to the decal
                    foreach (var animationDataModel in animationDictionary.Keys)
                    {
                        if (decal == animationDictionary[animationDataModel])
                        {
                            newDecal.Animations.Add(animationDataModel);
                        }
                    }

                    uiChanger.AddReference(newModelSet, "Decals", newDecal);
                }

                // cut planes
                foreach (var cutPlane in originalModelset.CutPlanes)
                {
                    // Cut planes follow the same scheme: a shallow clone, cleared animations, and
                    // then the duplicates whose original owner is this cut plane.
                    var newCutPlane = cutPlane.ShallowClone(true, ref dictionary);

                    // cleanup old animations
                    foreach (var animationDataModel in newCutPlane.Animations.ToList())
                    {
                        newCutPlane.Animations.Remove(animationDataModel);
                    }

                    // duplicate animations that were attached to the cut plane
                    foreach (var animationDataModel in animationDictionary.Keys)
                    {
                        if (cutPlane == animationDictionary[animationDataModel])
                        {
                            newCutPlane.Animations.Add(animationDataModel);
                        }
                    }

                    uiChanger.AddReference(newModelSet, "CutPlanes", newCutPlane);
                }

                // finally update name
                uiChanger.ChangeProperty(newModelSet, "Name", duplicatedName);
            }
        }
        #endregion

        #region Selection

        /// <summary>
        /// A command to change the selection in the observable collection. 
        /// This is in place because ListBoxItems don't support binding with
        /// SelectedItems
        /// </summary>
        public ICommand SelectionChangedCommand
        {
            get
            {
                if (selectionChangedCommand == null)
                {
                    selectionChangedCommand = new RelayCommand(new Action<object>(SelectionChanged));
                }

                return selectionChangedCommand;
            }
        }

        private void SelectionChanged(object obj)
        {
            // A camera selection takes precedence and returns early. A model set is taken only on
            // the model tab, and any other item is ignored.
            var cameraViewModel = obj as CameraViewModel;
            if (cameraViewModel != null)
            {
                CurrentCamera = cameraViewModel;
                return;
            }

            // Update current Model Set
            var modelSetNodeViewModel = obj as ModelSetNodeViewModel;
            if (CurrentTab == DocumentViewTabs.ModelTab && modelSetNodeViewModel != null)
            {
                CurrentModelSet = modelSetNodeViewModel;
            }
        }

        #endregion 

        #region Manage parts

        /// <summary>
        /// Group current selected models
        /// </summary>
        public ICommand AddToNewGroupCommand
        {
            get
            {
                if (addToNewGroupCommand == null)
                {
                    addToNewGroupCommand = new RelayCommand(
                        new Action<object>(AddToNewGroup), new Predicate<object>(CanAddToNewGroup));
                }

                return addToNewGroupCommand;
            }
        }

        private void AddToNewGroup(object obj)
        {
            // The first selected part parent becomes both the new group's parent and the reorder
            // target. All selected items are moved above it through its MovePartsToGroupCommand.
            var groupParent = selectedItems.OfType<IPartParentViewModel>().First();
            ReorderItemsEventArgs arg = new ReorderItemsEventArgs(
                ExtendedTreeView.ReorderItemsEvent, SelectedItems, ReorderType.Above, groupParent);
            groupParent.MovePartsToGroupCommand.Execute(arg);
        }

        /// <summary>
        /// An empty selection gives false. A single item gives true only if it is a part parent
        /// without children. With more than one item, any ModelViewModel, or any selected item that
        /// is an ancestor of the first part parent, gives false. Otherwise every other part must
        /// accept a move into that first part parent.
        /// </summary>
        private bool CanAddToNewGroup(object obj)
        {
            if (selectedItems.Count > 0)
            {
                // In case select one part model, we'll need to ungroup this one and add it to new group with some models
                if (selectedItems.Count == 1)
                {
                    return selectedItems.OfType<IPartParentViewModel>().Any(p => p.Children.Count == 0);
                }

                if (selectedItems.OfType<object>().Any(item => item is ModelViewModel))
                {
                    return false;
                }

                var groupTarget = selectedItems.OfType<IPartParentViewModel>().First();
                foreach (IPartParentViewModel item in selectedItems)
                {
                    if (IsPartChild(item, groupTarget))
                    {
                        return false;
                    }
                }

                return selectedItems.OfType<IPartParentViewModel>()
                    .Except(new List<IPartParentViewModel> { groupTarget })
                    .All(part => part.MovePartsToGroupCommand.CanExecute(groupTarget));
            }

            return false;
        }

        /// <summary>
        /// Walks up from target through Parent and returns true if item's direct Children contain
        /// target or any of its ancestors. Example: G contains H and H contains T; for (G, T), G
        /// does not contain T, the next step (G, H) finds H, so the result is true. The walk stops
        /// at a null Parent.
        /// </summary>
        private bool IsPartChild(IPartParentViewModel item, IPartParentViewModel target)
        {
            if (item.Children.Contains(target))
            {
                return true;
            }

            return target.Parent != null && IsPartChild(item, target.Parent);
        }
        #endregion

        #region Materials / Decals
        /// <summary>
        /// Combined list of materials and decals. The Materials setter adds and removes the
        /// materials part, and HandleMaterialsDecalsCollectionChanged follows later changes.
        /// </summary>
        public ObservableCollection<IBaseDataModelViewModel> DecalsAndMaterials
        {
            get
            {
                return decalsAndMaterials;
            }
        }

        public ObservableCollection<BaseMaterialViewModel> Materials
        {
            get
            {
                return materials;
            }
            set
            {
                // The handler is detached from the old collection, and each old material is told
                // it was deleted and removed from the combined list. Later changes to the
                // discarded collection then no longer reach the combined list.
                if (materials != null)
                {
                    materials.CollectionChanged -= HandleMaterialsDecalsCollectionChanged;
                    foreach (var material in materials)
                    {
                        material.NodeDeleted();
                        decalsAndMaterials.Remove(material);
                    }
                }

                materials = value;
                RaiseThisPropertyChanged("Materials");

                if (materials != null)
                {
                    // The new collection is subscribed and its current items are added, so the
                    // combined list reflects it from the start.
                    materials.CollectionChanged += HandleMaterialsDecalsCollectionChanged;
                    foreach (var materialViewModel in materials)
                    {
                        decalsAndMaterials.Add(materialViewModel);
                    }
                }
            }
        }

        #endregion
    }
}
