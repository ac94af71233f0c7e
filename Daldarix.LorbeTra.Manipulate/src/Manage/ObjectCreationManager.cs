/*
 * Creates new project objects of many kinds: worlds, cameras, model and animation sets, scenes,
 * backgrounds and plates, lights, textures, materials, procedural and URI-based models,
 * turntables, cut planes, decals and video textures. Most kinds are built by fetching a creator
 * type from the hierarchical context and calling it, usually with the shared undo/redo manager.
 * Model instances take a separate path: mesh handles are wrapped as construction infos, turned
 * into inventory parts by the model helpers, and instantiated under a parent picked from the
 * current scene, model set or world. Several methods increment the user settings' operation
 * counter first, and the decal, video and cut-plane methods return null when no model set is
 * current.
 */
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Selection;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.Project.Base;
using Daldarix.LocalizationResources.ContextMenuResources;
using Daldarix.LocalizationResources.NodePropertiesResources;
using Daldarix.ObjectPanarchy.Panarchy;
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Presentation.BasicControls.Dialogs;
using System.IO;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.DataModel.Currents;
using Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
    /// <summary>
    /// Single entry point for object creation; it holds no state of its own beyond the injected
    /// collaborators, so each call works only from the project's current selections and settings.
    /// </summary>
    public class ObjectCreationManager : IObjectCreationManager
    {
        #region Private Member Fields

        /// <summary>
        /// Collaborators are assigned once in the constructor and never replaced afterwards.
        /// </summary>
        private readonly IProjectSelection projectSelection;
        private readonly IProjectCurrents projectCurrents;
        /// <summary>
        /// Used as a lookup for the per-kind creator types, such as WorldCreator and DecalCreator.
        /// </summary>
        private readonly IHierarchicalContext context;
        private readonly IModelHelpers modelHelpers;
        private readonly IModelInstantiator modelInstantiator;
        private readonly IObjectNameManager objectNameManager;
        /// <summary>
        /// Handed to most creators' CreateAndAdd calls, and also used directly to group the grid's
        /// shadow change into a composite command.
        /// </summary>
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
        private readonly IProgressManager progressManager;
        /// <summary>
        /// Supplies OpsCounter, which several methods increment, and the turntable sizing options.
        /// </summary>
        private readonly IUserSettings userSettings;
        private readonly IUserFolders userFolders;
        private readonly IFileDialogManager fileDialogManager;
        /// <summary>
        /// Used only by the image-sequence video texture path, to run creation as a long job with
        /// success and error callbacks.
        /// </summary>
        private readonly ILongJobManager longJobManager;

        #endregion //Private Member Fields

        #region Constructors

        /// <summary>
        /// Stores every dependency as given, without null checks, so a missing dependency only
        /// surfaces when a method that uses it runs.
        /// </summary>
        public ObjectCreationManager(IProjectSelection projectSelection, IProjectCurrents projectCurrents, IHierarchicalContext context, IModelHelpers modelHelpers, IModelInstantiator modelInstantiator,
            IObjectNameManager objectNameManager, IUndoRedoManager undoRedoManager, IProjectAssetAcquisitionManager projectAssetAcquisitionManager, IProgressManager progressManager, IUserSettings userSettings,
            IUserFolders userFolders, IFileDialogManager fileDialogManager, ILongJobManager longJobManager)
        {
            this.projectSelection = projectSelection;
            this.progressManager = progressManager;
            this.userSettings = userSettings;
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            this.projectCurrents = projectCurrents;

            this.context = context;
            this.modelHelpers = modelHelpers;
            this.modelInstantiator = modelInstantiator;
            this.objectNameManager = objectNameManager;
            this.undoRedoManager = undoRedoManager;

            this.userFolders = userFolders;
            this.fileDialogManager = fileDialogManager;
            this.longJobManager = longJobManager;
        }


        #endregion //Constructors

        #region Public Methods

        public IWorldDataModel CreateWorld()
        {
            var worldCreator = this.context.Get<WorldCreator>();
            return worldCreator.CreateAndAdd(this.undoRedoManager);            
        }

        public ICameraDataModel CreateCamera()
        {
            // The counter is incremented before the creator runs, so it still rises if creation
            // throws.
            this.userSettings.OpsCounter++;

            var cameraCreator = this.context.Get<CameraCreator>();
            return cameraCreator.CreateAndAdd(this.undoRedoManager);
        }
        
        public IModelSetDataModel CreateModelSet()
        {
            var modelSetCreator = this.context.Get<ModelSetCreator>();
            return modelSetCreator.CreateAndAdd(this.undoRedoManager);
        }

        public IAnimationSetDataModel CreateAnimationSet()
        {
            var animationSetCreator = this.context.Get<AnimationSetCreator>();
            return animationSetCreator.CreateAndAdd(this.undoRedoManager);
        }

        public ISceneDataModel CreateScene()
        {
            var sceneCreator = this.context.Get<SceneCreator>();
            return sceneCreator.CreateAndAdd(this.undoRedoManager);
        }

        /// <summary>
        /// Creates the background from the file, then acquires its assets; LoadAssets skips the
        /// acquisition when the creator returned null.
        /// </summary>
        public IBackgroundDataModel CreateBackground(String filename)
        {
            this.userSettings.OpsCounter++;

            var backGroundCreator = this.context.Get<BackgroundCreator>();
            IBackgroundDataModel dataModel = backGroundCreator.CreateAndAdd(filename, this.undoRedoManager);
            this.LoadAssets(dataModel);
            return dataModel;
            
        }       

        /// <summary>
        /// Unlike CreateBackground, no undo/redo manager is passed and no assets are acquired for
        /// the sky.
        /// </summary>
        public IBackgroundDataModel CreateBackgroundSky()
        {
            this.userSettings.OpsCounter++;

            var backGroundCreator = this.context.Get<BackgroundCreator>();            
            return backGroundCreator.CreateSky();

        }

        public IBackgroundPlateDataModel CreateBackgroundPlate(String filename)
        {
            this.userSettings.OpsCounter++;

            var plateCreator = this.context.Get<BackgroundPlateCreator>();
            // The "as" cast gives null when the creator returns some other type; LoadAssets then
            // does nothing and null is returned to the caller.
            IBackgroundPlateDataModel dataModel = plateCreator.CreateAndAdd(filename, this.undoRedoManager) as IBackgroundPlateDataModel;
            this.LoadAssets(dataModel);
            return dataModel;
        }

        public IForegroundPlateDataModel CreateForegroundPlate(String filename)
        {
            var plateCreator = this.context.Get<ForegroundPlateCreator>();
            IForegroundPlateDataModel dataModel = plateCreator.CreateAndAdd(filename, this.undoRedoManager) as IForegroundPlateDataModel;
            this.LoadAssets(dataModel);
            return dataModel;
        }

        /// <summary>
        /// Shared by the background and plate methods, so asset acquisition happens right after
        /// each is added to the project.
        /// </summary>
        private void LoadAssets(IBaseDataModel dataModel)
        {
            if (dataModel == null)
            {
                return;
            }
            // Progress goes to a fresh DummyProgressState rather than to any shared progress
            // reporter.
            this.projectAssetAcquisitionManager.AcquireRelevantAssets(dataModel, true, null, new DummyProgressState());
        }

        public ILightDataModel CreateLight()
        {
            var lightCreator = this.context.Get<LightCreator>();
            return lightCreator.CreateAndAdd(this.undoRedoManager);
        }
        
        /// <summary>
        /// Skips both the undo/redo manager and the operation counter, unlike CreateLight.
        /// </summary>
        public ILightDataModel CreateLightInternalOnly()
        {
            var lightCreator = this.context.Get<LightCreator>();
            return lightCreator.CreateLightInternalOnly();
        }
        
        /// <summary>
        /// Counts as an operation, but like CreateLightInternalOnly it is not routed through the
        /// undo/redo manager; the creator receives the file path directly.
        /// </summary>
        public ILightDataModel CreateIesLightFromPath(String filename)
        {
            this.userSettings.OpsCounter++;

            var lightCreator = this.context.Get<LightCreator>();
            return lightCreator.CreateLightInternalOnlyWithPath(filename);
        }

        public IInventoryTextureDataModel CreateTexture()
        {
            var textureCreator = this.context.Get<TextureCreator>();            
            return textureCreator.CreateAndAdd(this.undoRedoManager);
        }

        public IInventoryMaterialDataModel CreateMaterial()
        {
            this.userSettings.OpsCounter++;
            
            var materialCreator = this.context.Get<MaterialCreator>();
            return materialCreator.CreateAndAdd(this.undoRedoManager);
        }
        
        /// <summary>
        /// Supplies 1 as the parameter; only the Gumdrop case reads it.
        /// </summary>
        public IModelInstanceDataModel CreateProceduralModel(ProceduralTypes proceduralType, bool asProp)
        {
            return this.CreateProceduralModel(proceduralType, asProp, 1f);
        }

        /// <summary>
        /// Maps the procedural type to a localized base name, a procedural mesh handle with its
        /// shape data, and a starting placement matrix. It then makes the name unique, builds the
        /// instance through CreateModelInstanceFromMeshes, and selects it. Any enum value without a
        /// case throws ApplicationException before anything is created.
        /// </summary>
        public IModelInstanceDataModel CreateProceduralModel(ProceduralTypes proceduralType, bool asProp, float param)
        {
            this.userSettings.OpsCounter++;
            
            String description;
            Matrix34 matrix;
            MeshHandle meshHandle;

            switch (proceduralType)
            {
                case ProceduralTypes.Box:
                    description = ContextMenuResource.CM_Box;
                    // Box, OpenBox and Cube all use a unit-size box at the same height; they
                    // differ only in the extra constructor flags: one false for Box, two falses
                    // for OpenBox, and none for Cube.
                    ProceduralBoxData boxData = new ProceduralBoxData(new Float3(1f, 1f, 1f), false);
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Box, boxData);
                    matrix = Matrix34.Translation(0, 0.5f, 0);
                    break;
                case ProceduralTypes.OpenBox:
                    description = ContextMenuResource.CM_OpenBox;
                    ProceduralBoxData openBoxData = new ProceduralBoxData(new Float3(1f, 1f, 1f), false, false);
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Box, openBoxData);
                    matrix = Matrix34.Translation(0, 0.5f, 0);
                    break;
                case ProceduralTypes.Cube:
                    description = ContextMenuResource.CM_Cube;
                    ProceduralBoxData cubeData = new ProceduralBoxData(new Float3(1f, 1f, 1f));
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Box, cubeData);
                    matrix = Matrix34.Translation(0, 0.5f, 0);
                    break;
                case ProceduralTypes.Cylinder:
                    description = ContextMenuResource.CM_Cylinder;
                    // Cylinder, OpenCylinder and Tube share radius 0.5 and height offset 0.25, and
                    // differ only in the two flags: true/true, false/true and false/false.
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Cylinder, new ProceduralCylinderData(0.5f, 0.5f, true, true));
                    matrix = Matrix34.Translation(0, 0.25f, 0);
                    break;
                case ProceduralTypes.OpenCylinder:
                    description = ContextMenuResource.CM_OpenCylinder;
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Cylinder, new ProceduralCylinderData(0.5f, 0.5f, false, true));
                    matrix = Matrix34.Translation(0, 0.25f, 0);
                    break;
                case ProceduralTypes.Tube:
                    description = ContextMenuResource.CM_Tube;
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Cylinder, new ProceduralCylinderData(0.5f, 0.5f, false, false));
                    matrix = Matrix34.Translation(0, 0.25f, 0);
                    break;
                case ProceduralTypes.Plane:
                    description = ContextMenuResource.CM_Plane;
                    // Plane and PlaneHighTess use the same Y-normal plane through the origin and
                    // the same (-5, 5) range; the last argument is 1 here and 50 for the
                    // high-tessellation variant.
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Plane, new ProceduralPlaneData(Plane.FromNormalAndPoint(Float3.YAxis, Float3.Origin), new Float2(-5f, 5f), 1));
                    matrix = Matrix34.Translation(0, 0.01f, 0);
                    break;
                case ProceduralTypes.PlaneHighTess:
                    description = ContextMenuResource.CM_Complex_Plane;
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Plane, new ProceduralPlaneData(Plane.FromNormalAndPoint(Float3.YAxis, Float3.Origin), new Float2(-5f, 5f), 50));
                    matrix = Matrix34.Translation(0, 0.01f, 0);
                    break;
                case ProceduralTypes.Wall:
                    description = ContextMenuResource.CM_Wall;
                    // Walls use a Z-normal plane with a (-1, 1) range and are raised 0.5 instead
                    // of 0.01; WallHighTess differs only in its last argument of 50.
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Plane, new ProceduralPlaneData(Plane.FromNormalAndPoint(Float3.ZAxis, Float3.Origin), new Float2(-1f, 1f), 1));
                    matrix = Matrix34.Translation(0, 0.5f, 0);
                    break;
                case ProceduralTypes.WallHighTess:
                    description = ContextMenuResource.CM_Complex_Wall;
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Plane, new ProceduralPlaneData(Plane.FromNormalAndPoint(Float3.ZAxis, Float3.Origin), new Float2(-1f, 1f), 50));
                    matrix = Matrix34.Translation(0, 0.5f, 0);
                    break;
                case ProceduralTypes.Sphere:
                    description = ContextMenuResource.CM_Sphere;
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Sphere, new ProceduralSphereData(0.5f));
                    matrix = Matrix34.Translation(0, 0.5f, 0);
                    break;
                case ProceduralTypes.Torus:
                    description = ContextMenuResource.CM_Torus;
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Torus, new ProceduralTorusData(1f, 0.25f));
                    matrix = Matrix34.Translation(0, 0.25f, 0);
                    break;
                case ProceduralTypes.Gumdrop:
                    // This is the only case that reads param: it becomes ArcEnd, so
                    // CreateProceduralModel(Gumdrop, asProp) gives ArcEnd 1.
                    ProceduralGumdropData gumdropData = new ProceduralGumdropData();
                    gumdropData.InvertSurface = false;
                    gumdropData.Radius = 1f;
                    gumdropData.Imageheight = 0.5f;
                    gumdropData.ArcEnd = param;
                    description = ContextMenuResource.CM_Gumdrop;
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Gumdrop, gumdropData);
                    matrix = Matrix34.Identity;
                    break;
                case ProceduralTypes.Cone:
                    description = ContextMenuResource.CM_Cone;
                    // Cone, Arc, LineSquare, Line and Circle pass null shape data, leaving their
                    // parameters to the mesh handle.
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Cone, null);
                    matrix = Matrix34.Identity;
                    break;
                case ProceduralTypes.Arc:
                    description = ContextMenuResource.CM_Arc;
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Arc, null);
                    matrix = Matrix34.Identity;
                    break;
                case ProceduralTypes.Arrow:
                    description = ContextMenuResource.CM_Arrow;
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Arrow, new ProceduralArrowData(1f));
                    matrix = Matrix34.Identity;
                    break;
                case ProceduralTypes.LineSquare:
                    description = ContextMenuResource.CM_LineSquare;
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.LineSquare, null);
                    matrix = Matrix34.Identity;
                    break;
                case ProceduralTypes.Line:
                    description = ContextMenuResource.CM_Line;
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Line, null);
                    matrix = Matrix34.Identity;
                    break;
                case ProceduralTypes.Circle:
                    description = ContextMenuResource.CM_Circle;
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Circle, null);
                    matrix = Matrix34.Translation(0, 0.01f, 0);
                    break;
                case ProceduralTypes.Grid:
                    description = ContextMenuResource.CM_Grid;
                    // The grid is passed 1 and a 100 by 100 count; after creation it gets its
                    // shadow casting turned off below.
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Grid, new ProceduralGridData(1, new Int2(100, 100)));
                    matrix = Matrix34.Translation(0, 0.01f, 0);
                    break;                
                case ProceduralTypes.Empty:
                    description = ContextMenuResource.CM_Group;
                    // "Empty" produces a Combination mesh with a null payload and is named with
                    // the group label rather than a shape label.
                    meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Combination, null);
                    matrix = Matrix34.Identity;
                    break;      
                default:
                    throw new ApplicationException("Unhandled type");
            }

            // The localized label is only a base; the name manager turns it into the final name
            // for a ModelInstanceDataModel.
            description = this.objectNameManager.CreateName(typeof(ModelInstanceDataModel), description);

            // The single handle goes through the list overload, which also decides whether a
            // scene, model set or world becomes the parent.
            var dataModel = this.CreateModelInstanceFromMeshes(new List<MeshHandle> { meshHandle }, description, matrix, asProp);

            // select only the added item
            projectSelection.SelectOnly(dataModel);

            // Set it cast nothing
            if (proceduralType == ProceduralTypes.Grid)
            {
                // The draw state is cloned, edited and assigned back inside one composite command.
                // The instance's existing state object is left untouched, and the change is made
                // as a single property assignment.
                using (undoRedoManager.BeginCompositeCommand())
                {                    
                    ModelDrawState drawState = dataModel.ModelDrawState.Clone() as ModelDrawState;
                    drawState.CastShadows = false;
                    dataModel.ModelDrawState = drawState;
                }
            }

            // return the new datamodel
            return dataModel;
        }

        /// <summary>
        /// The name comes from the URI's file name without path or extension; for example
        /// ".../chair.fbx" gives "chair". The model uses the identity matrix and is never a prop.
        /// Unlike the procedural path, the name is not passed through the name manager, the
        /// operation counter is not touched, and the result is not selected.
        /// </summary>
        public IModelInstanceDataModel CreateModelFromUri(Uri uri)
        {
            
            var meshHandle = new UriMeshHandle() { Uri = uri };

            String description = UriOperations.ExtractFilenameWithoutPathOrExtension(uri);
            var dataModel = this.CreateModelInstanceFromMeshes(new List<MeshHandle> { meshHandle }, description, Matrix34.Identity, false);
            return dataModel;
        }

        public IModelInstanceDataModel CreateModelInstanceFromMeshes(IEnumerable<MeshHandle> meshHandles,
            String description, Matrix34 matrix, bool asProp)
        {
            // Each handle is wrapped with null for both extra construction settings, so callers
            // with plain handles reuse the overload below.
            var meshHandlesAndSettings = meshHandles.Select((MeshHandle meshHandle) => { return new MeshConstructionInfo(meshHandle, null, null); }).ToList();
            return CreateModelInstanceFromMeshes(meshHandlesAndSettings, description, matrix, asProp);

        }

        public IModelInstanceDataModel CreateModelInstanceFromMeshes(IEnumerable<MeshConstructionInfo> meshHandlesAndSettings,
    String description, Matrix34 matrix, bool asProp)
        {
            // Inventory parts are built from the meshes first; only then is the instance type and
            // parent decided.
            List<IInventoryPartDataModel> inventoryParts = modelHelpers.CreateInventoryParts(description, meshHandlesAndSettings);

            ModelInstanceTypes modelInstanceType = ModelInstanceTypes.Model;
            if (asProp)
            {
                modelInstanceType = ModelInstanceTypes.Prop;
            }

            // Props go under the current scene and fall back to the world when there is none.
            // Ordinary models go under the current model set and fall back to the world in the
            // same way. For example, asProp true with no current scene gives the current world as
            // parent.
            IBaseDataModel parentModelSetOrScene;
            {
                if (asProp)
                {
                    if (this.projectCurrents.CurrentScene == null)
                    {
                        parentModelSetOrScene = this.projectCurrents.CurrentWorld;
                    }
                    else
                    {
                        parentModelSetOrScene = this.projectCurrents.CurrentScene;
                    }
                }
                else
                {
                    if (this.projectCurrents.CurrentModelSet == null)
                    {
                        parentModelSetOrScene = this.projectCurrents.CurrentWorld;
                    }
                    else
                    {
                        parentModelSetOrScene = this.projectCurrents.CurrentModelSet;
                    }
                }
            }

            // The given matrix is the instance placement; the second matrix is always the identity
            // here.
            var dataModel = modelInstantiator.CreateModelForPartSet(inventoryParts, matrix, Matrix34.Identity, description, modelInstanceType, parentModelSetOrScene);
            return dataModel;
        }

        /// <summary>
        /// Builds a circle turntable under the given model set, centred under the parent's
        /// world-space bounds and named after the parent plus " Turntable". The radius comes either
        /// from the fixed default setting or from the bounds' horizontal half-diagonal scaled by
        /// the helpers' buffer percentage. Unlike the other model paths, the operation counter is
        /// not touched.
        /// </summary>
        public IModelInstanceDataModel CreateTurntableModel(IModelSetDataModel modelSet, IModelInstanceDataModel parent)
        {
            #region Size

            float turntableRadius;
            String modelInstanceName = parent.Name + " Turntable";
            MeshHandle meshHandle = new ProceduralMeshHandle(ProceduralMeshType.Circle, null);
            OrientedBox parentBoundingBox = this.modelHelpers.GetModelInstanceWorldSpaceBoundingBox(parent);            

            Float3 boundsCenter = parentBoundingBox.GetCenter();

            if (this.userSettings.UseDefaultTurntableSize)
            {
                turntableRadius = this.userSettings.DefaultTurntableSize;
            }
            else
            {                
                AxisAlignedBoundingBox aabb = parentBoundingBox.GetBoundingBox();
                // The half-extent has Y zeroed so only the X and Z spread sets the radius. For
                // example, min (-1, 0, -2) and max (1, 3, 2) give (1, 0, 2), whose magnitude is
                // about 2.236 before the buffer percentage is applied.
                Float3 halfVector = (aabb.max - aabb.min) * 0.5f;
                halfVector.Y = 0;
                turntableRadius = halfVector.Magnitude() * this.modelHelpers.TurntableBufferPercentage;
            }

            // A small fixed Y offset places the disc at 0.002 instead of 0, while X and Z follow
            // the parent bounds' centre.
            float turntableOffset = 0.002f;
            // Combines a uniform scale by the radius with a translation to the bounds centre at
            // the offset height.
            Matrix34 matrix = Matrix34.Scale(turntableRadius) * Matrix34.Translation(boundsCenter.X, turntableOffset, boundsCenter.Z);

            #endregion

            MeshConstructionInfo construction = new MeshConstructionInfo(meshHandle, null, null);

            List<IInventoryPartDataModel> inventoryParts = this.modelHelpers.CreateInventoryParts(modelInstanceName, new List<MeshConstructionInfo>() { construction });
            // Passed directly to the instantiator with ModelInstanceTypes.Turntable and the given
            // model set as parent, so no current-scene or current-world fallback applies.
            var dataModel = this.modelInstantiator.CreateModelForPartSet(inventoryParts, matrix, Matrix34.Identity, modelInstanceName, ModelInstanceTypes.Turntable, modelSet);
            return dataModel;
        }

        public ICutPlaneDataModel CreateCutPlane()
        {
            // The counter rises even when the method then returns null for lack of a current model
            // set.
            this.userSettings.OpsCounter++;
            if (this.projectCurrents.CurrentModelSet == null)
            {
                return null;
            }
            var cutPlaneCreator = this.context.Get<CutPlaneCreator>();
            return cutPlaneCreator.CreateAndAdd(this.undoRedoManager);
        }

        public IDecalDataModel CreateDecal()
        {
            return CreateDecal(false);
        }

        public IDecalDataModel CreateDecal(string pathToImage)
        {
            return CreateDecalWithPath(false, pathToImage);
        }

        /// <summary>
        /// The plain video variant passes an empty folder and zero frames; the image-sequence
        /// variant below passes an empty video path and its frame value instead.
        /// </summary>
        public IDecalDataModel CreateVideoTexture(string pathToVideo, string decalName = null)
        {
            return CreateVideoTexture(false, pathToVideo, string.Empty, 0, decalName);
        }
        
        public IDecalDataModel CreateImageSequenceVideoTexture(string pathToFolder, float frames, string decalName = null)
        {
            return CreateVideoTexture(true, string.Empty, pathToFolder, frames, decalName);
        }

        public IDecalDataModel CreateBumpDecal()
        {
            return CreateDecal(true);
        }

        /// <summary>
        /// Shared by CreateDecal and CreateBumpDecal. BumpMode is assigned on every call, so the
        /// creator uses the mode passed here.
        /// </summary>
        private IDecalDataModel CreateDecal(Boolean bumpMode)
        {
            this.userSettings.OpsCounter++;
            if (this.projectCurrents.CurrentModelSet == null)
            {
                return null;
            }
            var decalCreator = this.context.Get<DecalCreator>();
            decalCreator.BumpMode = bumpMode;
            return decalCreator.CreateAndAdd(this.undoRedoManager);
        }

        /// <summary>
        /// Same checks as CreateDecal(bool), but the creator receives the image path; the only
        /// public caller always passes bumpMode false.
        /// </summary>
        private IDecalDataModel CreateDecalWithPath(Boolean bumpMode, string pathToImage)
        {
            this.userSettings.OpsCounter++;
            if (this.projectCurrents.CurrentModelSet == null)
            {
                return null;
            }
            var decalCreator = this.context.Get<DecalCreator>();
            decalCreator.BumpMode = bumpMode;
            return decalCreator.CreateAndAdd(this.undoRedoManager, pathToImage);
        }

        /// <summary>
        /// Configures the video texture creator, then creates the decal in one of two ways. Image
        /// sequences run as a long job, with selection or an error message delivered by callbacks.
        /// Plain videos are created inline, selected and returned. The counter is incremented
        /// first, and null is returned when no model set is current.
        /// </summary>
        private IDecalDataModel CreateVideoTexture(bool isImageSequence, string pathToVideo, string pathToFolder, float frames, string decalName = null)
        {
            this.userSettings.OpsCounter++;
            if (this.projectCurrents.CurrentModelSet == null)
            {
                return null;
            }

            var videoTextureCreator = this.context.Get<VideoTextureCreator>();

            videoTextureCreator.IsImageSequence = isImageSequence;
                         
            // The frames argument is stored as SelectedFPS; plain videos pass 0.
            videoTextureCreator.SelectedFPS = frames;

            videoTextureCreator.OutputFrameFolder = pathToFolder;

            videoTextureCreator.VideoLocation = pathToVideo;

            // For image sequences pathToVideo is empty and GetExtension gives an empty string; the
            // ?? keeps the property non-null when the path itself is null.
            videoTextureCreator.VideoExtension = Path.GetExtension(pathToVideo) ?? string.Empty;

            if (isImageSequence)
            {
                // With no explicit name, the folder's last path segment is used; for example, a
                // folder ending in "walk" gives "walk".
                videoTextureCreator.VideoName = decalName ?? ((new DirectoryInfo(pathToFolder)).Name);

                // The created decal is handled only by the completion callback, so this branch
                // falls through and the method returns null.
                longJobManager.RunLongJob(() =>
                {
                    return videoTextureCreator.CreateAndAddWithoutSelection(undoRedoManager);
                }, (decal) =>
                {
                    if (decal != null)
                    {
                        // The selection is replaced outright with an array holding just the new
                        // decal; a null result leaves the selection unchanged.
                        projectSelection.Selection = new IDecalDataModel[] { decal };
                    }
                }, ex =>
                {
                    // Any failure in the job is reported with the same zero-frames asset-loading
                    // notification, whatever the exception was.
                    TextMessageBox.Show(NodePropertiesResource.DVT_Zero_Frames_Notif, NotificationButtons.OK, NotificationTypes.AssetLoadingError);
                });
            }
            else
            {
                // With no explicit name, the video's file name without extension is used.
                videoTextureCreator.VideoName = decalName ?? Path.GetFileNameWithoutExtension(pathToVideo);

                try
                {
                    var videoDecal = videoTextureCreator.CreateAndAddWithoutSelection(undoRedoManager);
                    if (videoDecal != null)
                    {
                        projectSelection.Selection = new IDecalDataModel[] { videoDecal };
                    }
                    return videoDecal;
                }
                catch (Exception _)
                {
                    // Any exception during inline creation is reported with the zero-frames
                    // notification and then ends in the null return below.
                    TextMessageBox.Show(NodePropertiesResource.DVT_Zero_Frames_Notif, NotificationButtons.OK, NotificationTypes.AssetLoadingError);                    
                }
            }
            
            return null;
        }

        #endregion //Public Methods

    }
}
