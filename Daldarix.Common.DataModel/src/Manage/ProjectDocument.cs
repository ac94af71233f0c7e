using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.DataStore;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LocalizationResources.DataModelResources;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// The open project of a document context: opens packages and folders into a temp-backed data
    /// store, hands project and store to the data provider, and writes them back as a package.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ProjectDocument : IProjectDocument
    {
        private readonly IUndoRedoDataProvider undoRedoDataProvider;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IPackageLoadSave<IProjectPackageDataStore> projectPackageLoadSave;
        private readonly ITempDirectoryManager tempDirectoryManager;
        private readonly IProgressManager progressManager;

        /// <summary>
        /// Passed with the events; set by SetEventArgs and dropped again after the next save.
        /// </summary>
        private EventArgs eventArgs = EventArgs.Empty;

        public ProjectDocument(IUndoRedoDataProvider undoRedoDataProvider, IUndoRedoManager undoRedoManager,
            IPackageLoadSave<IProjectPackageDataStore> projectPackageLoadSave, ITempDirectoryManager tempDirectoryManager, IProgressManager progressManager)
        {
            this.undoRedoDataProvider = undoRedoDataProvider;
            this.undoRedoManager = undoRedoManager;
            this.projectPackageLoadSave = projectPackageLoadSave;
            this.tempDirectoryManager = tempDirectoryManager;
            this.progressManager = progressManager;
            RemovePreviousTempStorage = true;
        }

        public event EventHandler<EventArgs> Initialized;
        public event EventHandler<EventArgs> ShuttingDown;
        public event EventHandler<EventArgs> Saved;

        public bool IsInitialized { get; private set; }
        public string ProjectName { get; private set; }
        public string Filename { get; private set; }
        public bool FilenameConfirmed { get; set; }
        public bool RemovePreviousTempStorage { get; set; }

        public void Initialize()
        {
            Initialize(new ProjectDataModel { Inventory = new InventoryDataModel() });
        }

        public void Initialize(IProjectDataModel newProject)
        {
            Open(new ProjectPackageDataStore(tempDirectoryManager.GenerateTempPath()), newProject, null, newProject.Name);
        }

        public void NewProjectFromTemplate(string title, string templatePath)
        {
            OpenPackage(templatePath, null, title);
        }

        public void NewProjectFromTemplate(string title, Stream templateStream)
        {
            string templateDirectory = tempDirectoryManager.GenerateTempPath();
            try
            {
                string templatePath = Path.Combine(templateDirectory, "Template.svpj");
                using (var file = File.Create(templatePath))
                {
                    templateStream.CopyTo(file);
                }
                OpenPackage(templatePath, null, title);
            }
            finally
            {
                tempDirectoryManager.DeleteTempPath(templateDirectory);
            }
        }

        /// <summary>
        /// A temporary project keeps no file name, so the next save asks for one.
        /// </summary>
        public void LoadProjectFile(string fileName, bool openAsTemporary)
        {
            OpenPackage(fileName, openAsTemporary ? null : fileName, Path.GetFileNameWithoutExtension(fileName));
        }

        public void LoadProjectFolder(string folderPath)
        {
            OpenFolder(folderPath);
        }

        /// <summary>
        /// The folder is copied into temp storage, so the document never changes or deletes it.
        /// </summary>
        public void LoadUnpackagedProjectData(string rootProjectDataDirectory)
        {
            using (progressManager.CreateJob(DataModelResource.ProjectDocument_Loading_Render_Data_ProgressTask))
            {
                OpenFolder(rootProjectDataDirectory);
            }
        }

        /// <summary>
        /// Writes the project and the currents into the data store, then packages the store. A
        /// copy leaves the document's file name and modified state as they were.
        /// </summary>
        public void SaveProjectFile(IProjectCurrents projectCurrents, string newFilename, bool saveAsCopy, bool buildProjectThumbnail = true)
        {
            IProjectPackageDataStore dataStore = undoRedoDataProvider.ProjectDataStore;
            WriteProject(dataStore, undoRedoDataProvider.Project, projectCurrents);
            using (IProgressState progressState = progressManager.CreateJob(Path.GetFileName(newFilename)))
            {
                projectPackageLoadSave.Save(newFilename, dataStore, progressState, null);
            }

            if (saveAsCopy)
            {
                return;
            }

            Filename = newFilename;
            FilenameConfirmed = true;
            ProjectName = Path.GetFileNameWithoutExtension(newFilename);
            if (undoRedoManager.IsModified)
            {
                undoRedoManager.IsModified = false;
            }

            Saved?.Invoke(this, eventArgs);
            eventArgs = EventArgs.Empty;
        }

        public void Shutdown()
        {
            Close();
            undoRedoDataProvider.Project = null;
        }

        /// <summary>
        /// A failed open leaves the open project as it was; with none open, an empty one is started.
        /// </summary>
        public void LoadFailed()
        {
            if (!IsInitialized)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Writes the project, or the part of it the currents and the Guid lists reach, with its
        /// assets into a folder that LoadUnpackagedProjectData reads.
        /// </summary>
        public void SaveUnpackagedProjectData(IProjectCurrents simpleCurrents, string rootProjectDataDirectory, bool includeOnlyDataReferencedByProjectCurrents, IEnumerable<Guid> cameras, IEnumerable<Guid> configurations, IEnumerable<Guid> modelSets, IEnumerable<Guid> animationSets, bool buildThumbnail)
        {
            using (progressManager.CreateJob(DataModelResource.ProjectDocument_Preparing_Project_for_Render_ProgressTask))
            {
                IProjectDataModel project = undoRedoDataProvider.Project;
                if (includeOnlyDataReferencedByProjectCurrents)
                {
                    project = ProjectSubsetBuilder.BuildSubsetReferencedByCurrents(project, simpleCurrents, configurations, modelSets, cameras, animationSets);
                }
                IProjectPackageDataStore copy = undoRedoDataProvider.ProjectDataStore.CopyAllExceptAssetWrappers(rootProjectDataDirectory);
                WriteProject(copy, project, simpleCurrents);
            }
        }

        public void SetEventArgs(EventArgs eventArgs)
        {
            this.eventArgs = eventArgs ?? EventArgs.Empty;
        }

        private static void WriteProject(IProjectPackageDataStore dataStore, IProjectDataModel project, IProjectCurrents projectCurrents)
        {
            var currentsStorage = new ProjectCurrentsStorage();
            currentsStorage.CopyFromProjectCurrents(projectCurrents);
            dataStore.DataModelStore.UpdateValue(project);
            dataStore.ProjectCurrentsStore.UpdateValue(currentsStorage);
        }

        private void OpenPackage(string packageFilePath, string filename, string projectName)
        {
            IProjectPackageDataStore dataStore;
            using (IProgressState progressState = progressManager.CreateJob(Path.GetFileName(packageFilePath)))
            {
                dataStore = projectPackageLoadSave.Load(packageFilePath, progressState);
            }
            OpenDataStore(dataStore, filename, projectName);
        }

        private void OpenFolder(string folderPath)
        {
            var dataStore = new ProjectPackageDataStore(folderPath).CopyAllExceptAssetWrappers(tempDirectoryManager.GenerateTempPath());
            OpenDataStore(dataStore, null, Path.GetFileName(folderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)));
        }

        /// <summary>
        /// Reads the project before the open one is closed, so a store that does not read leaves
        /// the document unchanged.
        /// </summary>
        private void OpenDataStore(IProjectPackageDataStore dataStore, string filename, string projectName)
        {
            IProjectDataModel project;
            try
            {
                project = dataStore.DataModelStore.GetValue();
                ProjectPackageLoadSave.PatchOldImageFilenames(dataStore, project);
                (projectPackageLoadSave as ProjectPackageLoadSave)?.LoadVideoTextures(project);
            }
            catch
            {
                tempDirectoryManager.DeleteTempPath(dataStore.RootDirectory);
                throw;
            }
            Open(dataStore, project, filename, projectName);
        }

        private void Open(IProjectPackageDataStore dataStore, IProjectDataModel project, string filename, string projectName)
        {
            Close();
            undoRedoDataProvider.ProjectDataStore = dataStore;
            undoRedoDataProvider.Project = project;
            Filename = filename;
            FilenameConfirmed = filename != null;
            ProjectName = projectName;
            undoRedoManager.Reset();
            if (undoRedoManager.IsModified)
            {
                undoRedoManager.IsModified = false;
            }

            IsInitialized = true;
            Initialized?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Tells listeners the open project goes away and drops its temp storage unless the caller
        /// keeps it.
        /// </summary>
        private void Close()
        {
            if (IsInitialized)
            {
                ShuttingDown?.Invoke(this, eventArgs);
                IsInitialized = false;
            }

            IProjectPackageDataStore previous = undoRedoDataProvider.ProjectDataStore;
            if (RemovePreviousTempStorage && previous != null)
            {
                (previous as IDisposable)?.Dispose();
                tempDirectoryManager.DeleteTempPath(previous.RootDirectory);
            }
        }
    }
}
