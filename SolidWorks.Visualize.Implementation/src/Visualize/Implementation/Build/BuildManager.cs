/*
 * Turns the SolidWorks document in SwModel into a Visualize project and saves it, either as a
 * packed project file or as unpacked project data in a temp folder. BuildAndSave checks the
 * document type and initializes the parts builder with the grouping mode. Build then creates a
 * project from an embedded template, wraps it in ProjectCurrents, and fills the model set,
 * cameras, scene backgrounds and lights through the injected builders, each reading SwModel.
 * FinishStuff lifts every model so the bounding-box bottom sits just above the floor and hands the
 * same offset to the current camera. ProjectCurrents is shared state set by
 * BuildProjectDocumentAndCurrents, so the public Build* methods depend on it having run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.DataModel.Currents;
using Daldarix.LocalizationResources.OptionsResources;
using Daldarix.Rendering.ApplicationLayer;
using SolidWorks.Interop.sldworks;
using PathSettings = Daldarix.Common.Base.PathSettings;
using SolidWorks.Interop.swconst;
using SolidWorks.Visualize.Interfaces;

namespace SolidWorks.Visualize.Implementation.Build
{
    public class BuildManager
    {
        private readonly IProjectDocument _projectDocument;
        private readonly IUndoRedoDataProvider _undoRedoDataProvider;
        private readonly IModelHelpers _modelHelpers;
        private readonly IPositionChanger _positionChanger;
        private readonly BuildModelInstance _modelInstanceBuilder;
        private readonly BuildParts _partsBuilder;
        private readonly BuildCameras _camerasBuilder;
        private readonly BuildScene _sceneBuilder;
        private readonly BuildLight _lightBuilder;

        public BuildManager(IProjectDocument projectDocument, IUndoRedoDataProvider undoRedoDataProvider, IModelHelpers modelHelpers, IPositionChanger positionChanger,
            BuildModelInstance modelInstanceBuilder, BuildParts partsBuilder, BuildCameras camerasBuilder, BuildScene sceneBuilder, BuildLight lightBuilder)
        {
            _projectDocument = projectDocument;
            _undoRedoDataProvider = undoRedoDataProvider;
            _modelHelpers = modelHelpers;
            _positionChanger = positionChanger;
            _modelInstanceBuilder = modelInstanceBuilder;
            _partsBuilder = partsBuilder;
            _camerasBuilder = camerasBuilder;
            _sceneBuilder = sceneBuilder;
            _lightBuilder = lightBuilder;

            // The only temp cleanup in this class is the explicit DeleteTempPath at the end of
            // BuildAndSave.
            _projectDocument.RemovePreviousTempStorage = false;
        }

        /// <summary>
        /// Must be set before either public entry point; a null or non-part, non-assembly document
        /// makes them return without building or saving.
        /// </summary>
        public ModelDoc2 SwModel { get; set; }

        public void BuildAndSave(string filename, PartGroupingMode_e partGroupingMode)
        {
            // Packed save with a fixed 11 by 8.5 aspect ratio passed to the camera builder.
            BuildAndSave(filename, false, new Float2(11, 8.5f), partGroupingMode);
        }

        public string BuildAndSaveUnpackedToTempLocation(Float2 aspectRatio)
        {
            // The tick count makes each call's path distinct; no extension is added, and the path
            // is returned even when the document check causes an early return without saving.
            var filename = Path.Combine(PathSettings.FolderPaths.TempViz, "RenderJob" + DateTime.Now.Ticks);
            BuildAndSave(filename, true, aspectRatio, PartGroupingMode_e.RemoveMetadata);
            return filename;
        }

        /// <summary>
        /// Null until BuildProjectDocumentAndCurrents runs, and replaced by a new instance on every
        /// build, so nothing carries over between calls.
        /// </summary>
        private ProjectCurrents ProjectCurrents { get; set; }

        private bool IsModelDocValid
        {
            // Only parts and assemblies pass. Drawings or a null SwModel are neither built nor
            // saved.
            get { return (SwModel != null && (SwModel.GetType() == (int)swDocumentTypes_e.swDocPART || SwModel.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)); }
        }

        /// <summary>
        /// Order is fixed: document check, parts initialization, build, then the packed or unpacked
        /// save, and finally deletion of the data store's root directory.
        /// </summary>
        private void BuildAndSave(string filename, bool unpackaged, Float2 aspectRatio, PartGroupingMode_e partGroupingMode)
        {
            Log.Info("BuildManager::BuildAndSave({0}, {1}, {2}, {3})", filename, unpackaged.ToString(), aspectRatio.ToString(), partGroupingMode.ToString());

            // Returning here skips the build, the save and the temp directory deletion alike.
            if (!IsModelDocValid) return;

            // Parts have to be initialized before Build.
            Initialize(partGroupingMode);

            Stopwatch wholeStopWatch = Stopwatch.StartNew();

            Stopwatch buildTimer = Stopwatch.StartNew();
            Build(aspectRatio);
            buildTimer.Stop();
            Log.Info($".. BUILD TOOK .. {buildTimer.Elapsed}");

            Stopwatch saveTimer = Stopwatch.StartNew();
            if (unpackaged)
            {
                SaveUnpackaged(filename);
            }
            else
            {
                Save(filename);
            }
            saveTimer.Stop();

            wholeStopWatch.Stop();
            Log.Info($".. SAVE TOOK .. {saveTimer.Elapsed}");
            Log.Info($".. TOTAL TOOK .. {wholeStopWatch.Elapsed}");

            // Runs only if build and save complete without throwing, since no try/finally wraps
            // them.
            new TempDirectoryManager().DeleteTempPath(_undoRedoDataProvider.ProjectDataStore.RootDirectory);
        }

        /// <summary>
        /// The project must exist before the other steps because they all write into
        /// ProjectCurrents; FinishStuff goes last because it needs the complete model set and the
        /// camera chosen by BuildVisCameras.
        /// </summary>
        private void Build(Float2 aspectRatio)
        {
            if (!IsModelDocValid) return;

            BuildProjectDocumentAndCurrents();
            BuildPartsMaterialsAndDecals();
            BuildVisCameras(aspectRatio);
            BuildVisScene();
            BuildVisLights();

            FinishStuff();
        }

        private void Initialize(PartGroupingMode_e partGroupingMode)
        {
            _partsBuilder.Initialize(SwModel, partGroupingMode);
        }

        private void BuildProjectDocumentAndCurrents()
        {
            Assembly assembly = Assembly.GetAssembly(typeof(IMainDocumentController));
            // The template is read as a manifest resource from the assembly that defines
            // IMainDocumentController.
            _projectDocument.NewProjectFromTemplate(OptionsResource.O_Default_Project, assembly.GetManifestResourceStream("Daldarix.Rendering.ApplicationLayer.Default Project.svpj"));

            ProjectCurrents = new ProjectCurrents(_projectDocument, _undoRedoDataProvider);
            ProjectCurrents.OnBuiltUp(null);
        }

        /// <summary>
        /// The model instance is added to the model set before the parts builder fills it, and the
        /// parts builder relies on Initialize having been called with the same SwModel.
        /// </summary>
        public void BuildPartsMaterialsAndDecals()
        {
            var modelSet = ProjectCurrents.CurrentModelSet;

            var modelInstanceDm = _modelInstanceBuilder.Build(SwModel);
            modelSet.Models.Add(modelInstanceDm);

            _partsBuilder.Build(modelInstanceDm);
        }

        public void BuildVisCameras(Float2 aspectRatio)
        {
            // Every camera is added to the world, and only the one marked current becomes
            // CurrentCamera, which FinishStuff casts to CameraDataModel and SaveUnpackaged saves
            // by Guid.
            var (cameraDms, currentCameraDm) = _camerasBuilder.Build(SwModel, aspectRatio);

            foreach (var cameraDm in cameraDms)
            {
                ProjectCurrents.CurrentWorld.Cameras.Add(cameraDm);
            }

            ProjectCurrents.CurrentCamera = currentCameraDm;
        }

        public void BuildVisScene()
        {
            var (backgroundDm, backgroundPlateDataModel) = _sceneBuilder.Build(SwModel);

            // With no new background the template's backgrounds stay as they are; KeepOnlyLast
            // runs after Add, so the entry just added is the last one.
            if (backgroundDm != null)
            {
                ProjectCurrents.CurrentScene.Backgrounds.Add(backgroundDm);
                ProjectCurrents.CurrentBackground = backgroundDm;
                ProjectCurrents.CurrentScene.Backgrounds.KeepOnlyLast();
            }

            // Unlike backgrounds, a missing plate clears every plate from the scene and unsets the
            // current one, so the saved project has none.
            if (backgroundPlateDataModel != null)
            {
                ProjectCurrents.CurrentScene.BackgroundPlates.Add(backgroundPlateDataModel);
                ProjectCurrents.CurrentBackgroundPlate = backgroundPlateDataModel;
                ProjectCurrents.CurrentScene.BackgroundPlates.KeepOnlyLast();
            }
            else
            {
                ProjectCurrents.CurrentScene.BackgroundPlates.Clear();
                ProjectCurrents.CurrentBackgroundPlate = null;
            }
        }

        public void BuildVisLights()
        {
            var lightDms = _lightBuilder.Build(SwModel);

            // Lights are appended; lights already in the template's current light set are not
            // removed.
            foreach (var lightDm in lightDms)
            {
                ProjectCurrents.CurrentLightSet.Lights.Add(lightDm);
            }
        }

        private void FinishStuff()
        {
            var modelSet = ProjectCurrents.CurrentModelSet;

            // Example: a bounding-box bottom center at Y = -0.12 gives an offset of (0, 0.1203,
            // 0), and one at Y = 0.05 gives (0, -0.0497, 0), so every model ends 0.0003 above the
            // floor.
            var modelSetBB = _modelHelpers.GetModelSetBoundingBox(modelSet);

            //special adjustment so object bottom is not slightly below the floor plane
            Float3 posAdjust = new Float3(0, -modelSetBB.GetBottomCenter().Y + 0.0003f, 0);

            // The same offset is added to the translation part D of each model's world matrix and
            // applied through the position changer, so models keep their relative placement.
            foreach (var modelInstanceDm in modelSet.Models)
            {
                Matrix34 worldTransform = modelInstanceDm.GetWorldMatrix();
                worldTransform.D += posAdjust;
                _positionChanger.ChangeWorldPosition(modelInstanceDm, worldTransform);
            }

            //adjust camera focal point
            ((CameraDataModel)ProjectCurrents.CurrentCamera).AdditionalOffset = posAdjust;
        }

        private void SaveUnpackaged(string filename)
        {
            // Only the current camera, the current model set and the current animation set are
            // listed by Guid, and the fourth argument is passed as null.
            _projectDocument.SaveUnpackagedProjectData(ProjectCurrents, filename, true,
                new List<Guid> { ProjectCurrents.CurrentCamera.Guid },
                null,
                new List<Guid> { ProjectCurrents.CurrentModelSet.Guid },
                new List<Guid> { ProjectCurrents.CurrentAnimationSet.Guid },
                false);
        }

        private void Save(string filename)
        {
            // Writes a single packed project file at the given path.
            _projectDocument.SaveProjectFile(ProjectCurrents, filename, false, false);
        }
    }
}
