namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.DataModel.Clipboard;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataProvider;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.DataModel.Selections;
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.Common.Interfaces.UI;
    using Daldarix.ObjectPanarchy.Panarchy;
    using Daldarix.Presentation.BasicControls;
    using Daldarix.Rendering.ApplicationLayer.Controllers;
    using Daldarix.Rendering.ApplicationLayer.Contexts;
    using Daldarix.Rendering.ApplicationLayer.ViewModels;
    using Daldarix.UI.Commands;

    using Clipboard = System.Windows.Clipboard;
    using DataFormats = System.Windows.DataFormats;

    /// <summary>
    ///     Provides command event handlers and functions specifically for the <see cref="MainDocument"/> control.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class DocumentEditCommandHandlers : CommandHandlersBase
    {
        /// <summary>
        ///     The main document context.
        /// </summary>
        private readonly IMainDocumentContext documentContext;

        /// <summary>
        ///     One of the main project selection manager.
        /// </summary>
        private readonly IProjectSelection projectSelection;

        /// <summary>
        ///     Copy paste manager
        /// </summary>
        private readonly ICopyPasteManager copyPasteManager;

        /// <summary>
        ///     Clipboard manager
        /// </summary>
        private readonly IClipboardManager clipboardManager;

        /// <summary>
        ///     Manager to delete objects
        /// </summary>
        private readonly IDeletionManager deletionManager;
        
        /// <summary>
        ///     Undo redo manager
        /// </summary>
        private readonly IUndoRedoManager undoRedoManager;

        /// <summary>
        ///     Selecting mode
        /// </summary>
        private readonly ISelectingMode selectingMode;

        /// <summary>
        ///     Data provider.
        /// </summary>
        private readonly IDataProvider dataProvider;

        /// <summary>
        ///     Property indicating if user can edit.
        /// </summary>
        private readonly IInterfaceEditingStateWrite interfaceEditingStateWrite;

        /// <summary>
        ///     Document view model object.
        /// </summary>
        private readonly DocumentViewModel documentViewModel;

        /// <summary>
        ///     The current composite command
        /// </summary>
        private ICompositeCommandHelper currentCompositeCommand;

        /// <summary>
        /// Gets the deletion manager
        /// </summary>
        public IDeletionManager DeletionManager
        {
            get
            {
                return this.deletionManager;
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="DocumentEditCommandHandlers" /> class.
        /// </summary>
        /// <param name="documentContext">The document context.</param>
        /// <param name="copyPasteManager">Copy paste manager</param>
        /// <param name="deletionManager">The deletion manager.</param>
        /// <param name="undoRedoManager">The undo redo manager.</param>
        /// <param name="projectSelection">One of the main project selection manager.</param>
        /// <param name="selectingMode">The selecting mode.</param>
        /// <param name="dataProvider">The data Provider.</param>
        /// <param name="clipboardManager">Selection Clipboard Export</param>
        /// <param name="documentViewModel">Document view model object</param>
        /// <param name="interfaceEditingStateWrite">Property indicating if user can edit</param>
        public DocumentEditCommandHandlers(
            IMainDocumentContext documentContext, 
            ICopyPasteManager copyPasteManager,
            IDeletionManager deletionManager, 
            IUndoRedoManager undoRedoManager, 
            IProjectSelection projectSelection, 
            ISelectingMode selectingMode, 
            IDataProvider dataProvider,
            IClipboardManager clipboardManager,
            DocumentViewModel documentViewModel,
            IInterfaceEditingStateWrite interfaceEditingStateWrite)

        {
            this.documentContext = documentContext;
            this.interfaceEditingStateWrite = interfaceEditingStateWrite;
            this.documentViewModel = documentViewModel;
            this.clipboardManager = clipboardManager;
            this.dataProvider = dataProvider;
            this.selectingMode = selectingMode;
            this.projectSelection = projectSelection;
            this.copyPasteManager = copyPasteManager;
            this.deletionManager  = deletionManager;
            this.undoRedoManager = undoRedoManager;
            this.commandBindings.Add(new CommandBinding(ApplicationCommands.Copy, this.ExecuteCopy, this.CanExecuteCopy));
            this.commandBindings.Add(new CommandBinding(ApplicationCommands.Paste, this.ExecutePaste, this.CanExecutePaste));
            this.commandBindings.Add(new CommandBinding(ApplicationCommands.Delete, this.ExecuteDelete, this.CanExecuteDelete));
            // Duplicate reuses the Copy availability check; whether pasting is possible is tested
            // inside ExecuteDublicate.
            this.commandBindings.Add(new CommandBinding(MainCommands.Duplicate, this.ExecuteDublicate, this.CanExecuteCopy));
            this.commandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, this.ExecuteSelectAll, this.CanExecuteSelectAll));
            this.commandBindings.Add(new CommandBinding(BasicCommands.DeselectAll, this.ExecuteDeselectAll, this.CanExecuteDeselectAll));
            this.commandBindings.Add(new CommandBinding(ApplicationCommands.Undo, this.ExecuteUndo, this.CanExecuteUndo));
            this.commandBindings.Add(new CommandBinding(ApplicationCommands.Redo, this.ExecuteRedo, this.CanExecuteRedo));
            this.commandBindings.Add(new CommandBinding(BasicCommands.BeganEditingCommand, this.ControlBeganEditing));
            this.commandBindings.Add(new CommandBinding(BasicCommands.EndedEditingCommand, this.ControlEndedEditing));
            // Copy settings has no CanExecute handler, so WPF treats it as always available;
            // ExecuteSpecialCopy does nothing when no copy manager is registered.
            this.commandBindings.Add(new CommandBinding(BasicCommands.CopySettings, this.ExecuteSpecialCopy));
            this.commandBindings.Add(new CommandBinding(BasicCommands.PasteSettings, this.ExecuteSpecialPaste, this.CanExecuteSpecialPaste));  
        }

        /// <summary>
        ///     Attaches the event handlers to the specified element.
        /// </summary>
        /// <param name="element">The element to attach to.</param>
        public void AttachEventHandlers(FrameworkElement element)
        {
            // These routed-event handlers do the same as the began and ended editing commands, for
            // controls that raise events rather than commands; every attach should be matched by
            // DetachEventHandlers on the same element.
            ControlEvents.AddBeganEditingHandler(element, this.HandleBeganEditing);
            ControlEvents.AddEndedEditingHandler(element, this.HandleEndedEditing);
        }

        /// <summary>
        ///     Detaches the event handlers from the specified element.
        /// </summary>
        /// <param name="element">The element to detach from.</param>
        public void DetachEventHandlers(FrameworkElement element)
        {
            ControlEvents.RemoveBeganEditingHandler(element, this.HandleBeganEditing);
            ControlEvents.RemoveEndedEditingHandler(element, this.HandleEndedEditing);
        }

        #region CommandHandlers

        /// <summary>
        ///     Checks if the Copy command can be executed.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        private void CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.documentViewModel.EditingEnabled && this.copyPasteManager.CanCopySelectedToClipboard();
        }

        /// <summary>
        ///     Executes the Copy command.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        private void ExecuteCopy(object sender, ExecutedRoutedEventArgs e)
        {
            // The copy-paste manager keeps its own copy for pasting, and the clipboard manager
            // also exports the selection to the system clipboard.
            this.copyPasteManager.CopySelectedToClipboard();

            // Export to clipboard
            this.clipboardManager.CopyDataModelsToClipboard(new List<IBaseDataModel>(this.projectSelection.Selection));
        }

        /// <summary>
        /// Duplicate current selected items.
        /// </summary>
        /// <param name="sender">send</param>
        /// <param name="e">Run-time property</param>
        private void ExecuteDublicate(object sender, ExecutedRoutedEventArgs e)
        {
            // Duplicate is copy followed by paste onto the selection; the same copy steps as
            // ExecuteCopy fill both the copy-paste manager and the system clipboard.
            this.copyPasteManager.CopySelectedToClipboard();

            // Export to clipboard
            this.clipboardManager.CopyDataModelsToClipboard(new List<IBaseDataModel>(this.projectSelection.Selection));

            // Paste is checked again here because this command shares CanExecuteCopy, which tests
            // only copying; when paste is not possible the copy still happens and only a log entry
            // is written.
            if (this.documentViewModel.EditingEnabled && this.copyPasteManager.CanPasteClipboardToSelected())
            {
                this.copyPasteManager.PasteClipboardToSelected();
            }
            else
            {
                Log.Info("Copied but cant paste- Paste canexcute false");
            }
            // The system clipboard is cleared after duplicating, so a duplicate leaves nothing on
            // it even though the data was exported just above.
            Clipboard.Clear();
        }

        /// <summary>
        ///     Checks if the Paste command can be executed.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        private void CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.documentViewModel.EditingEnabled && this.copyPasteManager.CanPasteClipboardToSelected();
        }

        /// <summary>
        ///     Executes the Paste command.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        private void ExecutePaste(object sender, ExecutedRoutedEventArgs e)
        {
            this.copyPasteManager.PasteClipboardToSelected();
        }

        /// <summary>
        ///     Override method to check if delete command triggering is appropriate.
        /// </summary>
        /// <param name="sender">Object that triggering the delete event</param>
        /// <param name="e">Event data while triggering the event</param>
        private void CanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.documentViewModel.EditingEnabled && this.copyPasteManager.CanDeleteSelected();
        }

        /// <summary>
        /// On Executing delete command removes selected object using <see cref="DeletionManager"/> and clipboard data.
        /// </summary>
        /// <param name="sender">Object on which delete operation has to be done</param>
        /// <param name="e">Delete command event arguments</param>
        public void ExecuteDelete(object sender, ExecutedRoutedEventArgs e)
        {
            // A parameter that is a sequence of strings marks a delete meant for another handler;
            // leaving Handled false lets the routed command continue to other bindings instead of
            // running the data-model deletion here.
            if (e != null && e.Parameter is IEnumerable<string>)
            {
                // in this case no custom command will be run
                e.Handled = false;
                return;
            }

            // Modes other than the four listed fall through the switch without deleting anything.
            switch (this.selectingMode.CurrentMode)
            {
                case SelectingModes.Model:
                case SelectingModes.Part:
                case SelectingModes.PartGroup:
                    this.deletionManager.DeleteSelected();
                    break;

                case SelectingModes.Material:
                    // In Group mode everything selected that is not a part instance is deleted as
                    // is, while each selected part instance contributes only its Material; the
                    // part instance itself is not in the deleted set.
                    IEnumerable<IBaseDataModel> instancesFromGroup = this.projectSelection.Where(selected => !(selected is IPartInstanceDataModel));
                    // Part instances with no Material are dropped here, so a selection of only
                    // such instances leaves nothing from them to delete.
                    IEnumerable<IBaseDataModel> partInstanceDataModels = this.projectSelection.Where(selected => selected is IPartInstanceDataModel).Where(selected => ((IPartInstanceDataModel)selected).Material != null)
                        .Select(selected => ((IPartInstanceDataModel)selected).Material);
                    // Union already removes duplicates, so the same material reached through
                    // several part instances, or selected directly as well, appears only once.
                    IEnumerable<IBaseDataModel> objectsForDelete = instancesFromGroup.Union(partInstanceDataModels).Distinct();

                    // If the material held on the material clipboard is about to be deleted, that
                    // clipboard is emptied first, so a later paste cannot refer to a deleted
                    // material.
                    if (this.clipboardManager.GetMaterialFromClipboard() != null && objectsForDelete.Contains(this.clipboardManager.GetMaterialFromClipboard()))
                    {
                        this.clipboardManager.CopyMaterialToClipboard(null);
                    }

                    // The deleted set is the lazy query built above, so it is evaluated again from
                    // the selection at this point.
                    this.deletionManager.Delete(objectsForDelete, false);
                    break;
            }
        }
        /// <summary>
        ///     Executes the Special Copy Command.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        private void ExecuteSpecialCopy(object sender, ExecutedRoutedEventArgs e)
        {
            // The copy manager is looked up on every call and may be absent from the document
            // context, hence the null-conditional call.
            var copyManager = this.documentContext.Get<EasyDataModelCopyManager>();

            copyManager?.CopySelectedObject();
        }

        /// <summary>
        ///     Executes the Special Paste Command.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        private void ExecuteSpecialPaste(object sender, ExecutedRoutedEventArgs e)
        {
            var copyManager = this.documentContext.Get<EasyDataModelCopyManager>();
            copyManager?.PasteObject();
        }

        /// <summary>
        ///     Checks if the Special Paste Command can be executed.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        private void CanExecuteSpecialPaste(object sender, CanExecuteRoutedEventArgs e)
        {
            var copyManager = this.documentContext.Get<EasyDataModelCopyManager>();
            // Without a registered copy manager Paste settings is disabled rather than failing.
            e.CanExecute = copyManager != null && copyManager.CanPaste();
        }

        /// <summary>
        ///     Checks if the SelectAll command can be executed.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        private void CanExecuteSelectAll(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.documentViewModel.EditingEnabled;
        }

        /// <summary>
        ///     Executes the SelectAll command.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        private void ExecuteSelectAll(object sender, ExecutedRoutedEventArgs e)
        {
            // Select all replaces the selection with every matching object in every world of the
            // project; in Mesh mode these are the models of each model set.
            if (this.selectingMode.CurrentMode == SelectingModes.Model)
            {
                // The world and model set are carried in anonymous objects but never used; only
                // the final model or part reaches the selection.
                IEnumerable<IModelInstanceDataModel> selectedInstances = this.dataProvider.Project.Worlds
                .SelectMany(world => world.ModelSets, (world, modelSet) => new
                {
                    world,
                    modelSet
                })
                .SelectMany(a => a.modelSet.Models, (a, model) => model);
                this.projectSelection.Selection = new List<IBaseDataModel>(selectedInstances);
            }
            else if (this.selectingMode.CurrentMode == SelectingModes.PartGroup)
            {
                // In NURBMS mode only parts with no InventoryPart are selected, and in NURBS mode
                // only parts that have one, so the two modes split the parts between them.
                IEnumerable<IPartInstanceDataModel> selectedInstances = this.dataProvider.Project.Worlds
                .SelectMany(world => world.ModelSets, (world, modelSet) => new
                {
                    world,
                    modelSet
                })
                .SelectMany(a => a.modelSet.Models, (a, model) => new
                {
                    a,
                    model
                })
                .SelectMany(a => a.model.Parts, (a, part) => new
                {
                    a,
                    part
                })
                .Where(a => a.part.InventoryPart == null)
                .Select(a => a.part);
                this.projectSelection.Selection = new List<IBaseDataModel>(selectedInstances);
            }
            else if (this.selectingMode.CurrentMode == SelectingModes.Part)
            {
                IEnumerable<IPartInstanceDataModel> selectedInstances = this.dataProvider.Project.Worlds
                .SelectMany(world => world.ModelSets, (world, modelSet) => new
                {
                    world,
                    modelSet
                })
                .SelectMany(a => a.modelSet.Models, (a, model) => new
                {
                    a,
                    model
                })
                .SelectMany(a => a.model.Parts, (a, part) => new
                {
                    a,
                    part
                })
                .Where(a => a.part.InventoryPart != null)
                .Select(a => a.part);
                this.projectSelection.Selection = new List<IBaseDataModel>(selectedInstances);
            }
            else if (this.selectingMode.CurrentMode == SelectingModes.Material)
            {
                // In Group mode every part of every model is selected, whatever its InventoryPart.
                IEnumerable<IPartInstanceDataModel> selectedInstances = this.dataProvider.Project.Worlds
                .SelectMany(world => world.ModelSets, (world, modelSet) => new
                {
                    world,
                    modelSet
                })
                .SelectMany(a => a.modelSet.Models, (a, model) => new
                {
                    a,
                    model
                })
                .SelectMany(a => a.model.Parts, (a, part) => part);
                this.projectSelection.Selection = new List<IBaseDataModel>(selectedInstances);
            }
        }

        /// <summary>
        ///     Checks if the DeselectAll command can be executed.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        private void CanExecuteDeselectAll(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.documentViewModel.EditingEnabled;
        }

        /// <summary>
        ///     Executes the DeselectAll command.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        private void ExecuteDeselectAll(object sender, ExecutedRoutedEventArgs e)
        {
            // Other selecting modes leave the selection unchanged.
            if (this.selectingMode.CurrentMode == SelectingModes.Model || 
                this.selectingMode.CurrentMode == SelectingModes.Part ||
                this.selectingMode.CurrentMode == SelectingModes.PartGroup ||
                this.selectingMode.CurrentMode == SelectingModes.Material)
            {
                // Deselect all assigns a new empty list rather than null.
                IList<IBaseDataModel> selectedInstances = new List<IBaseDataModel>();

                this.projectSelection.Selection = selectedInstances;
            }
        }

        /// <summary>
        ///     Checks if the Undo command can be executed.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        private void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.documentViewModel.EditingEnabled && this.undoRedoManager.CanUndo();
        }

        /// <summary>
        ///     Executes the Undo command.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        private void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
        {
            this.undoRedoManager.Undo();
        }

        /// <summary>
        ///     Checks if the Redo command can be executed.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        private void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.documentViewModel.EditingEnabled && this.undoRedoManager.CanRedo();
        }

        /// <summary>
        ///     Executes the Redo command. 
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        private void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
        {
            this.undoRedoManager.Redo();
        }

        /// <summary>
        ///     Determines whether this document is the editor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>Always true.</returns>
        /// <remarks>
        ///     The sender can only be used to determine if an editing action was triggered in the modelling
        ///     viewport, paint material editor or the instance editor since these control events were
        ///     intended to notify whether the generic float control is being used for editing.  But this
        ///     handler is only interested in whether a document is doing editing so we just
        ///     ignore the sender.
        /// </remarks>
        private bool IsDocumentEditor(object sender)
        {
            // The sender is ignored, so every began and ended editing signal is treated as
            // document editing and the early returns below never happen.
            return true;
        }

        /// <summary>
        ///     Signals that the Document began editing.
        /// </summary>
        /// <param name="sender">Indicates the source of the event.</param>
        /// <param name="e">Event args for the items replaced.</param>
        private void ControlBeganEditing(object sender, ExecutedRoutedEventArgs e)
        {
            //// Control events are used by the generic float control to indicate that it is being edited.
            //// Add a sender check to see if this is editing mode or not since these control events
            //// can be two or more ways - control being edited or document being edited.
            if (!this.IsDocumentEditor(sender))
            {
                return;
            }

            // The undo/redo manager is fetched from the document context and cast to IChanger
            // rather than using the injected field; the cast throws if that instance does not
            // implement IChanger.
            var undoRedoManager = this.documentContext.Get<IUndoRedoManager>();
            // Changes made until the matching ended editing signal are gathered into this
            // composite command, so one undo reverts the whole continuous edit such as a drag.
            this.currentCompositeCommand = ((IChanger)undoRedoManager).BeginCompositeCommand();
            // IsEditing stays true until the composite command is closed or fails to close.
            this.interfaceEditingStateWrite.IsEditing = true;
        }

        /// <summary>
        ///     Signals that the Document has completed editing.
        /// </summary>
        /// <param name="sender">Indicates the source of the event.</param>
        /// <param name="e">Event args for the items replaced.</param>
        private void ControlEndedEditing(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                //// Control events are used by the generic float control to indicate that it is being edited.
                //// Add a sender check to see if this is editing mode or not since these control events
                //// can be two or more ways - control being edited or document being edited.
                if (!this.IsDocumentEditor(sender))
                {
                    return;
                }

                // An ended signal without an open composite command is ignored, so repeated or
                // unmatched ended signals do nothing.
                if (this.currentCompositeCommand != null)
                {
                    var undoRedoManager = this.documentContext.Get<IUndoRedoManager>();
                    ((IChanger)undoRedoManager).EndCompositeCommand(this.currentCompositeCommand);
                    // The field is cleared so the same composite command cannot be ended twice.
                    this.currentCompositeCommand = null;
                    this.interfaceEditingStateWrite.IsEditing = false;
                }
            }
            catch (Exception ex)
            {
                // On failure the state is still reset, so the next began editing starts a new
                // composite command and the interface no longer reports editing.
                this.currentCompositeCommand = null;
                this.interfaceEditingStateWrite.IsEditing = false;
                Log.Error("Failed to properly end the previous (composite) command.  Undo/Redo stack may be lost.  Exception: " + ex.Message);
            }
        }

        /// <summary>
        ///     Signals that the Document began editing.
        /// </summary>
        /// <param name="sender">Indicates the source of the event.</param>
        /// <param name="e">Event args for the items replaced.</param>
        private void HandleBeganEditing(object sender, RoutedEventArgs e)
        {
            //// Control events are used by the generic float control to indicate that it is being edited.
            //// Add a sender check to see if this is editing mode or not since these control events
            //// can be two or more ways - control being edited or document being edited.
            if (!this.IsDocumentEditor(sender))
            {
                return;
            }

            var undoRedoManager = this.documentContext.Get<IUndoRedoManager>();
            this.currentCompositeCommand = ((IChanger)undoRedoManager).BeginCompositeCommand();
            this.interfaceEditingStateWrite.IsEditing = true;
        }

        /// <summary>
        ///     Signals that the Document has completed editing.
        /// </summary>
        /// <param name="sender">Indicates the source of the event.</param>
        /// <param name="e">Event args for the items replaced.</param>
        private void HandleEndedEditing(object sender, RoutedEventArgs e)
        {
            //// Control events are used by the generic float control to indicate that it is being edited.
            //// Add a sender check to see if this is editing mode or not since these control events
            //// can be two or more ways - control being edited or document being edited.
            if (!this.IsDocumentEditor(sender))
            {
                return;
            }

            // Unlike ControlEndedEditing, this path does not check for null, does not catch
            // exceptions and does not clear currentCompositeCommand, so the stored value is passed
            // on as is.
            var undoRedoManager = this.documentContext.Get<IUndoRedoManager>();
            ((IChanger)undoRedoManager).EndCompositeCommand(this.currentCompositeCommand);
            this.interfaceEditingStateWrite.IsEditing = false;
        }

        #endregion CommandHandlers
    }
}
