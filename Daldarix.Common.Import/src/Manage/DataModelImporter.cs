/*
 * Runs a file import into the open project and tells listeners when it starts and ends. Import
 * gathers the source URIs plus any downloaded web files, loads the first file's saved settings
 * into the shared settings view model, then asks one import session first for the import settings
 * and then for the data model set. AddToProject attaches the set's items to the world, model set,
 * scene and inventory. Assets for the imported parts and textures are then acquired through the
 * same session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Asset.Import;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using IImportSettingsViewModel = Daldarix.Common.DataModel.ViewModels.IImportSettingsViewModel;
using Daldarix.Common.Import.Interfaces;
using Daldarix.Common.Import.Requests;
using Daldarix.Common.Import.SavedSettings;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Import.Manage
{
    /// <summary>
    /// Imports files into the open document: one import session builds the data model set, which goes
    /// into the current model set and the project's inventory as one undoable step.
    /// </summary>
    public class DataModelImporter : IDataModelImporter
    {
        private static readonly ILog Log = LogManager.GetLogger();

        /// <summary>
        /// Resolves the shared import settings view model and the import context when an import
        /// runs.
        /// </summary>
        private readonly IContext context;
        private readonly IImportDataSourceManager importDataSourceManager;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IUndoRedoDataProvider dataProvider;
        private readonly IProjectAssetAcquisitionManager assetAcquisitionManager;
        private readonly IProgressManager progressManager;
        private readonly IImportSettingsDataProvider importSettingsDataProvider;

        public event EventHandler<EventArgs> ImportStarted;
        public event EventHandler<DataModelImportFinishedEventArgs> ImportFinished;

        public DataModelImporter(IContext context, IImportDataSourceManager importDataSourceManager, IUndoRedoManager undoRedoManager,
            IUndoRedoDataProvider dataProvider, IProjectAssetAcquisitionManager assetAcquisitionManager, IProgressManager progressManager,
            IImportSettingsDataProvider importSettingsDataProvider)
        {
            this.context = context;
            this.importDataSourceManager = importDataSourceManager;
            this.undoRedoManager = undoRedoManager;
            this.dataProvider = dataProvider;
            this.assetAcquisitionManager = assetAcquisitionManager;
            this.progressManager = progressManager;
            this.importSettingsDataProvider = importSettingsDataProvider;
        }

        /// <summary>
        /// Passed straight through from the data source manager.
        /// </summary>
        public FileSupportInfo FileLoadSupportInfo
        {
            get { return importDataSourceManager.FileLoadSupportInfo; }
        }

        /// <summary>
        /// Imports only the URIs in the options, with no web files.
        /// </summary>
        public void Import(DataModelImporterOptions dataModelImporterOptions)
        {
            Import(dataModelImporterOptions, null);
        }

        /// <summary>
        /// Web files are imported from their local copies once downloaded. ImportFinished is raised
        /// whether or not the import succeeded.
        /// </summary>
        public void Import(DataModelImporterOptions dataModelImporterOptions, IList<IWebFileViewModel> webFiles)
        {
            // Raised outside the try, so a listener that throws stops the import before any work
            // is done and before ImportFinished is raised.
            ImportStarted?.Invoke(this, EventArgs.Empty);
            var finished = new DataModelImportFinishedEventArgs();
            try
            {
                // A copy, so appending web files leaves the options' own list untouched.
                var uris = dataModelImporterOptions.SourceUris.ToList();
                if (webFiles != null)
                {
                    // Only web files whose IsDownloaded is true are added, by their local path.
                    uris.AddRange(webFiles.Where(f => f.IsDownloaded == true).Select(f => new Uri(f.FullLocalPath)));
                }

                var importSettingsViewModel = context.Get<IImportSettingsViewModel>();
                // Settings follow the first URI's extension only. With no URIs, First throws, and
                // the catch marks the import as failed.
                ApplySavedSettings(importSettingsViewModel, uris.First(), dataModelImporterOptions.CustomImportSettingsDataXml);
                importSettingsViewModel.IsPlatformImport = dataModelImporterOptions.IsPlatformImport;
                // Both the progress job and the session are disposed when the block ends, even
                // when a request throws.
                using (IProgressState progressState = progressManager.CreateJob("Import"))
                using (IImportSession session = context.Get<IImportContext>().CreateSession())
                {
                    // The first request yields the import settings; the second feeds them back
                    // with the view model to build the data model set, so the order is fixed.
                    var importSettings = (ImportSettings)session.ProcessRequest(new ImportRequestImportSettings(uris, null, importSettingsViewModel.MaterialGroupingMode,
                        importSettingsViewModel.ImportDecals, importSettingsViewModel.GetImporterHint(), ""), progressState);
                    var dataModelSet = (DataModelSet)session.ProcessRequest(new ImportRequestDataModelCollection { ImportSettings = importSettings, ImportSettingsViewModel = importSettingsViewModel }, progressState);

                    // The items join the project before their assets are acquired.
                    AddToProject(dataModelSet, dataModelImporterOptions);
                    assetAcquisitionManager.AcquireAssets(session, dataModelSet.InventoryParts.Cast<IAssetHandleDataModel>().Concat(dataModelSet.InventoryTextures), progressState);
                    // Set only after every step has succeeded; on failure the args carry
                    // ImportFailed and no set.
                    finished.DataModelSet = dataModelSet;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed; callers learn of it only through
                // ImportFinished.
                Log.Error("Import failed", ex);
                finished.ImportFailed = true;
            }

            ImportFinished?.Invoke(this, finished);
        }

        /// <summary>
        /// The file kind's saved settings (or those of the custom settings file) are the import's
        /// choices; a kind without saved settings keeps the view model's defaults.
        /// </summary>
        private void ApplySavedSettings(IImportSettingsViewModel viewModel, Uri source, Uri customImportSettingsDataXml)
        {
            // Extension without its dot, e.g. a local path ending in "car.fbx" gives "fbx".
            string extension = System.IO.Path.GetExtension(source.LocalPath).TrimStart('.');
            // A custom settings file, when given, replaces the stored settings for this extension.
            ImportSettingsData saved = customImportSettingsDataXml != null
                ? importSettingsDataProvider.GetImportSettingsFromCustomXml(extension, customImportSettingsDataXml)
                : importSettingsDataProvider.GetImportSettingsFor(extension);
            // Set before the null check, so the view model always learns the extension even when
            // no saved settings exist.
            viewModel.FileExtention = extension;
            if (saved == null)
            {
                return;
            }

            viewModel.ImportGeometry = saved.ImportGeometry;
            viewModel.ImportMaterials = saved.ImportMaterials;
            viewModel.ImportAnimations = saved.ImportAnimations;
            viewModel.ImportCameras = saved.ImportCameras;
            viewModel.ImportScenes = saved.ImportScenes;
            viewModel.ImportHdriBackgrounds = saved.ImportHdriBackgrounds;
            viewModel.ImportBackplates = saved.ImportBackplates;
            viewModel.ImportLights = saved.ImportLights;
            viewModel.ImportDecals = saved.ImportDecals;
            viewModel.MaterialGroupingMode = saved.MaterialGroupingMode;
            viewModel.VerticalAxis = saved.VerticalAxis;
            viewModel.DepthAxis = saved.DepthAxis;
            viewModel.Unit = saved.Unit;
            viewModel.AutomaticallyReimportFile = saved.AutomaticallyReimportFile;
            viewModel.SnapToFloor = saved.SnapToFloor;
            viewModel.EnableInstancing = saved.EnableInstancing;
            viewModel.DisableRetessellation = saved.DisableRetessellation;
        }

        private void AddToProject(DataModelSet dataModelSet, DataModelImporterOptions options)
        {
            var project = dataProvider.Project;
            // Falls back to the project's first world; a project with no worlds makes First throw.
            var world = options.ProjectCurrents?.CurrentWorld ?? project.Worlds.First();
            // All additions below go into one composite command.
            using (undoRedoManager.BeginCompositeCommand())
            {
                // Uses the current model set, else the world's first; when the world has none, a
                // new one named "Models" is added to it.
                var modelSet = options.ProjectCurrents?.CurrentModelSet ?? world.ModelSets.FirstOrDefault();
                if (modelSet == null)
                {
                    modelSet = new ModelSetDataModel { Name = "Models" };
                    undoRedoManager.AddReference(world, "ModelSets", modelSet);
                }

                // Textures, materials and parts go into the project inventory; models and decals
                // go into the model set, and cameras go into the world.
                dataModelSet.InventoryTextures.ForEach(t => undoRedoManager.AddReference(project.Inventory, "Textures", t));
                dataModelSet.InventoryMaterials.ForEach(m => undoRedoManager.AddReference(project.Inventory, "Materials", m));
                dataModelSet.InventoryParts.ForEach(p => undoRedoManager.AddReference(project.Inventory, "Parts", p));
                dataModelSet.ModelInstances.ForEach(m => undoRedoManager.AddReference(modelSet, "Models", m));
                dataModelSet.Cameras.ForEach(c => undoRedoManager.AddReference(world, "Cameras", c));
                dataModelSet.Decals.ForEach(d => undoRedoManager.AddReference(modelSet, "Decals", d));
                // The current scene is used, else the world's first.
                var scene = options.ProjectCurrents?.CurrentScene ?? world.Scenes.FirstOrDefault();
                // Only the light sets of the imported scenes are added to that scene, flattened
                // across all of them; the imported scenes themselves are not added.
                dataModelSet.Scenes.SelectMany(s => s.LightSets).ToList().ForEach(l => undoRedoManager.AddReference(scene, "LightSets", l));
            }
        }
    }
}
