/*
 * Applies environment content dropped on the viewport. The source can be a background data model,
 * a backplate data model, a local file path, or a single web file view model. BeginDrag records
 * which one arrived in one of four fields, and returns Link unless a web file is still
 * downloading. UpdateDrag rewrites the caption on each move from that field and the Alt key.
 * ExecuteDrop acts on the first field set, either through the environment manager or by assigning
 * a model to the document. EndDrag clears all four fields.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.ContextMenuResources;
using Daldarix.Presentation.BasicControls.DragAndDrop;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.DragDrop
{
    /// <summary>
    ///     Handles the dragging and dropping of backgrounds, backplates
    ///     and environment image files.
    /// </summary>
    public class EnvironmentDragDropHandler : IDragDropHandler
    {
        /// <summary>
        /// Held in lowercase with the dot, matching the lowercased result of Path.GetExtension in
        /// CanHandleFile.
        /// </summary>
        private readonly List<string> allowedExtensions = new List<string> { ".hdr", ".exr" };
        /// <summary>
        /// Because BeginDrag uses an if/else chain, at most one of these four fields is set per
        /// drag.
        /// </summary>
        private string filePath;
        private IWebFileViewModel backgroundFile;
        private IBackgroundDataModel background;
        private IBackgroundPlateDataModel backgroundPlate;
        private readonly ViewportViewModel viewportViewModel;
        private readonly IEnvironmentManager environmentManager;

        /// <summary>
        ///     Creates a drag/drop handler tied to a viewport and
        ///     an environment manager.
        /// </summary>
        public EnvironmentDragDropHandler(ViewportViewModel viewportViewModel, IEnvironmentManager environmentManager)
        {
            this.viewportViewModel = viewportViewModel;
            this.environmentManager = environmentManager;
        }

        /// <summary>
        ///     Checks if the handler recognizes the data being dragged
        ///     as a valid background or backplate to apply.
        /// </summary>
        public bool CanHandleDataObject(IDataObject dataObject)
        {
            if (dataObject.GetDataPresent(typeof(IBackgroundDataModel).FullName))
            {
                // With the background format present, the string stored under the backplate format
                // is read. The drag is accepted when there is no such string, or when the string
                // names an existing .hdr or .exr file.
                var file = dataObject.GetData(typeof(IBackgroundPlateDataModel).FullName) as string;
                if (file == null)
                {
                    // A single IBaseDataModel file is being dragged
                    return true;
                }

                if (this.CanHandleFile(file) && File.Exists(file))
                {
                    // We are dragging in a property editor entry
                    return true;
                }
            }

            if (dataObject.GetDataPresent(typeof(IBackgroundPlateDataModel).FullName))
            {
                // We are dragging in a property editor entry
                var file = dataObject.GetData(typeof(IBackgroundPlateDataModel).FullName) as string;
                // The backplate format alone is accepted only when it carries a string path with
                // an allowed extension that exists on disk.
                if (file != null && this.CanHandleFile(file) && File.Exists(file))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Checks if the handler can handle a particular filename.
        /// </summary>
        public bool CanHandleFile(string file)
        {
            // For example, "sky.EXR" gives ".EXR", which is lowered to ".exr" and accepted. "sky"
            // gives an empty extension and is refused.
            var ext = Path.GetExtension(file);
            if (!string.IsNullOrEmpty(ext))
            {
                var lower = ext.ToLowerInvariant();
                if (this.allowedExtensions.Contains(lower))
                {
                    return true;
                }
            }

            return false;
        }

        public bool CanHandleFiles(string[] files)
        {
            // Multiple-file drops are refused outright.
            return false;
        }

        /// <summary>
        ///     Lets the handler act on a drag entering the control
        /// </summary>
        public DragDropEffects BeginDrag(IDataObject dataObject)
        {
            // Clearing every field first keeps a previous drag's source from being reused by
            // ExecuteDrop.
            this.filePath = null;
            this.background = null;
            this.backgroundPlate = null;
            this.backgroundFile = null;

            if (dataObject.GetDataPresent(typeof(IBackgroundDataModel).FullName))
            {
                // The as cast yields null for an object of another type, and then the drop
                // contents are left unchanged.
                this.background =
                    dataObject.GetData(typeof(IBackgroundDataModel).FullName, true) as
                        IBackgroundDataModel;

                if (this.background != null)
                {
                    this.viewportViewModel.DropContents = this.background.Name;
                }
            }
            else if (dataObject.GetDataPresent(typeof(IBackgroundPlateDataModel).FullName))
            {
                this.backgroundPlate =
                    dataObject.GetData(typeof(IBackgroundPlateDataModel).FullName, true) as
                        IBackgroundPlateDataModel;

                if (this.backgroundPlate != null)
                {
                    this.viewportViewModel.DropContents = this.backgroundPlate.Name;
                }
            }
            else
            {
                // Reached only when neither model format is present. The file data is fetched with
                // conversion and then tried as paths and as view models.
                var files = dataObject.GetData(DataFormats.FileDrop, true);
                var paths = files as string[];
                if (paths != null && paths.Length > 0)
                {
                    // Only the first path is used, so dropping three files loads the first and
                    // ignores the others.
                    this.filePath = paths[0];
                    this.viewportViewModel.DropContents = Path.GetFileName(this.filePath);
                }
                else
                {
                    var filevms = files as IFileViewModel[];
                    if (filevms != null && filevms.Length == 1)
                    {
                        this.backgroundFile = filevms[0] as IWebFileViewModel;
                        // A view model that is not a web file makes backgroundFile null, and then
                        // the download state is not checked.
                        if (backgroundFile != null && backgroundFile.IsDownloading)
                        {
                            // Returning here skips the target flag, mask and caption set below, so
                            // a downloading file leaves the viewport unmarked.
                            viewportViewModel.Context.Get<INotifications>().Show(
                                ApplicationLayerResource.PAL_Asset_Download,
                                NotificationButtons.OK,
                                NotificationTypes.AssetInformation);
                            return DragDropEffects.None;
                        }

                        // The parsing name is shown even when the view model is not a web file and
                        // backgroundFile stayed null.
                        this.viewportViewModel.DropContents = filevms[0].ParsingName;
                    }
                }
            }

            // Every path that does not return early reaches this point, including one where
            // nothing was recognised, and all of them answer Link.
            this.viewportViewModel.IsActiveDropTarget = true;
            this.viewportViewModel.ShowDarkeningMask = true;
            this.viewportViewModel.DropInfo = ApplicationLayerResource.EDDH_Load_Environment_DropInfo;
            return DragDropEffects.Link;
        }

        /// <summary>
        ///     Lets the handler act on a drag moving over the control
        /// </summary>
        public DragDropEffects UpdateDrag(Point point)
        {
            if (this.backgroundFile != null)
            {
                // The nullable flag must be true to show the use caption; null and false both show
                // the download caption.
                this.viewportViewModel.DropInfo = this.backgroundFile.IsDownloaded.HasValue && this.backgroundFile.IsDownloaded.Value
                    ? ApplicationLayerResource.EDDH_Use_Environment_DropInfo
                    : ApplicationLayerResource.EDDH_Download_Environment_DropInfo;
            }
            else if (this.filePath != null)
            {
                // The modifier keys are read on every move, so pressing or releasing Alt mid-drag
                // switches between the load caption and the new-environment caption.
                if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                {
                    this.viewportViewModel.DropInfo = ApplicationLayerResource.EDDH_Load_Environment_DropInfo;
                }
                else
                {
                    this.viewportViewModel.DropInfo = ContextMenuResource.VCM_New_Environment_Header;
                }
            }
            else if (this.background != null)
            {
                this.viewportViewModel.DropInfo = ApplicationLayerResource.EDDH_Use_Environment_DropInfo;
            }
            else if (this.backgroundPlate != null)
            {
                this.viewportViewModel.DropInfo = ApplicationLayerResource.EDDH_Use_Backplate_DropInfo;
            }

            // Every effect is offered on each move, whatever the source.
            return DragDropEffects.All;
        }

        /// <summary>
        ///     Lets the handler act on a drop onto the control
        /// </summary>
        public void ExecuteDrop(DragEventArgs e, Point point)
        {
            // A web file is loaded only when its local copy exists. Otherwise filePath is null,
            // the models are null, and the drop does nothing.
            if ((this.backgroundFile != null) && File.Exists(backgroundFile.FullLocalPath))
            {
                environmentManager.LoadEnvironment(backgroundFile);
                return;
            }

            if (this.filePath != null)
            {
                // Alt is read again at drop time rather than taken from UpdateDrag. The load path
                // also requires the file to exist.
                if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                {
                    if (File.Exists(this.filePath))
                    {
                        environmentManager.LoadEnvironment(this.filePath);
                    }
                }
                else
                {
                    // No existence check is made on this path. The flag passed is true only when
                    // the document's current tab is the scene tab.
                    environmentManager.NewEnvironment(this.filePath, this.viewportViewModel.Document.CurrentTab == DocumentViewTabs.SceneTab);
                }
            }
            else
            {
                if (this.background != null)
                {
                    // Models are assigned straight to the document, bypassing the environment
                    // manager; background is checked before backplate.
                    this.viewportViewModel.Document.CurrentEnvironmentDataModel = this.background;
                    return;
                }

                if (this.backgroundPlate != null)
                {
                    this.viewportViewModel.Document.CurrentBackplateDataModel = this.backgroundPlate;
                    return;
                }
            }
        }

        public void EndDrag()
        {
            // Clearing all four fields ends the drag, so a later drop cannot reuse them.
            this.filePath = null;
            this.background = null;
            this.backgroundPlate = null;
            this.backgroundFile = null;
        }
    }
}
