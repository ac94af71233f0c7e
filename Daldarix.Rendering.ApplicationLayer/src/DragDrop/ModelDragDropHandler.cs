namespace Daldarix.Rendering.ApplicationLayer.DragDrop
{
    using Daldarix.Common.DataModel.Currents;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.Common.Interfaces.Import;
    using Daldarix.Common.Interfaces.Threading;
    using Daldarix.Common.Interfaces.ViewModels;
    using Daldarix.LocalizationResources.ApplicationLayerResources;
    using Daldarix.Presentation.BasicControls.DragAndDrop;
    using Daldarix.Rendering.ApplicationLayer.ViewModels;
    using System;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Provides models DragAndDrop input.
    /// </summary>
    public class ModelDragDropHandler : IDragDropHandler
    {
        private readonly ViewportViewModel viewportViewModel;
        private readonly IDataModelImporter dataModelImporter;
        private readonly IImportDataSourceManager importDataSourceManager;
        private readonly IProjectCurrents projectCurrents;
        private readonly ISlowFrameManager slowFrameManager;

        /// <summary>
        /// Only one of these is set per drag; ExecuteDrop prefers file paths.
        /// </summary>
        private string[] modelFilePaths;
        private IWebFileViewModel[] modelFileViewModels;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ModelDragDropHandler"/> class.
        /// </summary>
        /// <param name="dataModelImporter">Injected parameter to import part to data model hierarchy in 3D scene session.</param>
        /// <param name="projectCurrents">DataModel Currents.</param>
        /// <param name="importDataSourceManager">Import data source manager injected.</param>
        /// <param name="slowFrameManager">The slow frame manager.</param>
        /// <param name="viewportViewModel">The viewport view model that shows the drop information.</param>
        public ModelDragDropHandler(
            ViewportViewModel viewportViewModel,
            IDataModelImporter dataModelImporter,
            IImportDataSourceManager importDataSourceManager,
            IProjectCurrents projectCurrents,
            ISlowFrameManager slowFrameManager)
        {
            this.viewportViewModel = viewportViewModel;
            this.projectCurrents = projectCurrents;
            this.importDataSourceManager = importDataSourceManager;
            this.dataModelImporter = dataModelImporter;
            this.slowFrameManager = slowFrameManager;
        }

        /// <summary>
        /// Determine if given data object is supported.
        /// </summary>
        /// <param name="dataObject">Object to evaluate.</param>
        /// <returns>True if supported.</returns>
        public bool CanHandleDataObject(IDataObject dataObject)
        {
            // no support for model here
            return false;
        }

        /// <inheritdoc/>
        public bool CanHandleFile(string filePath)
        {
            // Support is decided by the import data source manager, not by a fixed list of
            // extensions.
            return importDataSourceManager.FileLoadSupportInfo.SupportsFilePath(filePath);
        }

        /// <inheritdoc/>
        public bool CanHandleFiles(string[] files)
        {
            // All files must be importable; an empty array passes.
            return files.All(CanHandleFile);
        }

        /// <summary>
        /// Test if the DataObject is the thing acting as the target of the drag/drop handler.
        /// </summary>
        /// <param name="dataObject">Object to evaluate.</param>
        /// <returns>IsActiveDrag return value.</returns>
        public DragDropEffects BeginDrag(IDataObject dataObject)
        {
            object objectData = dataObject.GetData(DataFormats.FileDrop, true);
            // A file drop that is neither a path array nor file view models returns None without
            // setting the drop info.
            this.modelFilePaths = objectData as string[];

            if (this.modelFilePaths != null)
            {
                if (this.modelFilePaths.Length == 1)
                {
                    string filePath = this.modelFilePaths[0];
                    this.viewportViewModel.DropInfo = ApplicationLayerResource.MDDH_Load_Model_DropInfo;
                    this.viewportViewModel.DropContents = System.IO.Path.GetFileName(filePath);
                }
                else
                {
                    this.viewportViewModel.DropInfo = ApplicationLayerResource.MDDH_Load_Models_DropInfo;
                    // The count is formatted into the localized text, for example 3 files gives
                    // the plural message with 3.
                    this.viewportViewModel.DropContents = string.Format(ApplicationLayerResource.MDDH_model_files_DropContents, this.modelFilePaths.Length);
                }

                this.viewportViewModel.IsActiveDropTarget = true;

                return DragDropEffects.Link;
            }
            else if (objectData is IFileViewModel[] fileViewModels)
            {
                // Items that are not web files are silently left out, so the count shown can be
                // smaller than the number dragged.
                this.modelFileViewModels = fileViewModels.OfType<IWebFileViewModel>().ToArray();
                // Assets still downloading cannot be imported yet, so the drop is refused.
                if (this.modelFileViewModels.Any(vm => vm.IsDownloading))
                {
                    this.viewportViewModel.Context.Get<global::Daldarix.Common.Interfaces.UI.INotifications>().Show(ApplicationLayerResource.PAL_Asset_Download, global::Daldarix.Common.Interfaces.UI.NotificationButtons.OK, global::Daldarix.Common.Interfaces.UI.NotificationTypes.AssetInformation);
                    return DragDropEffects.None;
                }

                if (this.modelFileViewModels.Length == 1)
                {
                    var fileViewModel = this.modelFileViewModels[0];
                    this.viewportViewModel.DropInfo = ApplicationLayerResource.MDDH_Load_Model_DropInfo;
                    this.viewportViewModel.DropContents = fileViewModel.Label;
                }
                else
                {
                    this.viewportViewModel.DropInfo = ApplicationLayerResource.MDDH_Load_Models_DropInfo;
                    this.viewportViewModel.DropContents = string.Format(ApplicationLayerResource.MDDH_model_files_DropContents, this.modelFileViewModels.Length);
                }

                this.viewportViewModel.IsActiveDropTarget = true;

                return DragDropEffects.Link;
            }

            return DragDropEffects.None;
        }

        /// <summary>
        /// Find pickable object under mouse cursor.
        /// </summary>
        /// <returns>UpdateDrag return value.</returns>
        public DragDropEffects UpdateDrag(Point point)
        {
            // Models are added to the scene, not to a picked part, so the cursor position does not
            // matter.
            return DragDropEffects.Link;
        }

        /// <summary>
        /// Assign part to picked drawControl.
        /// </summary>
        /// <param name="e">DragEvenArgs.  E.OriginalSource will be the FrameworkElement originating the event.</param>
        /// <param name="point">Cursor's current location.</param>
        public void ExecuteDrop(DragEventArgs e, Point point)
        {
            var options = new DataModelImporterOptions
            {
                ProjectCurrents = this.projectCurrents,
                SlowFrameManager = this.slowFrameManager,
            };

            if (modelFilePaths != null)
            {
                // Each path must be absolute; the Uri constructor throws on a relative path.
                options.SourceUris = this.modelFilePaths.Select(x => new System.Uri(x)).ToList();
                this.dataModelImporter.Import(options);
            }
            else if (modelFileViewModels != null)
            {
                this.dataModelImporter.Import(options, modelFileViewModels);
            }
        }

        /// <summary>
        /// Set Drag and Drop to no longer the Active Drop Target.
        /// </summary>
        public void EndDrag()
        {
            // Cleared so a later drag cannot import the files from this one.
            this.modelFilePaths = null;
            this.modelFileViewModels = null;
        }
    }
}
