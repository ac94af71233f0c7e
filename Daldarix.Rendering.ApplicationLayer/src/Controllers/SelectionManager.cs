/*
 * Keeps two views of the current selection in step: the animation selection set and the document
 * view model's selected data models. Each side's change event is translated and pushed into the
 * other side. Going to the view model, part instances can become their materials and physics
 * points become their parent model instance. Going back, a material also selects the part
 * instances that use it. OnBuiltUp attaches both handlers and OnTearingDown removes them, so
 * nothing is synchronised outside that window. The shared selectionChanging flag makes a handler
 * ignore the change notification caused by this class's own write to the other side.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Selection;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Microsoft.Practices.ObjectBuilder;
using System.Windows.Threading;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    [Obfuscation(Exclude = true)]
    public class SelectionManager : DispatcherObject, IBuilderAware
    {
        private readonly IAnimationSelections animationSelections;
        private readonly DocumentViewModel documentViewModel;
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly ISelectingMode selectingMode;
        /// <summary>
        /// True while this class is writing a selection to either side, so the notification that
        /// write triggers is dropped instead of being echoed back.
        /// </summary>
        private bool selectionChanging;

        public SelectionManager(IAnimationSelections animationSelections, DocumentViewModel documentViewModel, 
            IAnimationDataProvider animationDataProvider,ISelectingMode selectingMode)
        {
            this.animationSelections = animationSelections;
            this.selectingMode = selectingMode;
            this.animationDataProvider = animationDataProvider;
            this.documentViewModel = documentViewModel;
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException if the injected selections object does not
        /// implement ISelectionChanged&lt;IBaseDataModel&gt;.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            ((ISelectionChanged<IBaseDataModel>)animationSelections).SelectionChanged += SelectionChanged;
            documentViewModel.PropertyChanged += DocumentViewModelPropertyChanged;
        }

        /// <summary>
        /// Removes exactly the handlers added in OnBuiltUp; while they stay attached, the
        /// selections object and view model hold references to this instance.
        /// </summary>
        public void OnTearingDown()
        {
            ((ISelectionChanged<IBaseDataModel>)animationSelections).SelectionChanged -= SelectionChanged;
            documentViewModel.PropertyChanged -= DocumentViewModelPropertyChanged;
        }

        private void SelectionChanged(object sender, SelectionEventArgs<IBaseDataModel> e)
        {
            // Selection events may arrive from another thread; the call is queued asynchronously
            // on this object's dispatcher with the same arguments and handled there.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<SelectionEventArgs<IBaseDataModel>>(SelectionChanged), sender, e);
                return;
            }
            if (Dispatcher != null)
            {
                VerifyAccess();
            }
            //if the call is re-entrant, just silently return
            if (selectionChanging)
            {
                return;
            }

            // An empty selection on the Scene or Camera tab is ignored, so the view model keeps
            // the environment or camera that the CurrentTab branch below selected.
            if (!animationSelections.Any() &&
                 (documentViewModel.CurrentTab == DocumentViewTabs.SceneTab
                  || documentViewModel.CurrentTab == DocumentViewTabs.CameraTab))
            {
                return;
            }
            var gatheredResult = animationSelections.ToList();
            // A set, so duplicates collapse: two part instances sharing one material in Material
            // mode yield a single material entry.
            var changedSelection = new HashSet<IBaseDataModel>();
            foreach (var dataModel in gatheredResult)
            {
                // A part instance whose Material is null is dropped from the view model selection
                // entirely rather than kept as itself.
                if (dataModel is IPartInstanceDataModel && selectingMode.CurrentMode == SelectingModes.Material) //change selected part instances to their inventory material dm
                {
                    var material = ((IPartInstanceDataModel)dataModel).Material;
                    if (material != null)
                        changedSelection.Add(material);
                    continue;
                }

                // Two points in the same model likewise collapse to one model entry.
                if (dataModel is IPhysicsPointDataModel) //change selected physics point data model to selected model data model
                {
                    var model = animationDataProvider.Project.FindParentOf<IModelInstanceDataModel>(dataModel);
                    changedSelection.Add(model);
                    continue;
                }

                //return the selected item(s) if nothing special needs to be done
                changedSelection.Add(dataModel);
                
            }

            // Any view model notification raised by this assignment reaches the "SelectedItems"
            // branch with the flag set and returns early instead of writing back into
            // animationSelections.
            selectionChanging = true;
            documentViewModel.SelectedDataModels = changedSelection.ToList();
            selectionChanging = false;
        }

        /// <summary>
        /// Only "SelectedItems" and "CurrentTab" are handled; unlike SelectionChanged this is not
        /// marshalled, so VerifyAccess throws if it runs off the dispatcher thread.
        /// </summary>
        private void DocumentViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Dispatcher != null)
            {
                VerifyAccess();
            }

            var selectionResult = new List<IBaseDataModel>();

            switch (e.PropertyName)
            {
                case "SelectedItems":
                    //if the call is re-entrant, just silently return
                    if (selectionChanging)
                    {
                        return;
                    }
                    selectionChanging = true;

                    foreach (var dataModel in documentViewModel.SelectedDataModels)
                    {
                        // A selected material also selects every part instance referencing it:
                        // material M used by P1 and P2 gives [P1, P2, M].
                        var matDm = dataModel as IInventoryMaterialDataModel;
                        if (matDm != null)
                        {
                            selectionResult.AddRange(matDm.FindReferencingPartInstances(animationDataProvider.Project));
                        }

                        selectionResult.Add(dataModel);
                    }
                    // The flag is still set here, so a SelectionChanged raised synchronously by
                    // SetSelection returns early.
                    animationSelections.SetSelection(selectionResult);
                    selectionChanging = false;
                    break;
                case "CurrentTab":
                    //if the call is re-entrant, just silently return
                    if (selectionChanging)
                    {
                        return;
                    }
                    selectionChanging = true;

                    // Each tab restores its own selection; tab values without a case change
                    // nothing.
                    switch (documentViewModel.CurrentTab)
                    {
                        case DocumentViewTabs.ModelTab:
                            // The flag stays set during this assignment, so the resulting
                            // notification does not reach animationSelections.
                            documentViewModel.SelectedItems = documentViewModel.ModelsTreeViewModel.SelectedItems;
                            break;
                        case DocumentViewTabs.MaterialTab:
                            documentViewModel.SelectedItems = documentViewModel.MaterialsPaletteViewModel.SelectedItems;
                            break;
                        // The selection becomes the current camera's data model, or an empty list
                        // when there is no camera.
                        case DocumentViewTabs.CameraTab:
                            selectionResult.Clear();
                            if (documentViewModel.CurrentCamera != null)
                            {
                                selectionResult.Add(documentViewModel.CurrentCamera.DataModel);
                            }

                            // Cleared before the assignment, so a "SelectedItems" notification it
                            // raises is handled normally and reaches animationSelections.
                            selectionChanging = false;
                            documentViewModel.SelectedDataModels = selectionResult;
                            break;
                        case DocumentViewTabs.SceneTab:
                            selectionResult.Clear();
                            if (documentViewModel.CurrentEnvironment != null)
                            {
                                selectionResult.Add(documentViewModel.CurrentEnvironment.DataModel);
                            }

                            selectionChanging = false;
                            documentViewModel.SelectedDataModels = selectionResult;
                            break;
                    }
                    // Reset on every path, including tab values with no case above.
                    selectionChanging = false;
                    break;
            }
        }
    }
}
