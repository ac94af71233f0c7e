/*
 * Binds the viewport's model commands to handlers that act on the document's view models. Each
 * binding pairs an execute handler with a can-execute handler; most can-execute handlers require
 * documentViewModel.EditingEnabled, and many execute handlers delegate to commands on the model
 * and multi-selection view models. The node a menu or gesture acts on arrives as the routed
 * event's Parameter, which may be a single model or part or a multi-model or multi-part selection,
 * and ModelsOf turns it into a list of models. Handlers that change several objects wrap the
 * changes in one undo-redo composite command so they undo together.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Project.Base;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LorbeTra.Manipulate.Manipulator;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Multi;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.UI.Commands;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    /// <summary>
    /// The model commands of a viewport: import, creating the procedural shapes, showing and hiding
    /// models and parts, mating and merging models, grouping parts, expanding and collapsing a
    /// node's tree, and part splitting, where faces painted in the part splitting mode are split off
    /// into a new part.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ModelCommandHandlers : CommandHandlersBase
    {
        /// <summary>
        /// Supplies EditingEnabled, the model tree, the configuration state and the
        /// add-to-new-group command.
        /// </summary>
        private readonly DocumentViewModel documentViewModel;
        private readonly ImportCommandExecutor importCommandExecutor;
        private readonly IManipulateMode manipulateMode;
        /// <summary>
        /// Holds the part chosen for splitting and performs or discards the split.
        /// </summary>
        private readonly IPartSplittingViewportData partSplittingViewportData;
        private readonly IUserSettings userSettings;
        private readonly INotifications notifications;
        private readonly IObjectCreationManager objectCreationManager;
        private readonly IUndoRedoManager undoRedoManager;

        /// <summary>
        /// The services are stored first, since the bindings' lambdas and handlers read these
        /// fields when a command runs; every binding is added to commandBindings once, here.
        /// </summary>
        public ModelCommandHandlers(DocumentViewModel documentViewModel, ImportCommandExecutor importCommandExecutor, IManipulateMode manipulateMode,
            IPartSplittingViewportData partSplittingViewportData, IUserSettings userSettings, INotifications notifications,
            IObjectCreationManager objectCreationManager, IUndoRedoManager undoRedoManager)
        {
            this.documentViewModel = documentViewModel;
            this.importCommandExecutor = importCommandExecutor;
            this.manipulateMode = manipulateMode;
            this.partSplittingViewportData = partSplittingViewportData;
            this.userSettings = userSettings;
            this.notifications = notifications;
            this.objectCreationManager = objectCreationManager;
            this.undoRedoManager = undoRedoManager;

            // Import is handed entirely to importCommandExecutor, for both running and enabling.
            commandBindings.Add(new CommandBinding(ModelCommands.Import, importCommandExecutor.ExecuteImport, importCommandExecutor.CanExecuteImport));
            // The shape commands ignore sender and parameter, differ only in the ProceduralTypes
            // value passed, and share one can-execute rule.
            commandBindings.Add(new CommandBinding(ModelCommands.CreateArc, (sender, e) => CreateProceduralModel(ProceduralTypes.Arc), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateArrow, (sender, e) => CreateProceduralModel(ProceduralTypes.Arrow), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateBox, (sender, e) => CreateProceduralModel(ProceduralTypes.Box), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateCircle, (sender, e) => CreateProceduralModel(ProceduralTypes.Circle), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateCone, (sender, e) => CreateProceduralModel(ProceduralTypes.Cone), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateCube, (sender, e) => CreateProceduralModel(ProceduralTypes.Cube), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateCylinder, (sender, e) => CreateProceduralModel(ProceduralTypes.Cylinder), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateLine, (sender, e) => CreateProceduralModel(ProceduralTypes.Line), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateLineSquare, (sender, e) => CreateProceduralModel(ProceduralTypes.LineSquare), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateGrid, (sender, e) => CreateProceduralModel(ProceduralTypes.Grid), CanCreateProceduralModel));
            // Both gumdrop commands build ProceduralTypes.Gumdrop; only this one passes 0.5, while
            // the round one takes the default.
            commandBindings.Add(new CommandBinding(ModelCommands.CreateGumdrop, (sender, e) => CreateProceduralModel(ProceduralTypes.Gumdrop, 0.5f), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateRoundGumdrop, (sender, e) => CreateProceduralModel(ProceduralTypes.Gumdrop), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateOpenCylinder, (sender, e) => CreateProceduralModel(ProceduralTypes.OpenCylinder), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateOpenBox, (sender, e) => CreateProceduralModel(ProceduralTypes.OpenBox), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateSphere, (sender, e) => CreateProceduralModel(ProceduralTypes.Sphere), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateTorus, (sender, e) => CreateProceduralModel(ProceduralTypes.Torus), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateTube, (sender, e) => CreateProceduralModel(ProceduralTypes.Tube), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreatePlane, (sender, e) => CreateProceduralModel(ProceduralTypes.Plane), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreatePlaneHighTes, (sender, e) => CreateProceduralModel(ProceduralTypes.PlaneHighTess), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateWall, (sender, e) => CreateProceduralModel(ProceduralTypes.Wall), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.CreateWallHighTes, (sender, e) => CreateProceduralModel(ProceduralTypes.WallHighTess), CanCreateProceduralModel));
            commandBindings.Add(new CommandBinding(ModelCommands.ShowAllModelsAndParts, ExecuteShowAllModelsAndParts, CanShowAllModelsAndParts));
            commandBindings.Add(new CommandBinding(ModelCommands.ShowOnly, ExecuteShowOnly, CanShowOnly));
            // Runs the command MateToModelCommand picks for the parameter, with no command
            // parameter.
            commandBindings.Add(new CommandBinding(ModelCommands.MateToModel, (sender, e) => MateToModelCommand(e.Parameter).Execute(null), CanMateToModel));
            commandBindings.Add(new CommandBinding(ModelCommands.DisconnectFromModel, ExecuteDisconnectFromModel, CanDisconnectFromModel));
            // The parameter is cast without a check here; CanMergeModels enables the command only
            // for a MultiModelViewModel.
            commandBindings.Add(new CommandBinding(ModelCommands.MergeModels, (sender, e) => ((MultiModelViewModel)e.Parameter).MergeModelsCommand.Execute(null), CanMergeModels));
            commandBindings.Add(new CommandBinding(ModelCommands.MovePartToNewGroup, (sender, e) => documentViewModel.AddToNewGroupCommand.Execute(e.Parameter), CanMovePartToNewGroup));
            // The parameter is converted with as, so a node of another type becomes null and
            // SetExpanded does nothing.
            commandBindings.Add(new CommandBinding(ModelCommands.ExpandAll, (sender, e) => SetExpanded(e.Parameter as IPartParentViewModel, true), CanExpandOrCollapse));
            commandBindings.Add(new CommandBinding(ModelCommands.CollapseAll, (sender, e) => SetExpanded(e.Parameter as IPartParentViewModel, false), CanExpandOrCollapse));
            // Part splitting runs in steps: enter the mode here, then cancel the selection or
            // perform the split with the two commands below.
            commandBindings.Add(new CommandBinding(ModelCommands.SelectPartToSplit, ExecuteSelectPartToSplit, CanSelectPartToSplit));
            commandBindings.Add(new CommandBinding(ModelCommands.CancelPartSplitSelection, ExecuteCancelPartSplitSelection, CanChangePartSplit));
            commandBindings.Add(new CommandBinding(ModelCommands.ExecutePartSplit, ExecuteExecutePartSplit, CanChangePartSplit));
        }

        #region Create

        private void CanCreateProceduralModel(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentViewModel.EditingEnabled;
        }

        /// <summary>
        /// The shape is added to the current model set and selected, in one undo step. Only the
        /// gumdrop reads the parameter, as the end of its arc: 0.5 puts a dome on a flat disc, 1
        /// also rounds the edge between them.
        /// </summary>
        private void CreateProceduralModel(ProceduralTypes proceduralType, float param = 1f)
        {
            // The using block ends the composite command when it is disposed, even if creation
            // throws.
            using (undoRedoManager.BeginCompositeCommand())
            {
                objectCreationManager.CreateProceduralModel(proceduralType, false, param);
            }
        }

        #endregion

        #region Show

        /// <summary>
        /// The models the tree shows: those of the current model set.
        /// </summary>
        private IEnumerable<ModelViewModel> ModelsOfTheTree()
        {
            // Items is read as a plain IEnumerable and filtered with OfType, so any tree item that
            // is not a ModelViewModel is skipped.
            return ((IEnumerable)documentViewModel.ModelsTreeViewModel.Items).OfType<ModelViewModel>();
        }

        /// <summary>
        /// The model of a model node's menu, or the models of a multi-model selection.
        /// </summary>
        private static IList<ModelViewModel> ModelsOf(object node)
        {
            if (node is MultiModelViewModel multiModel)
            {
                // The selection's own list is returned, not a copy.
                return multiModel.ViewModels;
            }
            // Any other node gives an empty array, so Any() is false and loops over it do nothing.
            return node is ModelViewModel model ? new[] { model } : new ModelViewModel[0];
        }

        private void CanShowAllModelsAndParts(object sender, CanExecuteRoutedEventArgs e)
        {
            // Unlike most commands here this does not check EditingEnabled; it is enabled when
            // some model is enabled but hidden, or reports parts it can show, with null passed to
            // CanShowAllParts.
            e.CanExecute = ModelsOfTheTree().Any(model => (model.IsEnabled && !model.IsVisible) || model.CanShowAllParts(null));
        }

        private void ExecuteShowAllModelsAndParts(object sender, ExecutedRoutedEventArgs e)
        {
            using (undoRedoManager.BeginCompositeCommand())
            {
                // Every model of the tree is made visible and has all its parts shown, including
                // models the can-execute test did not count.
                foreach (var model in ModelsOfTheTree())
                {
                    model.IsVisible = true;
                    model.ShowAllParts();
                }
            }
        }

        private void CanShowOnly(object sender, CanExecuteRoutedEventArgs e)
        {
            // A single part qualifies only with a parent, because ShowOnly is then called on that
            // parent; a multi-part selection qualifies with no further test.
            e.CanExecute = documentViewModel.EditingEnabled
                && (ModelsOf(e.Parameter).Any() || (e.Parameter as PartViewModel)?.Parent != null || e.Parameter is MultiPartViewModel);
        }

        /// <summary>
        /// A part is shown among its parent's parts and the others hidden; for several parts each
        /// keeps its selected siblings. Models are shown among the models of the tree.
        /// </summary>
        private void ExecuteShowOnly(object sender, ExecutedRoutedEventArgs e)
        {
            using (undoRedoManager.BeginCompositeCommand())
            {
                if (e.Parameter is PartViewModel part)
                {
                    part.Parent.ShowOnly(part);
                }
                else if (e.Parameter is MultiPartViewModel multiPart)
                {
                    // Collects all parts under the parents of the selected parts; Distinct lists a
                    // shared parent's children once, and ToList takes the list before any
                    // visibility changes. Example: A and B selected under P, which also holds C,
                    // and E selected under Q, which also holds F, leave A, B and E shown and C and
                    // F hidden.
                    foreach (var sibling in multiPart.ViewModels.SelectMany(p => p.Parent.Children.OfType<PartViewModel>()).Distinct().ToList())
                    {
                        sibling.IsVisible = multiPart.ViewModels.Contains(sibling);
                    }
                }
                else
                {
                    // Models in the parameter stay or become visible and every other model of the
                    // tree is hidden.
                    var shown = ModelsOf(e.Parameter);
                    foreach (var model in ModelsOfTheTree())
                    {
                        model.IsVisible = shown.Contains(model);
                    }
                }
            }
        }

        #endregion

        #region Mate, merge and group

        /// <summary>
        /// A model mates to the object chosen in its follow and mate settings; a multi-model
        /// selection has its own mate command.
        /// </summary>
        private static ICommand MateToModelCommand(object node)
        {
            // Returns null for any other node.
            return (node as ModelViewModel)?.MateToObjectCommand ?? (node as MultiModelViewModel)?.MateToModelCommand;
        }

        private void CanMateToModel(object sender, CanExecuteRoutedEventArgs e)
        {
            // The ?. and == true make a missing command count as not executable.
            e.CanExecute = documentViewModel.EditingEnabled && MateToModelCommand(e.Parameter)?.CanExecute(null) == true;
        }

        private void CanDisconnectFromModel(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled when at least one of the models has a parent data model.
            e.CanExecute = documentViewModel.EditingEnabled && ModelsOf(e.Parameter).Any(model => model.DataModel.Parent != null);
        }

        private void ExecuteDisconnectFromModel(object sender, ExecutedRoutedEventArgs e)
        {
            using (undoRedoManager.BeginCompositeCommand())
            {
                // Every model of the selection has its follow object cleared, also those without a
                // parent.
                foreach (var model in ModelsOf(e.Parameter))
                {
                    model.ClearFollowObjectCommand.Execute(null);
                }
            }
        }

        private void CanMergeModels(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentViewModel.EditingEnabled && e.Parameter is MultiModelViewModel multiModel && multiModel.MergeModelsCommand.CanExecute(null);
        }

        /// <summary>
        /// The selected parts go into a new group, made where the first of them is.
        /// </summary>
        private void CanMovePartToNewGroup(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentViewModel.EditingEnabled && documentViewModel.AddToNewGroupCommand.CanExecute(e.Parameter);
        }

        #endregion

        private static void CanExpandOrCollapse(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is IPartParentViewModel;
        }

        /// <summary>
        /// Recurses depth-first through all descendants; children that are not IPartParentViewModel
        /// arrive as null and end that branch.
        /// </summary>
        private static void SetExpanded(IPartParentViewModel node, bool expanded)
        {
            if (node == null)
            {
                return;
            }
            node.IsExpanded = expanded;
            foreach (var child in node.Children)
            {
                SetExpanded(child as IPartParentViewModel, expanded);
            }
        }

        private void CanSelectPartToSplit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentViewModel.EditingEnabled;
        }

        /// <summary>
        /// Parts are split in the base configuration only; elsewhere the user is told so and the
        /// mode stays as it is.
        /// </summary>
        private void ExecuteSelectPartToSplit(object sender, ExecutedRoutedEventArgs e)
        {
            // With a current configuration the warning is shown and the method returns before the
            // mode changes.
            if (documentViewModel.HasCurrentConfiguration)
            {
                notifications.Show(ApplicationLayerResource.MCH_Part_Splitting_Allowed_Base_Configuration, NotificationButtons.OK, NotificationTypes.GenericWarning);
                return;
            }
            manipulateMode.CurrentMode = ManipulateModes.PartSplitting;
        }

        private void CanChangePartSplit(object sender, CanExecuteRoutedEventArgs e)
        {
            // Cancel and execute both need the splitting mode and a chosen part, so they are
            // disabled when either is missing.
            e.CanExecute = manipulateMode.CurrentMode == ManipulateModes.PartSplitting && partSplittingViewportData.CurrentPart != null;
        }

        private void ExecuteCancelPartSplitSelection(object sender, ExecutedRoutedEventArgs e)
        {
            partSplittingViewportData.Reset();
        }

        private void ExecuteExecutePartSplit(object sender, ExecutedRoutedEventArgs e)
        {
            partSplittingViewportData.DoSplit();
            // When the setting is off, the splitting mode stays on after the split.
            if (userSettings.ClosePartSplitterAfterSplit)
            {
                manipulateMode.CurrentMode = ManipulateModes.None;
            }
        }
    }
}
