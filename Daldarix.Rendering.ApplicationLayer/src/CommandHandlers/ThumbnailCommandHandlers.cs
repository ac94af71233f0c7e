/*
 * Connects four thumbnail commands to handlers that queue thumbnail rebuilds on view models of the
 * current document. The constructor registers each command in the base class's commandBindings,
 * pairing an execute handler with a can-execute check. The first two commands share one check.
 * Every check needs the live-thumbnail user setting and editing to be enabled, and two of the
 * three checks also need live updates not to be paused. Each execute handler calls
 * QueueRebuildThumbnail(true) on the view models it targets.
 */
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.System;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.UI.Commands;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    public class ThumbnailCommandHandlers : CommandHandlersBase
    {
        /// <summary>
        /// The document whose selection and collections are read by both the checks and the rebuild
        /// loops.
        /// </summary>
        private readonly Daldarix.Rendering.ApplicationLayer.ViewModels.DocumentViewModel documentViewModel;
        /// <summary>
        /// Supplies EnableLiveThumbnailUpdate, which every can-execute check requires.
        /// </summary>
        private readonly IUserSettings userSettings;

        public ThumbnailCommandHandlers(DocumentViewModel documentViewModel, IUserSettings userSettings)
        {
            this.documentViewModel = documentViewModel;
            this.userSettings = userSettings;
            // BuildAllDocumentThumbnails uses the selection-based check, so it is enabled only
            // while something is selected, even though its handler ignores the selection.
            commandBindings.Add(new CommandBinding(ThumbnailCommands.BuildThumbnail, ExecuteThumbnails, CanExecuteThumbnails));
            commandBindings.Add(new CommandBinding(ThumbnailCommands.BuildAllDocumentThumbnails, ExecuteBuildAllThumbnails, CanExecuteThumbnails));
            commandBindings.Add(new CommandBinding(ThumbnailCommands.BuildAllModelAndPartsThumbnails, ExecuteBuildAllModelAndPartsThumbnails, CanExecuteBuildAllModelAndPartsThumbnails));
            commandBindings.Add(new CommandBinding(ThumbnailCommands.BuildAllMaterialThumbnails, ExecuteBuildAllMaterialThumbnails, CanExecuteBuildAllMaterialThumbnails));
        }

        private void CanExecuteThumbnails(object sender, CanExecuteRoutedEventArgs e)
        {
            // A null selection disables the command, so ExecuteThumbnails never has to handle one.
            e.CanExecute = userSettings.EnableLiveThumbnailUpdate && documentViewModel.EditingEnabled && documentViewModel.SelectionViewModel != null && !documentViewModel.PauseLiveThumbnailUpdate;
        }

        private void ExecuteThumbnails(object sender, ExecutedRoutedEventArgs e)
        {
            // A single data-model selection is tried first. If the selection matches neither
            // interface, nothing is queued.
            if (documentViewModel.SelectionViewModel is IBaseDataModelViewModel baseDataModelViewModel)
            {
                baseDataModelViewModel.QueueRebuildThumbnail(true);
            }
            else if (documentViewModel.SelectionViewModel is IMultiDataModelViewModel multiDataModelViewModel)
            {
                foreach (var viewModel in multiDataModelViewModel.BaseViewModels)
                {
                    viewModel.QueueRebuildThumbnail(true);
                }
            }
        }

        /// <summary>
        /// Queues rebuilds in this order: background plates, cameras, environments, materials,
        /// decals, then models. Each element is cast to a concrete view model type, and an element
        /// of another type throws InvalidCastException, which stops the remaining queuing.
        /// </summary>
        private void ExecuteBuildAllThumbnails(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var bgPlateViewModel in documentViewModel.BackgroundPlates)
            {
                ((BackgroundPlateViewModel)bgPlateViewModel).QueueRebuildThumbnail(true);
            }
            foreach (var cameraViewModel in documentViewModel.Cameras)
            {
                ((CameraViewModel) cameraViewModel).QueueRebuildThumbnail(true);
            }
            foreach (var environmentViewModel in documentViewModel.Environments)
            {
                ((BackgroundViewModel) environmentViewModel).QueueRebuildThumbnail(true);
            }
            foreach (var materialViewModel in documentViewModel.Materials)
            {
                ((BaseMaterialViewModel) materialViewModel).QueueRebuildThumbnail(true);
            }
            foreach (var decalViewModel in documentViewModel.Decals)
            {
                ((DecalViewModel)decalViewModel).QueueRebuildThumbnail(true);
            }
            foreach (var modelViewModel in documentViewModel.AllModels)
            {
                ((ModelViewModel)modelViewModel).QueueRebuildThumbnail(true);
            }
        }

        private void CanExecuteBuildAllModelAndPartsThumbnails(object sender, CanExecuteRoutedEventArgs e)
        {
            // AllModels is null-checked before Count is read, and an empty model list also
            // disables the command.
            e.CanExecute = userSettings.EnableLiveThumbnailUpdate && documentViewModel.EditingEnabled && documentViewModel.AllModels != null && documentViewModel.AllModels.Count > 0 && !documentViewModel.PauseLiveThumbnailUpdate;
        }

        private void ExecuteBuildAllModelAndPartsThumbnails(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var modelViewModel in documentViewModel.AllModels)
            {
                ((ModelViewModel)modelViewModel).QueueRebuildThumbnail(true);
            }
        }

        private void CanExecuteBuildAllMaterialThumbnails(object sender, CanExecuteRoutedEventArgs e)
        {
            // Unlike the other checks, this one does not look at PauseLiveThumbnailUpdate. It is
            // enabled by the palette having items, while the handler iterates the document's
            // Materials and Decals.
            e.CanExecute = userSettings.EnableLiveThumbnailUpdate && documentViewModel.EditingEnabled && documentViewModel.MaterialsPaletteViewModel != null && documentViewModel.MaterialsPaletteViewModel.HasItems;
        }

        private void ExecuteBuildAllMaterialThumbnails(object sender, ExecutedRoutedEventArgs e)
        {
            // Queues materials before decals, the same order as in ExecuteBuildAllThumbnails.
            foreach (var materialViewModel in documentViewModel.Materials)
            {
                ((BaseMaterialViewModel) materialViewModel).QueueRebuildThumbnail(true);
            }
            foreach (var decalViewModel in documentViewModel.Decals)
            {
                ((DecalViewModel)decalViewModel).QueueRebuildThumbnail(true);
            }
        }
    }
}
