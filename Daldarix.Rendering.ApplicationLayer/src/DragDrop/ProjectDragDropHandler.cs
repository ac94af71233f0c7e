/*
 * Handles drops of a single file path, a single web file view model, or plain text. BeginDrag
 * records what is being dragged and sets the cursor adorner's label. ExecuteDrop then either opens
 * that item through the document manager or raises DropFile with the text. EndDrag clears the
 * recorded item and hides the adorner. CanHandleDataObject also caches the dragged text in
 * ContentDragData, which ExecuteDrop reads later, so BeginDrag and the capability checks must run
 * before ExecuteDrop.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Daldarix.Common.AppFramework;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources;
using Daldarix.Presentation.BasicControls.DragAndDrop;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Common.Base.Events;

namespace Daldarix.Rendering.ApplicationLayer.DragDrop
{
    public class ProjectDragDropHandler : IDragDropHandler
    {
        private readonly IDocumentManager documentManager;
        private readonly IImportDataSourceManager importDataSourceManager;
        private readonly IMainWindowController mainWindowController;
        private readonly IComposerProductSettings productSettings;        
        /// <summary>
        /// Raised only when no file path or web file was recorded; the dropped text is passed as a
        /// one-element array.
        /// </summary>
        public event EventHandler<RelayedMessageEventArgs> DropFile;
        /// <summary>
        /// Written by CanHandleDataObject and never reset by BeginDrag or EndDrag, so text from an
        /// earlier check is still sent by a later drop that records no file.
        /// </summary>
        private string ContentDragData;

        /// <summary>
        /// At most one of these two fields is set after BeginDrag; ExecuteDrop checks the path
        /// first.
        /// </summary>
        private string filePathBeingDragged;
        private IWebFileViewModel fileBeingDragged;

        public ProjectDragDropHandler(IDocumentManager documentManager, IImportDataSourceManager importDataSourceManager, IMainWindowController mainWindowController, IComposerProductSettings productSettings)
        {
            this.documentManager = documentManager;
            this.productSettings = productSettings;
            this.mainWindowController = mainWindowController; 
            this.importDataSourceManager = importDataSourceManager;
        }

        #region IDragDropHandler Implementation

        public bool CanHandleDataObject(IDataObject dataObject)
        {
            var formats = dataObject.GetFormats();
            // Any data object that offers Text is accepted; the formats check rejects a null or
            // empty format list first.
            if (formats != null && formats.Any() && dataObject.GetDataPresent(DataFormats.Text))
            {
                // The "as" cast gives null for non-string data, yet the method still returns true.
                ContentDragData = (dataObject.GetData(DataFormats.Text)) as string;
                return true;
            }            
            return false;
        }

        public bool CanHandleFile(string filePath)
        {
            // The non-short-circuit "|" means SupportsFilePath is evaluated even when the project
            // package extension already matched.
            return DaldarixFileOperations.ContainsDaldarixProjectPackageFileExtension(filePath) 
                | importDataSourceManager.FileLoadSupportInfo.SupportsFilePath(filePath);
        }

        public bool CanHandleFiles(string[] filePaths)
        {
            // All returns true for an empty array.
            return filePaths.All(CanHandleFile);
        }

        // Provide drag cursor and overlay
        public DragDropEffects BeginDrag(IDataObject dataObject)
        {
            filePathBeingDragged = null;
            fileBeingDragged = null;

            // The "true" argument asks for auto-conversion to the FileDrop format.
            object data = dataObject.GetData(DataFormats.FileDrop, true);

            string[] files = data as string[];
            // Drops of two or more paths skip this branch, fail the IFileViewModel[] cast below,
            // and end in None.
            if (files != null && files.Length == 1)
            {
                filePathBeingDragged = files[0];
                // Importable files are labelled as a new project with the model; every other path
                // gets the open-project label without any further check here.
                if (importDataSourceManager.FileLoadSupportInfo.SupportsFilePath(filePathBeingDragged))
                {
                    mainWindowController.CursorAdorner.Content = LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.PDDH_New_Project_with_Model_Content;
                }
                else
                {
                    mainWindowController.CursorAdorner.Content = LocalizationResources.UICommandResources.UICommandResource.MainCommands_Open_Project_Command;
                }

                return DragDropEffects.Link;
            }            

            IFileViewModel[] modelFiles = data as IFileViewModel[];
            if (modelFiles != null && modelFiles.Length == 1)
            {
                // File view models that are not IWebFileViewModel become null here, which leads to
                // None.
                fileBeingDragged = modelFiles[0] as IWebFileViewModel;
                if (fileBeingDragged != null)
                {
                    // An asset still downloading gets None, but fileBeingDragged stays set, so a
                    // drop that still happens reaches the notification branch in ExecuteDrop.
                    if(fileBeingDragged.IsDownloading)
                    {                        
                        return DragDropEffects.None;
                    }
                    else
                    {
                        string path = fileBeingDragged.FullPath;
                        if (importDataSourceManager.FileLoadSupportInfo.SupportsFilePath(path))
                        {
                            mainWindowController.CursorAdorner.Content = LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.PDDH_New_Project_with_Model_Content;
                        }
                        else
                        {
                            mainWindowController.CursorAdorner.Content = LocalizationResources.UICommandResources.UICommandResource.MainCommands_Open_Project_Command;
                        }
                    }
                    return DragDropEffects.Link; 
                }                
            }

            return DragDropEffects.None;
        }
        
        /// <summary>
        /// Returns Link for every position, even when BeginDrag returned None.
        /// </summary>
        public DragDropEffects UpdateDrag(Point point)
        {
            return DragDropEffects.Link;
        }

        public void ExecuteDrop(DragEventArgs e, Point point)
        {
            if (!string.IsNullOrEmpty(filePathBeingDragged))
            {
                // The path is wrapped in importer options so the document manager treats it as an
                // import.
                var option = new DataModelImporterOptions(filePathBeingDragged);
                 documentManager.OpenFile(option);
            }
            else if (fileBeingDragged != null) 
            {
                // Download state is read again at drop time; if still downloading, a notification
                // appears in the visible viewport's context instead of opening the file.
                if (fileBeingDragged.IsDownloading)
                {
                    var context = mainWindowController.FindVisibleViewportViewContext();
                    context.Get<Common.Interfaces.UI.INotifications>().Show(LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.PAL_Asset_Download, Common.Interfaces.UI.NotificationButtons.Ok, Common.Interfaces.UI.NotificationTypes.AssetInformation);
                }
                else
                {
                    documentManager.OpenFile(fileBeingDragged);
                }
            }
            else if (!string.IsNullOrEmpty(ContentDragData))
            {
                DropFile?.Invoke(this, new RelayedMessageEventArgs(new[] { ContentDragData }));
            }
        }

        /// <summary>
        /// Clears the adorner text before hiding it, so the next BeginDrag starts from an empty
        /// label.
        /// </summary>
        public void EndDrag()
        {
            filePathBeingDragged = null;
            fileBeingDragged = null;
            mainWindowController.CursorAdorner.Content = null;
            mainWindowController.CursorAdorner.Visibility = Visibility.Hidden;
        }

        #endregion
    }
}
