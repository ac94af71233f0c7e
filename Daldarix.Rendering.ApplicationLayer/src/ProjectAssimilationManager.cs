using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.DataStore;
using Daldarix.Common.DataModel.Helpers;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Merges a project package into the open project: the package is read and its assets copied
    /// into the open project's store on the calling thread; what it holds is added to the open
    /// project, as one undo step, by the returned result on the document's thread.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ProjectAssimilationManager
    {
        /// <summary>
        /// What is taken from the package.
        /// </summary>
        public enum SourceMode
        {
            /// <summary>Models, patterns, decals, cut planes, cameras, scene contents and the inventory they use.</summary>
            All
        }

        /// <summary>
        /// Where the package's contents go.
        /// </summary>
        public enum TargetMode
        {
            /// <summary>Into the current world, model set and scene of the given currents.</summary>
            MergeIntoCurrents
        }

        private readonly IPackageLoadSave<IProjectPackageDataStore> projectPackageLoadSave;
        private readonly IUndoRedoDataProvider dataProvider;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IProjectAssetAcquisitionManager assetAcquisitionManager;
        private readonly ITempDirectoryManager tempDirectoryManager;

        public ProjectAssimilationManager(IPackageLoadSave<IProjectPackageDataStore> projectPackageLoadSave, IUndoRedoDataProvider dataProvider,
            IUndoRedoManager undoRedoManager, IProjectAssetAcquisitionManager assetAcquisitionManager, ITempDirectoryManager tempDirectoryManager)
        {
            this.projectPackageLoadSave = projectPackageLoadSave;
            this.dataProvider = dataProvider;
            this.undoRedoManager = undoRedoManager;
            this.assetAcquisitionManager = assetAcquisitionManager;
            this.tempDirectoryManager = tempDirectoryManager;
        }

        /// <summary>
        /// Reads the package and copies its assets into the open project's store; the result adds
        /// its contents to the target currents and acquires their assets. Items whose id the open
        /// project already holds are not added again.
        /// </summary>
        public OperationResult AssimilateProject(string file, SourceMode sourceMode, TargetMode targetMode, IProjectCurrents targetCurrents, IProgressState progress)
        {
            IProjectPackageDataStore source = projectPackageLoadSave.Load(file, progress);
            IProjectDataModel sourceProject;
            try
            {
                sourceProject = source.DataModelStore.GetValue();
                ProjectPackageLoadSave.PatchOldImageFilenames(source, sourceProject);
                CopyAssets(source, sourceProject);
            }
            finally
            {
                tempDirectoryManager.DeleteTempPath(source.RootDirectory);
            }

            return new OperationResult(() => Merge(sourceProject, targetCurrents, progress));
        }

        private void CopyAssets(IProjectPackageDataStore source, IProjectDataModel sourceProject)
        {
            IProjectPackageDataStore target = dataProvider.ProjectDataStore;
            var assetHandles = sourceProject.Traverse().OfType<IAssetHandleDataModel>()
                .Select(dataModel => dataModel.AssetHandle)
                .Where(handle => handle != null && source.AssetStore.ContainsKey(handle) && !target.AssetStore.ContainsKey(handle));
            foreach (var assetHandle in assetHandles.ToList())
            {
                target.AssetStore.UpdateValue(assetHandle, source.AssetStore.GetValue(assetHandle));
            }
        }

        private void Merge(IProjectDataModel sourceProject, IProjectCurrents targetCurrents, IProgressState progress)
        {
            IProjectDataModel project = dataProvider.Project;
            var known = new HashSet<System.Guid>(project.Traverse().Select(dataModel => dataModel.Guid));
            var world = targetCurrents.CurrentWorld ?? project.Worlds.First();
            var modelSet = targetCurrents.CurrentModelSet ?? world.ModelSets.First();
            var scene = targetCurrents.CurrentScene ?? world.Scenes.First();

            using (undoRedoManager.BeginCompositeCommand())
            {
                Add(known, project.Inventory, "Materials", sourceProject.Inventory.Materials);
                Add(known, project.Inventory, "Textures", sourceProject.Inventory.Textures);
                Add(known, project.Inventory, "Parts", sourceProject.Inventory.Parts);
                foreach (var sourceWorld in sourceProject.Worlds)
                {
                    Add(known, world, "Cameras", sourceWorld.Cameras);
                    foreach (var sourceModelSet in sourceWorld.ModelSets)
                    {
                        Add(known, modelSet, "Models", sourceModelSet.Models);
                        Add(known, modelSet, "Patterns", sourceModelSet.Patterns);
                        Add(known, modelSet, "Decals", sourceModelSet.Decals);
                        Add(known, modelSet, "CutPlanes", sourceModelSet.CutPlanes);
                    }

                    foreach (var sourceScene in sourceWorld.Scenes)
                    {
                        Add(known, scene, "Props", sourceScene.Props);
                        Add(known, scene, "Backgrounds", sourceScene.Backgrounds);
                        Add(known, scene, "BackgroundPlates", sourceScene.BackgroundPlates);
                        Add(known, scene, "LightSets", sourceScene.LightSets);
                    }
                }
            }

            assetAcquisitionManager.AcquireRelevantAssets(project.Inventory, false, null, progress);
        }

        private void Add(ISet<System.Guid> known, IBaseDataModel referrer, string propertyName, IEnumerable<IBaseDataModel> references)
        {
            foreach (var reference in references.Where(reference => known.Add(reference.Guid)).ToList())
            {
                undoRedoManager.AddReference(referrer, propertyName, reference);
            }
        }
    }
}
