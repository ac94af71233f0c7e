/*
 * Lets the viewport accept one camera from any of four sources: a camera data model, a one-item
 * node list, a single camera package path on disk, or a single file view model. BeginDrag works
 * out which source arrived and stores it in one of three fields. It also sets the viewport's drop
 * flag, mask, caption and contents. ExecuteDrop reads those fields to choose the target manager
 * call inside a composite undo command, and EndDrag clears them. BeginDrag must therefore run for
 * a drag before ExecuteDrop.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Daldarix.Common.AppFramework;
using Daldarix.Common.DataModel.Clipboard;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.UICommandResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls.DragAndDrop;
using Daldarix.Rendering.ApplicationLayer.CommandHandlers;
using Daldarix.Rendering.ApplicationLayer.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.DragDrop
{
    public class CameraDragDropHandler : IDragDropHandler
    {
        private readonly IContext context;
        private readonly IDragDropTargetManager dragDropTargetManager;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly ViewportViewModel viewportViewModel;
        /// <summary>
        /// Each BeginDrag path sets at most one of these three fields. ExecuteDrop checks the web
        /// file first, then the camera model, and otherwise falls back to the path.
        /// </summary>
        private IWebFileViewModel cameraWebFileBeingDragged;
        private ICameraDataModel cameraBeingDragged;
        private string cameraFileBeingDragged = string.Empty;

        public CameraDragDropHandler(IContext context, IDragDropTargetManager dragDropTargetManager, IUndoRedoManager undoRedoManager, ViewportViewModel viewportViewModel)
        {
            this.context = context;
            this.viewportViewModel = viewportViewModel;
            this.dragDropTargetManager = dragDropTargetManager;
            this.undoRedoManager = undoRedoManager;
        }

        /// <summary>
        /// The typed camera format is accepted at once. A node list is accepted only when it holds
        /// exactly one element and that element is a camera, so a list of two cameras is refused.
        /// </summary>
        public bool CanHandleDataObject(IDataObject dataObject)
        {
            if (dataObject.GetDataPresent(typeof(ICameraDataModel).FullName))
            {
                return true;
            }

            if (dataObject.GetDataPresent("BaseNodeList"))
            {
                var list = dataObject.GetData("BaseNodeList") as IList<IBaseDataModel>;
                if (list != null && list.Count == 1)
                {
                    return list[0] is ICameraDataModel;
                }
            }

            return false;
        }

        public bool CanHandleFile(string file)
        {
            // The decision rests only on the path's extension, through the shared file operations
            // helper; whether the file exists is not checked here.
            return DaldarixFileOperations.ContainsDaldarixCameraPackageFileExtension(file);
        }

        public bool CanHandleFiles(string[] files)
        {
            // The length test runs first, so an empty array or two camera packages both give false
            // before CanHandleFile is called.
            return files.Length == 1 && files.All(CanHandleFile);
        }

        public DragDropEffects BeginDrag(IDataObject dataObject)
        {
            // Clearing the fields first keeps a source from an earlier drag from steering this
            // drag's ExecuteDrop.
            this.cameraBeingDragged = null;
            this.cameraWebFileBeingDragged = null;
            this.cameraFileBeingDragged = null;

            // The viewport is marked as the active target, with the darkening mask, before any
            // source is recognised. This holds even on the paths that end by returning None.
            viewportViewModel.IsActiveDropTarget = true;
            viewportViewModel.ShowDarkeningMask = true;
            if (dataObject.GetDataPresent(typeof(ICameraDataModel).FullName))
            {
                this.cameraBeingDragged =
                    (ICameraDataModel)dataObject.GetData(typeof(ICameraDataModel).FullName);

                this.viewportViewModel.DropInfo = ApplicationLayerResource.CDDH_Use_Camera_DropInfo;
                this.viewportViewModel.DropContents = this.cameraBeingDragged.Name;
                // The typed camera format answers Link; every other accepted source answers Copy.
                return DragDropEffects.Link;
            }

            if (dataObject.GetDataPresent("BaseNodeList"))
            {
                var list = dataObject.GetData("BaseNodeList") as System.Collections.Generic.IList<IBaseDataModel>;
                if (list != null && list.Count > 0)
                {
                    // Only the first element is read. If it is not a camera, the field stays null,
                    // the contents show an empty string, and Copy is still returned.
                    this.cameraBeingDragged = list[0] as ICameraDataModel;

                    this.viewportViewModel.DropInfo = ApplicationLayerResource.CDDH_Use_Camera_DropInfo;
                    this.viewportViewModel.DropContents = this.cameraBeingDragged != null ? this.cameraBeingDragged.Name : string.Empty;
                    return DragDropEffects.Copy;
                }
            }

            // Passing true lets the data object convert formats. The same result is then tried as
            // a path array and as a file view model array.
            var files = dataObject.GetData(DataFormats.FileDrop, true);
            var paths = files as string[];
            if (paths != null && paths.Length == 1)
            {
                this.cameraFileBeingDragged = paths[0];

                this.viewportViewModel.DropInfo = UICommandResource.CameraCommands_Load_Camera_File_Command;
                // Only the file name is shown, for example "C:\data\shot1.pkg" becomes
                // "shot1.pkg"; view models below show their full path instead.
                this.viewportViewModel.DropContents = Path.GetFileName(cameraFileBeingDragged);
                return DragDropEffects.Copy;
            }

            var filevms = files as IFileViewModel[];
            if (filevms != null && filevms.Length == 1)
            {
                this.cameraWebFileBeingDragged = filevms[0] as IWebFileViewModel;
                // A view model that is not a web file makes the cast null, so the downloading
                // check applies to web files only.
                if (cameraWebFileBeingDragged != null && cameraWebFileBeingDragged.IsDownloading)
                {
                    // A web file that is still downloading shows an asset notification and refuses
                    // the drag with None.
                    viewportViewModel.Context.Get<INotifications>().Show(
                        ApplicationLayerResource.PAL_Asset_Download, 
                        NotificationButtons.OK, 
                        NotificationTypes.AssetInformation);
                    return DragDropEffects.None;
                }

                this.viewportViewModel.DropInfo = UICommandResource.CameraCommands_Load_Camera_File_Command;
                // The first view model's full path is shown, even when it is not a web file and
                // the stored web file is null.
                this.viewportViewModel.DropContents = filevms[0].FullPath;
                return DragDropEffects.Copy;
            }

            return DragDropEffects.None;
        }

        public DragDropEffects UpdateDrag(Point point)
        {
            // The pointer position plays no part; every move answers Copy.
            return DragDropEffects.Copy;
        }

        public void ExecuteDrop(DragEventArgs e, Point point)
        {
            // The target manager's work is wrapped in one composite command, so a single undo
            // reverts the whole camera drop.
            using (this.undoRedoManager.BeginCompositeCommand())
            {
                // Local or website camera loading.
                if (this.cameraWebFileBeingDragged != null)
                {
                    this.dragDropTargetManager.DropCameraFile(context, this.cameraWebFileBeingDragged);
                }
                else if (this.cameraBeingDragged == null)
                {
                    // Reached when neither a web file nor a camera model was stored, so the path
                    // string from BeginDrag is passed to the file overload.
                    this.dragDropTargetManager.DropCameraFile(context, this.cameraFileBeingDragged);
                }
                else
                {
                    // A camera model from the typed format or the node list is applied directly
                    // instead of being loaded from a file.
                    this.dragDropTargetManager.DropCamera(context, this.cameraBeingDragged);
                }
            }
        }

        public void EndDrag()
        {
            // All three sources are cleared so a later ExecuteDrop cannot act on this drag's data.
            this.cameraBeingDragged = null;
            this.cameraFileBeingDragged = string.Empty;
            this.cameraWebFileBeingDragged = null;
        }
    }
}
