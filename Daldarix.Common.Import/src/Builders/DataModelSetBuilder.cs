/*
 * Turns an import data store and its import settings into a DataModelSet. The set holds a model
 * instance with a tree of part instances, inventory parts and materials, and then scene items
 * (cameras, backgrounds, plates, lights and decals) together with their animations.
 * BuildDataModelSet runs two passes. The model pass rebuilds the mapping applicator and walks the
 * joint mapping groups depth-first, making a part for each joint group and for each material group
 * that intersects it. The world pass then visits every scene node of each referenced source
 * flatly. Two dictionary fields carry naming counts and reusable inventory parts through one build
 * and are cleared by BuildDataModelSet. Animations from every step are merged into the set's
 * AnimationSetNameToAnimationsDictionary by animation set name.
 */
using Daldarix.Common.Interfaces.Import;
using Daldarix.LocalizationResources.CommonResources;
using System;
using System.Collections.Generic;
using System.Linq;

using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Asset.Import;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.ViewModels;
using IImportSettingsViewModel = Daldarix.Common.DataModel.ViewModels.IImportSettingsViewModel;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Import.Interfaces;
using Daldarix.Common.Import.Mapping;
using Daldarix.Common.Import.PropertyRegistrars;
using Daldarix.Common.Import.Utility;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Export;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Project.Nodes;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.Common.Import.Builders
{
    /// <summary>
    /// Besides the injected builders, the instance keeps two dictionaries that the private steps of
    /// a single BuildDataModelSet call share, so one build must finish before the next starts on
    /// the same instance.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class DataModelSetBuilder
    {
        /// <summary>
        /// Builds inventory materials, and through RetrieveOrCreateTextureDataModel also supplies
        /// the texture data models used by decals, backgrounds and plates.
        /// </summary>
        private readonly MaterialBuilder materialBuilder;

        /// <summary>
        /// Only its BumpMapsConverted and TextureSourceCache collections are used here, and they
        /// are emptied at the end of every build so their entries do not reach the next one.
        /// </summary>
        private readonly TextureBuilder textureBuilder;

        /// <summary>
        /// Builds decals against the model instances that already exist, which is why it is only
        /// called from the world pass, after the model pass has run.
        /// </summary>
        private readonly DecalBuilder decalBuilder;

        /// <summary>
        /// Returns a camera together with its animations keyed by animation set name;
        /// GenerateCamera merges those into the set.
        /// </summary>
        private readonly CameraBuilder cameraBuilder;

        /// <summary>
        /// Returns a light and its animations keyed by animation set name; GenerateScene adds the
        /// light to the scene's first light set.
        /// </summary>
        private readonly LightBuilder lightBuilder;

        /// <summary>
        /// Returns a background data model and its animations for a node's environment data.
        /// </summary>
        private readonly EnvironmentBuilder environmentBuilder;

        /// <summary>
        /// Turns registered animatable properties, or a node's local transformation, into
        /// animations keyed by animation set name; it serves part visibility, opacity and position.
        /// </summary>
        private readonly IAnimationBuilder animationBuilder;

        /// <summary>
        /// Searched on each recursion step for the first document context, whose IObjectNameManager
        /// produces unique part names using _allPartNodes.
        /// </summary>
        private readonly Daldarix.Common.Interfaces.Contexts.IShellBaseContext _shellContext;

        /// <summary>
        /// Its UseOldPartNamingOnImport flag chooses between naming material parts after the
        /// mapping group and naming them after an element of the material node's name path.
        /// </summary>
        private readonly Daldarix.Common.Interfaces.System.IUserSettings _userSettings;

        /// <summary>
        /// Maps a key from CreateInstanceString to the inventory part already made for it, so part
        /// instances with the same key share one inventory part. Entries are stored only when
        /// instancing is enabled, and the dictionary is cleared once the model pass ends.
        /// </summary>
        private Dictionary<string, InventoryPartDataModel> _partNameToPartDataModelsDict
            = new Dictionary<string, InventoryPartDataModel>();
        
        /// <summary>
        /// Name-to-count table that the name manager uses when creating part names. When it holds a
        /// count above 1 for a material node name, that count is appended to the name. It is
        /// cleared at the start of every build.
        /// </summary>
        private Dictionary<string, int> _allPartNodes = new Dictionary<string, int>();

        /// <summary>
        /// Keeps the collaborators as given. Each one is later dereferenced without a null check,
        /// so all of them must be supplied.
        /// </summary>
        public DataModelSetBuilder(
            IAnimationBuilder animationBuilder,
            MaterialBuilder materialBuilder,
            LightBuilder lightBuilder,
            EnvironmentBuilder environmentBuilder,
            TextureBuilder textureBuilder,
            DecalBuilder decalBuilder,
            CameraBuilder cameraBuilder,
            Daldarix.Common.Interfaces.Contexts.IShellBaseContext _shellContext,
            Daldarix.Common.Interfaces.System.IUserSettings userSettings)
        {
            this.textureBuilder = textureBuilder;
            this.decalBuilder = decalBuilder;
            this.cameraBuilder = cameraBuilder;
            this.animationBuilder = animationBuilder;
            this.materialBuilder = materialBuilder;
            this.lightBuilder = lightBuilder;
            this.environmentBuilder = environmentBuilder;
            this._shellContext = _shellContext;
            this._userSettings = userSettings;
        }

        /// <summary>
        /// Builds a DataModelSet from the provided exchange scene tree.
        /// </summary>
        /// <param name="dataStore"></param>
        /// <param name="importSettings"></param>
        /// <param name="importMappingApplicator"></param>
        /// <param name="importSettingsViewModel"></param>
        /// <returns></returns>
        public DataModelSet BuildDataModelSet(IImportDataStore dataStore, ImportSettings importSettings, IImportMappingApplicator importMappingApplicator,
            IImportSettingsViewModel importSettingsViewModel)
        {
            // A new set is made on every call, so sets returned by earlier builds are never
            // changed by later ones.
            DataModelSet saveDataModelSet = new DataModelSet();

            //(This is necessary when the user selects 'Reimport' since there is no guarantee that the mapping has been
            //updated after the user has modified the import mapping view).
            if (importMappingApplicator == null)
            {
                importMappingApplicator = new ImportMappingApplicator();
            }
            // Must run before the model pass, because GetIntersectionNodeIds reads the
            // material/joint intersections computed here from the current mappings and data store.
            importMappingApplicator.Rebuild(importSettings.MaterialMapping, importSettings.JointMapping, dataStore);
            // Emptied before any part is named, so names created by an earlier build do not add
            // numeric suffixes to this one.
            _allPartNodes.Clear();
            // Runs first because it creates the ModelInstanceDataModel that decals built in the
            // world pass are attached to.
            GenerateModelAndInventorySubtrees(dataStore, importSettings, importMappingApplicator, importSettingsViewModel, saveDataModelSet);
            // Inventory part reuse only matters inside the model pass, so its table is emptied
            // before the world pass.
            _partNameToPartDataModelsDict.Clear();
            // Adds cameras, the scene, backgrounds, plates, lights and decals on top of the model
            // built above.
            GenerateWorldSubtree(dataStore, importSettings, importSettingsViewModel, saveDataModelSet);
            // The texture builder caches are emptied after both passes, so what this build
            // resolved does not reach the next build.
            textureBuilder.BumpMapsConverted.Clear();
            textureBuilder.TextureSourceCache.Clear();
            return saveDataModelSet;
        }
        
        /// <summary>
        /// Creates the single model instance, when geometry is imported, and then recurses over
        /// each root joint mapping group. The material cache and the Guid-to-part lookup are
        /// created here so that every recursion step shares them.
        /// </summary>
        private void GenerateModelAndInventorySubtrees(IImportDataStore dataStore, ImportSettings importSettings, IImportMappingApplicator importMappingApplicator, 
            IImportSettingsViewModel importSettingsViewModel, DataModelSet dataModelSet)
        {
            // An empty joint mapping is an error, not an empty import. Because this check comes
            // before the referenced-file checks, it throws even when there is nothing to import.
            if (importSettings.JointMapping.RootGroupCount == 0)
            {
                throw new ApplicationException("JointMapping must contain at least one group");
            }

            //If there are no imported files to reference, simply return; there is nothing to do.
            IList<Uri> referencedSceneUris = dataStore.GetReferencedUris();
            // Uses the data store's referenced uris, while the world pass uses the uris from the
            // import settings.
            if (referencedSceneUris.Count == 0)
            {
                return;
            }
            
            // When the data store has no scene-node id trees, no model and no parts are created.
            if(dataStore.Info.GetSceneNodeIdTrees().Count == 0)
            {
                return;
            }

            // Only the root of the first tree is read here, and only to name the model.
            SceneNodeData sceneNodeData = dataStore.GetData(dataStore.Info.GetSceneNodeIdTrees()[0].Data);

            //Creates a ModelInstanceDataModel and sets its mesh offset.
            if (importSettingsViewModel.ImportGeometry == true)
            {
                // Falls back to the first referenced file's name without its extension; for
                // example, with no ModelData and a local path ending in car.fbx, the model is
                // named car.
                string modelName = sceneNodeData.ModelData != null ? sceneNodeData.ModelData.Name : System.IO.Path.GetFileNameWithoutExtension(referencedSceneUris[0].LocalPath);
                // When the coordinate options are shown, the mesh offset comes from the axes and
                // unit the user picked; otherwise the data store's own coordinate system matrix is
                // used as is.
                ModelInstanceDataModel model = new ModelInstanceDataModel
                {
                    Name = modelName,
                    MeshOffset = importSettingsViewModel.ShowCordinateOptions == true ? CreateMeshOffset(importSettingsViewModel) : dataStore.Info.CoordinateSystemMatrix,
                };
                // The recursive step takes the last entry of ModelInstances as its model, so this
                // add must come before the recursion. When geometry is not imported, no model
                // exists and no part instances are made.
                dataModelSet.ModelInstances.Add(model);
            }

            //The dictionary lets us know when given material nodes are the same so we don't need to 
            //create multiple inventory items.
            var materialNameToNodeDictionary = new Dictionary<MaterialData, IInventoryMaterialDataModel>();
            // Lets a child group find its parent's part instance by Guid. Groups are visited
            // depth-first and each part is registered before its children recurse, so a parent is
            // always found if it produced a part.
            var guidToPartInstanceDmDict = new Dictionary<Guid, IPartInstanceDataModel>();
            // Each root group starts its own depth-first walk; all walks share the material cache
            // and the Guid-to-part lookup.
            foreach (IImportMappingGroup jointMappingGroup in importSettings.JointMapping.GetRootGroups())
            {
                GenerateModelAndInventorySubtreesRecursively(jointMappingGroup, dataStore, importSettings, importMappingApplicator,
                    importSettingsViewModel, dataModelSet, materialNameToNodeDictionary, guidToPartInstanceDmDict);
            }
        }

        /// <summary>
        /// Builds the matrix to use when importing geometry. The origin of the new matrix should always be the
        /// same as the origin in the datastore. The new matrix should describe a change of basis for the mesh
        /// basis from the input basis (described by the import settings) to the application's basis.
        /// </summary>
        /// <returns>A new matrix that still has the same poistion as the old matrix, but that should have
        /// the rotation (and possibly translation) of world. (y is up, z is inward, x is to the right).</returns>
        /// <param name="settings"></param>
        private Matrix34 CreateMeshOffset(IImportSettingsViewModel settings)
        {
            // Stays zero if the setting matches none of the listed axes.
            Float3 vertical = new Float3();
            Float3 depth = new Float3();
            Matrix34 units = new Matrix34();

            // The vertical axis is taken as given, while the depth axis below is taken negated.
            switch (settings.VerticalAxis)
            {
                case CoordinateAxes.X_Axis:
                    vertical = Float3.XAxis;
                    break;
                case CoordinateAxes.Y_Axis:
                    vertical = Float3.YAxis;
                    break;
                case CoordinateAxes.Z_Axis:
                    vertical = Float3.ZAxis;
                    break;
            }

            // Depth is negated here and negated back when passed as the third basis vector, so the
            // chosen depth axis itself fills that slot.
            switch (settings.DepthAxis)
            {
                case CoordinateAxes.X_Axis:
                    depth = Float3.NegXAxis;
                    break;
                case CoordinateAxes.Y_Axis:
                    depth = Float3.NegYAxis;
                    break;
                case CoordinateAxes.Z_Axis:
                    depth = Float3.NegZAxis;
                    break;
            }

            // With the usual cross product, a vertical of Y and a depth of Z give depth = -Z and
            // latteral = Cross(-Z, Y) = X, so the basis is X, Y, Z and the rotation is the
            // identity.
            Float3 latteral = Float3.Cross(depth,vertical);
            Matrix34 result = new Matrix34(latteral,vertical,-depth,Float3.Origin);
            
            // Scales from the chosen unit to meters; for example, Inches gives 0.0254, so 100
            // units in the file become 2.54.
            switch (settings.Unit)
            {
                case Units.Millimeters:
                    units = Matrix34.BuildScaleMatrix(0.001f);
                    break;
                case Units.Centimeters:
                    units = Matrix34.BuildScaleMatrix(0.01f);
                    break;
                case Units.Meters:
                    units = Matrix34.BuildScaleMatrix(1.0f);
                    break;
                case Units.Feet:
                    units = Matrix34.BuildScaleMatrix(0.3048f);
                    break;
                case Units.Inches:
                    units = Matrix34.BuildScaleMatrix(0.0254f);
                    break;
            }

            // The scale is uniform, so the order of the product does not change the result. For
            // example, Y up, Z depth and Centimeters give the identity basis scaled by 0.01.
            return result * units;
        }
    
            
        /// <summary>
        /// Generates the subtree used for exists strictly for decorations purposes.
        /// </summary>
        /// <param name="dataStore"></param>
        /// <param name="importSettings"></param>
        /// <param name="importSettingsViewModel"></param>
        /// <param name="dataModelSet"></param>
        private void GenerateWorldSubtree(IImportDataStore dataStore, ImportSettings importSettings, IImportSettingsViewModel importSettingsViewModel, 
            DataModelSet dataModelSet)
        {
            //Build a scene file list
            string fileList = string.Empty;
            // Uses the import settings' uri list, unlike the model pass, which reads the data
            // store's list.
            IList<Uri> referencedSceneUris = importSettings.GetReferencedUris();
            foreach (Uri uri in referencedSceneUris)
            {
                if (fileList.Length > 0)
                    fileList += "/";
                fileList += uri.ToString();
            }

            // Times the world pass as one unit named "Generating world".
            using (new Daldarix.Common.Base.Diagnostics.FunctionTimer("Generating world"))
            {
                foreach (Uri referencedSceneUri in referencedSceneUris)
                {
                    // Each referenced source is traversed with its own data source and info.
                    IImportDataSource importDataSource = dataStore.GetDataSource(referencedSceneUri);
                    
                    // do a flat traversal of the node tree
                    foreach (SceneNodeId sceneNodeId in importDataSource.Info.GetSceneNodeIds())
                    {
                        SceneNodeData sceneNodeData = importDataSource.GetData(sceneNodeId);

                        // The order of these three calls matters. GenerateCamera reads the first
                        // scene, which GenerateScene creates only on the first node it handles
                        // with ImportScenes set, so a camera on the very first visited node gets a
                        // null scene.
                        GenerateCamera(importSettings, importSettingsViewModel, importDataSource.Info, 
                            dataModelSet, sceneNodeData);
                        GenerateScene(importSettings, importSettingsViewModel, dataModelSet, sceneNodeData);
                        GenerateDecal(importSettingsViewModel, dataModelSet, sceneNodeData);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one decal for a node that has decal data, but only when decals are imported.
        /// </summary>
        private void GenerateDecal(IImportSettingsViewModel importSettingsViewModel, DataModelSet dataModelSet,
            SceneNodeData sceneNodeData)
        {
            if (importSettingsViewModel.ImportDecals == true && sceneNodeData.DecalData != null)
            {
                // A null result from the decal builder means the node yields no decal, and nothing
                // is added to the set.
                DecalDataModel decalDataModel = decalBuilder.BuildDecal(sceneNodeData, dataModelSet.ModelInstances);
                if (decalDataModel == null)
                {
                    return;
                }
                // The decal texture is always requested as a color texture, the same usage the
                // transparency texture gets below.
                decalDataModel.Texture = materialBuilder.RetrieveOrCreateTextureDataModel(dataModelSet, sceneNodeData.DecalData.DecalTexture, TextureUsage.Color);
                // A transparency texture switches the decal to an alpha mask read from file and
                // carries over its invert flag; without one, the mask type is left as the builder
                // set it.
                if (sceneNodeData.DecalData.TransparencyTexture != null)
                {
                    decalDataModel.TransparencyTexture = materialBuilder.RetrieveOrCreateTextureDataModel(dataModelSet,
                        sceneNodeData.DecalData.TransparencyTexture, TextureUsage.Color);
                    decalDataModel.InvertTransparencyTexture = sceneNodeData.DecalData.InvertTransparencyTexture;
                    decalDataModel.DecalImageMaskType = DecalMaskType.AlphaMaskFromFile;
                }

                dataModelSet.Decals.Add(decalDataModel);
            }
        }

        /// <summary>
        /// Camera nodes are also built when only animations are requested, so camera animations are
        /// imported even with ImportCameras off.
        /// </summary>
        private void GenerateCamera(ImportSettings importSettings, IImportSettingsViewModel importSettingsViewModel, 
            IImportDataSourceInfo importDataSourceInfo, DataModelSet dataModelSet, SceneNodeData sceneNodeData)
        {            
            if (importSettingsViewModel.ImportCameras || importSettingsViewModel.ImportAnimations)
            {
                if (sceneNodeData.CameraData != null)
                {
                    SceneDataModel scene = dataModelSet.Scenes.FirstOrDefault();

                    DataModelWithAnimations<CameraDataModel> camera =
                        cameraBuilder.BuildCameraWithAnimations(sceneNodeData, importSettings, importSettingsViewModel, importDataSourceInfo, scene);
                    // Each animation is attached to the camera and also appended to the set-wide
                    // list for its set name; that list is created the first time a name appears.
                    if (camera.AnimationSetNameDictionary.Keys.Count > 0)
                    {
                        foreach (var key in camera.AnimationSetNameDictionary.Keys)
                        {
                            var animation = camera.AnimationSetNameDictionary[(key)];
                            camera.DataModel.AddAnimation(animation);
                            if (!dataModelSet.AnimationSetNameToAnimationsDictionary.ContainsKey(key))
                            {
                                dataModelSet.AnimationSetNameToAnimationsDictionary.Add(key, new List<IAnimationDataModel>());
                            }
                            dataModelSet.AnimationSetNameToAnimationsDictionary[key].Add(animation);
                        }
                    }
                    // Every camera node becomes a camera in the set; which one is activated is
                    // decided separately below.
                    dataModelSet.Cameras.Add(camera.DataModel);
                    // The first camera in traversal order that asks to be activated wins, and
                    // later ones do not replace it.
                    if (sceneNodeData.CameraData.ActivateAfterImport && dataModelSet.CameraToActivate == null)
                    {
                        dataModelSet.CameraToActivate = camera.DataModel;
                    }
                }
            }
        }

        /// <summary>
        /// Handles scene-level data for one node. All nodes share one scene, created on demand, and
        /// one light set. Backgrounds, backplates, foreplates and lights are each gated by their
        /// own import flag and by the node data they need.
        /// </summary>
        private void GenerateScene(ImportSettings importSettings, IImportSettingsViewModel importSettingsViewModel, 
            DataModelSet dataModelSet, SceneNodeData nodeData)
        {
            if (importSettingsViewModel.ImportScenes)
            {
                // A single scene is shared by every node and every source; it is created the first
                // time this runs with ImportScenes set.
                SceneDataModel scene = dataModelSet.Scenes.FirstOrDefault();
                if (scene == null)
                {
                    scene = new SceneDataModel {Name = "Imported Scene"};
                    dataModelSet.Scenes.Add(scene);
                }

                if (importSettingsViewModel.ImportHdriBackgrounds && nodeData.EnvironmentData != null)
                {
                    // An environment is used when it has a texture, or when its name equals the
                    // C_Sunlight resource formatted with an empty argument and trimmed; that
                    // second case is allowed through without a texture.
                    if ((nodeData.EnvironmentData.EnvironmentTextureData != null) || (nodeData.EnvironmentData.Name == string.Format(CommonResource.C_Sunlight, "").Trim()))
                    {
                        var textureDataModel = materialBuilder.RetrieveOrCreateTextureDataModel(dataModelSet, nodeData.EnvironmentData.EnvironmentTextureData, TextureUsage.Color);
                        if (textureDataModel != null || (nodeData.EnvironmentData.Name == string.Format(CommonResource.C_Sunlight, "").Trim()))
                        {
                            var backgroundWithAnimsAsAPair = environmentBuilder.BuildEnvironmentWithAnimations(nodeData.EnvironmentData, nodeData.SceneNodeId,
                                importSettings, importSettingsViewModel);
                            BackgroundDataModel backgroundDataModel = backgroundWithAnimsAsAPair.DataModel;
                            // Only the default value of the animatable background color is copied,
                            // component by component, into the color.
                            backgroundDataModel.BackgroundColor = new Daldarix.Common.Base.Types.Color4F(
                                nodeData.EnvironmentData.BackgroundColor.DefaultValue.X,
                                nodeData.EnvironmentData.BackgroundColor.DefaultValue.Y,
                                nodeData.EnvironmentData.BackgroundColor.DefaultValue.Z,
                                nodeData.EnvironmentData.BackgroundColor.DefaultValue.W);
                            // Both Map and Ibl environments become sphere backgrounds; any other
                            // type keeps the type the environment builder set.
                            if (nodeData.EnvironmentData.Type == EnvironmentData.EnvironmentType.Map)
                            {
                                backgroundDataModel.BackgroundType = Daldarix.Common.Project.Base.BackgroundType.Sphere;
                            }
                            else if (nodeData.EnvironmentData.Type == EnvironmentData.EnvironmentType.Ibl)
                            {
                                backgroundDataModel.BackgroundType = Daldarix.Common.Project.Base.BackgroundType.Sphere;
                            }

                            // Merged in the same way as camera animations: attached to the
                            // background and appended per set name.
                            if (backgroundWithAnimsAsAPair.AnimationSetNameDictionary.Keys.Count > 0)
                            {
                                foreach (string key in backgroundWithAnimsAsAPair.AnimationSetNameDictionary.Keys)
                                {
                                    var anim = backgroundWithAnimsAsAPair.AnimationSetNameDictionary[(key)];
                                    backgroundDataModel.AddAnimation(anim);
                                    if (!dataModelSet.AnimationSetNameToAnimationsDictionary.ContainsKey(key))
                                    {
                                        dataModelSet.AnimationSetNameToAnimationsDictionary.Add(key, new List<IAnimationDataModel>());
                                    }
                                    dataModelSet.AnimationSetNameToAnimationsDictionary[key].Add(anim);
                                }
                            }

                            // The texture is set after the background is added to the scene; in
                            // the sunlight case it may be null.
                            scene.AddBackground(backgroundDataModel);
                            backgroundDataModel.Texture = textureDataModel;
                        }
                    }
                }

                // Each environment with a background plate texture adds its own plate, so several
                // nodes give several plates.
                if (importSettingsViewModel.ImportBackplates && nodeData.EnvironmentData != null &&
                    nodeData.EnvironmentData.BackgroundPlateTextureData != null)
                {
                    var textureDataModel = materialBuilder.RetrieveOrCreateTextureDataModel(dataModelSet, nodeData.EnvironmentData.BackgroundPlateTextureData, TextureUsage.Color);
                    BackgroundPlateDataModel backgroundPlateDataModel = new BackgroundPlateDataModel
                    {
                        Name = nodeData.EnvironmentData.BackgroundPlateName ?? nodeData.EnvironmentData.Name + " Backplate",
                        Texture = textureDataModel,
                        TextureOperations = new TextureOperations(),
                        CanBeLiveUpdated = true,
                        FillBackground = nodeData.EnvironmentData.BackgroundPlateFitToCamera
                    };
                    scene.AddBackgroundPlate(backgroundPlateDataModel);
                }
                // Foreground plates are gated by the same ImportBackplates flag as background
                // plates.
                if (importSettingsViewModel.ImportBackplates && nodeData.EnvironmentData != null &&
                    nodeData.EnvironmentData.ForegroundPlateTextureData != null)
                {
                    string foreplateName = nodeData.EnvironmentData.Name + " Foreplate";
                    var textureDataModel = materialBuilder.RetrieveOrCreateTextureDataModel(dataModelSet, nodeData.EnvironmentData.ForegroundPlateTextureData, TextureUsage.Color);
                    ForegroundPlateDataModel foregroundPlateDataModel = new ForegroundPlateDataModel
                    {
                        Name = foreplateName,
                        Texture = textureDataModel,
                        TextureOperations = new TextureOperations(),
                    };
                    scene.AddForegroundPlate(foregroundPlateDataModel);
                }
                if (importSettingsViewModel.ImportLights && nodeData.LightData != null)
                {
                    // Lights go into the scene's first light set, and one named "Imported Light
                    // Set" is created if the scene has none.
                    LightSetDataModel lightSet = (LightSetDataModel) scene.LightSets.FirstOrDefault();
                    if (lightSet == null)
                    {
                        lightSet = new LightSetDataModel { Name = "Imported Light Set" };
                        scene.AddLightSet(lightSet);
                    }

                    DataModelWithAnimations<LightDataModel> lightWithAnimsAsAPair = lightBuilder.BuildLightWithAnimations(nodeData.LightData, nodeData.SceneNodeId, importSettings, importSettingsViewModel);
                    LightDataModel light = lightWithAnimsAsAPair.DataModel;
                    // Merged like the other animations: attached to the light and appended per set
                    // name.
                    if (lightWithAnimsAsAPair.AnimationSetNameDictionary.Keys.Count > 0)
                    {
                        foreach (string key in lightWithAnimsAsAPair.AnimationSetNameDictionary.Keys)
                        {
                            var anim = lightWithAnimsAsAPair.AnimationSetNameDictionary[(key)];
                            light.AddAnimation(anim);
                            if (!dataModelSet.AnimationSetNameToAnimationsDictionary.ContainsKey(key))
                            {
                                dataModelSet.AnimationSetNameToAnimationsDictionary.Add(key, new List<IAnimationDataModel>());
                            }
                            dataModelSet.AnimationSetNameToAnimationsDictionary[key].Add(anim);
                        }
                    }
                    lightSet.AddLight(light);
                }
            }
        }

        /// <summary>
        /// Used intenrally to recursively build the dataModelSet from the provided tree
        /// </summary>
        /// <param name="jointMappingGroup"></param>
        /// <param name="importDataStore"></param>
        /// <param name="importSettings"></param>
        /// <param name="mappingApplicator"></param>
        /// <param name="importSettingsViewModel"></param>
        /// <param name="dataModelSet"></param>
        /// <param name="materialNameToNodeDictionary"></param>
        /// <param name="guidToPartInstanceDmDict"></param>
        private void GenerateModelAndInventorySubtreesRecursively(IImportMappingGroup jointMappingGroup, IImportDataStore importDataStore, ImportSettings importSettings, IImportMappingApplicator mappingApplicator, 
            IImportSettingsViewModel importSettingsViewModel, DataModelSet dataModelSet, IDictionary<MaterialData, IInventoryMaterialDataModel> materialNameToNodeDictionary,
            IDictionary<Guid, IPartInstanceDataModel> guidToPartInstanceDmDict)
        {
            // Stays null when geometry is not imported or the group is named "*", and then the
            // material parts below get no parent part.
            PartInstanceDataModel partInstanceDataModel = null;

            ModelInstanceDataModel modelInstanceDataModel = null;

            // Declared outside the material loop, so after a group picks a node it keeps that node
            // for later material groups that find no material of their own.
            SceneNodeId sceneNodeIdToUseForMaterial = null;

            // Yields null when there is no document context; the CreateName calls below need one
            // to exist.
            IObjectNameManager nameManager = _shellContext.FindAllDescendentsInclusive<Daldarix.Common.Interfaces.Contexts.IDocumentBaseContext>().FirstOrDefault()?.Get<IObjectNameManager>();

            if (importSettingsViewModel.ImportGeometry == true)
            {
                // Set up the part node instance.  It is set up only if there is geometry associated with the part, so
                // empty joints are not set up in the part and model hierarchy

                modelInstanceDataModel = dataModelSet.ModelInstances[dataModelSet.ModelInstances.Count - 1];
                
                // create the part node instances 
                if (jointMappingGroup.Name != "*")
                {
                    partInstanceDataModel = new PartInstanceDataModel();
                    // Names go through the name manager with the shared count table, so repeated
                    // joint names come out distinct.
                    string partName = nameManager.CreateName(jointMappingGroup.Name, _allPartNodes);
                    partInstanceDataModel.Name = partName;
                    partInstanceDataModel.Model = modelInstanceDataModel;
                    partInstanceDataModel.Guid = jointMappingGroup.Guid;
                    // Registered before the children recurse, so each child group can find this
                    // part as its parent.
                    guidToPartInstanceDmDict[partInstanceDataModel.Guid] = partInstanceDataModel;
                    modelInstanceDataModel.AddPart(partInstanceDataModel);
                    IPartInstanceDataModel parent;
                    // A part whose parent group produced no part (for example "*") stays at the
                    // root of the model.
                    if (jointMappingGroup.Parent != null
                        && guidToPartInstanceDmDict.TryGetValue(jointMappingGroup.Parent.Guid, out parent))
                    {
                        partInstanceDataModel.Parent = parent;
                    }

                    // setup part transformations and animations
                    SetupPartNodeTransformationsAndAnimations(partInstanceDataModel, jointMappingGroup, importDataStore, 
                        importSettingsViewModel, dataModelSet);
                }
            }
            
            //Create a part for every material that this node maps to.
            foreach (IImportMappingGroup materialMappingGroup in importSettings.MaterialMapping.GetAllGroups())
            {
                // These are the scene nodes that belong to both this material group and this joint
                // group; an empty list gives no part for this material.
                IList<SceneNodeId> intersectionNodeIds = mappingApplicator.GetIntersectionNodeIds(materialMappingGroup.Guid, jointMappingGroup.Guid);
                                
                bool meshPresent = false;
                bool textureCoordinatePresent = false;
                AxisAlignedBoundingBox accumulatedMeshBox = new AxisAlignedBoundingBox();
                accumulatedMeshBox.SetAccumulationStartValues();
                MaterialData materialDataToUse = null;
                IInventoryMaterialDataModel materialDataModel = null;
                TextureCoordinateMapping proceduralTextureMappingToUse = null;
                
                //Hack: For now, we are only using one SceneNodeId to retrieve the material and texture.
                //      In the future we may want to allow for multiple materials & textures which we
                //      will need to average in some way.

                foreach (SceneNodeId sceneNodeId in intersectionNodeIds)
                {
                    SceneNodeData nodeData = importDataStore.GetData(sceneNodeId);
                    // A mesh counts as present only if it has at least one polygon.
                    if (nodeData.MeshData != null && nodeData.MeshData.Polygons.Count > 0)
                    {
                        meshPresent = true;

                        // Picks the first material whose name is a prefix of the mapping group
                        // name; for example, group "Chrome 2" matches material "Chrome". Once a
                        // material is found on an earlier node, later nodes skip this search and
                        // also the texture coordinate check inside this branch.
                        if (materialDataToUse == null && nodeData.MeshData.GeometryLayerData != null)
                        {
                            foreach (GeometryLayerData layerData in nodeData.MeshData.GeometryLayerData)
                            {
                                if (layerData.Materials != null)
                                {
                                    foreach (MaterialData materialData1 in layerData.Materials.Data)
                                    {
                                        // why are material names starting with the mapping node name
                                        // and not being equal?  The Robot scene shows an example of this
                                        if (materialMappingGroup.Name.StartsWith(materialData1.Name))
                                        {
                                            materialDataToUse = materialData1;
                                            sceneNodeIdToUseForMaterial = sceneNodeId;
                                            break;
                                        }
                                    }
                                }
                                if (materialDataToUse != null)
                                {
                                    // Stops at the first layer that produced a match, so earlier
                                    // layers take priority.
                                    break;
                                }
                            }
                            // Texture coordinates count as present if any layer has at least one
                            // coordinate.
                            foreach (GeometryLayerData layerData in nodeData.MeshData.GeometryLayerData)
                            {
                                if (layerData.TextureCoordinates != null && layerData.TextureCoordinates.Data.Count > 0)
                                {
                                    textureCoordinatePresent = true;
                                    break;
                                }
                            }
                        }
                        // Vertex bounds are gathered only while no texture coordinates have been
                        // seen; they feed the box mapping used when the mesh has no coordinates.
                        if (!textureCoordinatePresent)
                        {
                            foreach (Exchange.Common.Types.Float4 vertex in nodeData.MeshData.Vertices)
                            {
                                accumulatedMeshBox.ExpandToInclude(new Float3(vertex.X, vertex.Y, vertex.Z));
                            }
                        }
                    }
                    // A NURBS surface counts as geometry without any polygon check and never
                    // widens the bounding box.
                    if (nodeData.NurbsSurfaceData != null)
                    {
                        meshPresent = true;
                        if (materialDataToUse == null && nodeData.NurbsSurfaceData.GeometryLayerData != null)
                        {
                            foreach (GeometryLayerData layerData in nodeData.NurbsSurfaceData.GeometryLayerData)
                            {
                                if (layerData.Materials != null)
                                {
                                    foreach (MaterialData materialData1 in layerData.Materials.Data)
                                    {
                                        // Unlike the mesh search, this loop does not break, so the
                                        // last matching material on the surface is the one kept.
                                        if (materialMappingGroup.Name.StartsWith(materialData1.Name))
                                        {
                                            materialDataToUse = materialData1;
                                            sceneNodeIdToUseForMaterial = sceneNodeId;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                proceduralTextureMappingToUse = null;

                // Materials are reused by MaterialData key, so a material shared by several groups
                // is built and added to the set only once.
                if (importSettingsViewModel.ImportMaterials && materialDataToUse != null)
                {
                    if (materialNameToNodeDictionary.ContainsKey(materialDataToUse))
                    {
                        materialDataModel = materialNameToNodeDictionary[materialDataToUse];
                    }
                    else
                    {
                        materialDataModel = GenerateMaterialAndTextureData(materialDataToUse, importSettings,
                        importSettingsViewModel, dataModelSet, sceneNodeIdToUseForMaterial, importSettingsViewModel.IgnoreTextureReferences);
                        materialNameToNodeDictionary.Add(materialDataToUse, materialDataModel);
                    }

                    // A procedural mapping from the material's textures takes priority over the
                    // mesh-bounds fallback below.
                    proceduralTextureMappingToUse = BuildTextureMappingFromTextureData(materialDataToUse);
                }

                // If a mesh is found and the modelInstanceDataModel was built, create unique partInstance datamodel,                   
                if (meshPresent && modelInstanceDataModel!=null && importSettingsViewModel.ImportGeometry == true)
                {

                    // Ignore geometry that came from Scene Floor
                    if (!(sceneNodeIdToUseForMaterial?.Name.ToString().Contains("Scene Floor") ?? false) || importSettingsViewModel.ImportScenes)
                    {
                        string baseName = materialMappingGroup.Name;

                        // The last parameter establishes whether or not we are actually putting the part in the save datamodelset.  if
                        // not, we simply want to retrieve the inventory item associated with this part (this is the case when grouping 
                        // non part based nodes).
                        bool newPartInstanceRequired = importSettings.JointMapping.GroupingMode != ImportMaterialMappingGroupingTypes.Material ||
                            partInstanceDataModel == null || partInstanceDataModel.InventoryPart != null || partInstanceDataModel.Material != null;
                        // Decals are marked only when decals are imported and the chosen material
                        // node reports one.
                        bool includeDecalsForPart = sceneNodeIdToUseForMaterial != null && importSettingsViewModel.ImportDecals && sceneNodeIdToUseForMaterial.DecalPresent;

                        // Because different part inventory items can be distinguished by submesh indices, which we don't
                        // have access to in this context, we must add the index numbering now.
                        string materialNodeName = _userSettings.UseOldPartNamingOnImport ||
                                                  sceneNodeIdToUseForMaterial == null ||
                                                  sceneNodeIdToUseForMaterial.Name.Depth < 2
                            ? baseName
                            : sceneNodeIdToUseForMaterial.Name.NameAtElement(sceneNodeIdToUseForMaterial.Name.Depth - 2);

                        int numberOfMaterialNodes;
                        // For example, "Body" with a stored count of 3 becomes "Body 3", and then
                        // gets " - " and the C_Part resource appended.
                        if (_allPartNodes.TryGetValue(materialNodeName, out numberOfMaterialNodes)                            
                            && numberOfMaterialNodes > 1)
                        {
                            materialNodeName += " " + numberOfMaterialNodes;
                        }

                        materialNodeName += " - " + CommonResource.C_Part;

                        // The final name is made unique through the name manager, which uses the
                        // same count table.
                        string fullItemName = nameManager.CreateName(materialNodeName, _allPartNodes);
                        PartInstanceDataModel newPartInstanceDataModel = newPartInstanceRequired
                            ? new PartInstanceDataModel
                            {
                                Name = fullItemName,
                                Model = modelInstanceDataModel,
                                DecalPresent = includeDecalsForPart,
                            }
                            : partInstanceDataModel;

                        if (materialDataModel != null)
                        {
                            newPartInstanceDataModel.Material = materialDataModel;
                            newPartInstanceDataModel.ImportedMaterialName = materialDataModel.Name;
                        }
                        if (newPartInstanceRequired)
                        {
                            modelInstanceDataModel.AddPart(newPartInstanceDataModel);
                        }

                        // The part keeps its own copy of the intersecting node ids.
                        newPartInstanceDataModel.SceneNodeIds = intersectionNodeIds.ToList();

                        // Inventory parts are looked up by the intersecting nodes' names, so with
                        // instancing on, parts made from the same source nodes share one inventory
                        // part, which keeps the first part's name.
                        InventoryPartDataModel inventoryPartDataModel = RetrieveOrCreateInventoryPartDataModel(fullItemName,
                            materialDataToUse, importSettings.ImportDataProcessorSettings, intersectionNodeIds.ToList(),
                            importSettingsViewModel.EnableInstancing);

                        // Mapping priority: the material's procedural mapping, then a box mapping
                        // when the mesh had no texture coordinates; otherwise the mesh settings
                        // are left untouched.
                        if (proceduralTextureMappingToUse != null)
                        {
                            inventoryPartDataModel.MeshSettings = new MeshSettings();
                            inventoryPartDataModel.MeshSettings.TextureCoordinateMappingSet.AddMappingToAllChannels(proceduralTextureMappingToUse, true);
                        }
                        else if (textureCoordinatePresent == false)
                        {
                            // A box that IsInverted reports as inverted gets a default
                            // TextureCoordinateMappingBox instead of one built from the gathered
                            // mesh bounds.
                            if (accumulatedMeshBox.IsInverted() == false)
                            {
                                // The mapping is given the inverse of the bounding box's unit-box
                                // transform, so it follows the extent of the mesh's vertices.
                                TextureCoordinateMappingBox proceduralTextureMappingFromMeshData = new TextureCoordinateMappingBox(accumulatedMeshBox.GetUnitBoxTransform().Invert());
                                inventoryPartDataModel.MeshSettings = new MeshSettings();
                                inventoryPartDataModel.MeshSettings.TextureCoordinateMappingSet.AddMappingToAllChannels(proceduralTextureMappingFromMeshData, true);
                            }
                            else
                            {
                                TextureCoordinateMappingBox proceduralTextureMappingFromMeshData = new TextureCoordinateMappingBox();      //Just to be safe - if the input is strange then use a unit box mapping.
                                inventoryPartDataModel.MeshSettings = new MeshSettings();
                                inventoryPartDataModel.MeshSettings.TextureCoordinateMappingSet.AddMappingToAllChannels(proceduralTextureMappingFromMeshData, true);
                            }
                        }

                        // A shared inventory part is added to the set only once, however many part
                        // instances point at it.
                        if (!dataModelSet.InventoryParts.Contains(inventoryPartDataModel))
                        {
                            dataModelSet.InventoryParts.Add(inventoryPartDataModel);
                        }

                        newPartInstanceDataModel.InventoryPart = inventoryPartDataModel;
                        if (newPartInstanceRequired)
                        {
                            // New material parts hang under the joint part, or at the root when
                            // the joint produced none; a merged part keeps the parent it already
                            // had.
                            newPartInstanceDataModel.Parent = partInstanceDataModel;
                        }
                    }
                }
            }
            
            // loop through the child groups and create the corresponding parts in the datamodel
            foreach (IImportMappingGroup childGroup in jointMappingGroup.GetChildMappingGroups())
            {
                GenerateModelAndInventorySubtreesRecursively(childGroup, importDataStore, importSettings, mappingApplicator, importSettingsViewModel, 
                    dataModelSet, materialNameToNodeDictionary, guidToPartInstanceDmDict);
            }
        }

        /// <summary>
        /// Returns the cached part when one exists for the key. With instancing off nothing is
        /// stored, so every call creates a new inventory part.
        /// </summary>
        private InventoryPartDataModel RetrieveOrCreateInventoryPartDataModel(string itemName, MaterialData materialDataToUse, 
            ImportDataProcessorSettings importDataProcessorSettings, List<SceneNodeId> intersectionNodeIds, bool enableInstancing)
        {
            string instancePropertyId = CreateInstanceString(intersectionNodeIds);
            if (_partNameToPartDataModelsDict.ContainsKey(instancePropertyId))
            {
                return _partNameToPartDataModelsDict[instancePropertyId];
            }

            InventoryPartDataModel returnValue = new InventoryPartDataModel
            {
                Name = itemName,
                AssetHandle = new ImportedMeshHandle
                {
                    ImportDataProcessorSettings = importDataProcessorSettings,
                    MaterialName = materialDataToUse == null ? string.Empty : materialDataToUse.Name,
                    SceneNodeIds = intersectionNodeIds,
                }
            };
            if (enableInstancing)
            {
                _partNameToPartDataModelsDict[instancePropertyId] = returnValue;
            }

            return returnValue;
        }

        /// <summary>
        /// Joins full node names in list order with no separator. A node that refers to an
        /// instanced source contributes the source's name, so two instances of one mesh give the
        /// same key.
        /// </summary>
        private string CreateInstanceString(List<SceneNodeId> intersectionNodeIds)
        {
            // create a string from the combined names of all mesh nodes intersecting the part
            System.Text.StringBuilder instancePropertyIdBuilder = new System.Text.StringBuilder();
            foreach (SceneNodeId sceneNodeId in intersectionNodeIds)
            {
                if (sceneNodeId.InstanceSceneNodeId == null || string.IsNullOrWhiteSpace(sceneNodeId.InstanceSceneNodeId.Name.FullName))
                {
                    instancePropertyIdBuilder.Append(sceneNodeId.Name.FullName);
                }
                else
                {
                    instancePropertyIdBuilder.Append(sceneNodeId.InstanceSceneNodeId.Name.FullName);
                }
            }

            return instancePropertyIdBuilder.ToString();
        }

        /// <summary>
        /// Reads only the first root scene node of the joint group. It sets the part's visibility,
        /// position and opacity from their default values and, when animations are imported, adds
        /// their animations.
        /// </summary>
        private void SetupPartNodeTransformationsAndAnimations(PartInstanceDataModel part, IImportMappingGroup jointMappingGroup, 
            IImportDataStore importDataStore, IImportSettingsViewModel importSettingsViewModel, DataModelSet dataModelSet)
        {
            if (jointMappingGroup.RootSceneNodeIdCount == 0)
            {
                // empty joint
                return;
            }

            // Only the first root node's data is used, even when the group has several roots.
            SceneNodeId sceneNodeId = jointMappingGroup.GetRootSceneNodeId(0);
            SceneNodeData sceneNodeData = importDataStore.GetData(sceneNodeId);

            // transform node into visibility
            part.Visible = sceneNodeData.IsVisible.DefaultValue;

            // When visibility is animated, the registrar's result replaces the default, and only
            // the first animation set produced is attached.
            if (importSettingsViewModel.ImportAnimations && sceneNodeData.IsVisible.ContainsAnimationData)
            {
                AnimatablePropertyDictionaries animatablePropertyDictionaries = new AnimatablePropertyDictionaries();
                part.Visible = AnimatableValueRegistrar.RegisterAnimationDataForBool(animatablePropertyDictionaries, sceneNodeData.IsVisible, "Visible");

                string propertyName = $"Visibility for '{part.Name}'";
                IDictionary<string, IAnimationDataModel> unitAnimation = animationBuilder.BuildAnimationSetNameDictionary(animatablePropertyDictionaries, $"{propertyName}", sceneNodeId, importSettingsViewModel);
                if (unitAnimation.Keys.Count > 0)
                {
                    foreach (var key in unitAnimation.Keys)
                    {
                        var anim = unitAnimation[(key)];
                        part.AddAnimation(anim);
                        if (!dataModelSet.AnimationSetNameToAnimationsDictionary.ContainsKey(key))
                        {
                            dataModelSet.AnimationSetNameToAnimationsDictionary.
                                Add(key, new List<IAnimationDataModel>());
                        }
                        dataModelSet.AnimationSetNameToAnimationsDictionary[key].Add(anim);

                        break;// only the first animation should be considered.
                    }
                }
            }

            // transform node into position
            bool createTransformData = sceneNodeData.LocalTransformationData != null;
            // Unless the store asks for transform data on all nodes, only an animated local
            // transform is applied, so a static node keeps the part's default position.
            if (!importDataStore.Info.CreateAllTransformData & createTransformData)
            {
                createTransformData = sceneNodeData.LocalTransformationData.ContainsAnimationData;
            }
            if (createTransformData)
            {
                Matrix34 position = ExchangeBasicTypesConverter.Convert(sceneNodeData.LocalTransformationData.InheritableTransformationMatrix.DefaultValue);
                part.Position = position;
                // Camera nodes get no part position animations here; their animations come through
                // GenerateCamera.
                if (importSettingsViewModel.ImportAnimations && sceneNodeData.LocalTransformationData.ContainsAnimationData
                    && sceneNodeData.CameraData == null)
                {
                    string friendlyName = $"{part.Name} {CommonResource.C_Animation}";
                    IDictionary<string, IAnimationDataModel> animatableTransformation = animationBuilder.BuildPositionMatrixAnimations(sceneNodeData, friendlyName);
                    // Unlike visibility and opacity, every position animation set is kept.
                    foreach (var key in animatableTransformation.Keys)
                    {
                        var animation = animatableTransformation[(key)];
                        part.AddAnimation(animation);
                        if (!dataModelSet.AnimationSetNameToAnimationsDictionary.ContainsKey(key))
                        {
                            dataModelSet.AnimationSetNameToAnimationsDictionary.
                                Add(key, new List<IAnimationDataModel>());
                        }
                        dataModelSet.AnimationSetNameToAnimationsDictionary[(key)].Add(animation);
                    }
                }
            }

            //Get the opacity for this part.
            part.Opacity = sceneNodeData.Opacity.DefaultValue;

            // When opacity is animated, the registered value replaces the default, and only the
            // first animation set is attached.
            if (importSettingsViewModel.ImportAnimations && sceneNodeData.Opacity.ContainsAnimationData)
            {
                AnimatablePropertyDictionaries animatablePropertyDictionaries = new AnimatablePropertyDictionaries();
                part.Opacity = AnimatableValueRegistrar.RegisterAnimationDataForFloat(animatablePropertyDictionaries, sceneNodeData.Opacity, "Opacity");
                
                // register datamodel list for saving.
                string propertyName = $"Opacity for '{part.Name}'";
                IDictionary<string, IAnimationDataModel> unitAnimation = animationBuilder.BuildAnimationSetNameDictionary(animatablePropertyDictionaries, $"{propertyName}", sceneNodeId, importSettingsViewModel);
                if (unitAnimation.Keys.Count > 0)
                {
                    foreach (var key in unitAnimation.Keys)
                    {
                        var anim = unitAnimation[(key)];
                        part.AddAnimation(anim);
                        if (!dataModelSet.AnimationSetNameToAnimationsDictionary.ContainsKey(key))
                        {
                            dataModelSet.AnimationSetNameToAnimationsDictionary.
                                Add(key, new List<IAnimationDataModel>());
                        }
                        dataModelSet.AnimationSetNameToAnimationsDictionary[key].Add(anim);

                        break; // only the first animation should be considered.
                    }
                }

            }
        }

        /// <summary>
        /// Returns null for null material data. Otherwise it builds the material, with animations
        /// when they are imported, and adds it to the set's inventory materials. De-duplication is
        /// left to the caller's material cache.
        /// </summary>
        private IInventoryMaterialDataModel GenerateMaterialAndTextureData(MaterialData materialData, 
            ImportSettings importSettings, IImportSettingsViewModel importSettingsViewModel, DataModelSet dataModelSet,
            SceneNodeId sceneNodeId, bool ignoreTextures)
        {
            if (materialData == null)
            {
                return null;
            }

            InventoryMaterialDataModel materialDataModel;
            // With animations on, the material comes from the animated builder, and only its first
            // animation set is attached and merged.
            if (importSettingsViewModel.ImportAnimations)
            {
                DataModelWithAnimations<InventoryMaterialDataModel> materialWithAnimsAsAPair =
                    materialBuilder.BuildMaterialWithAnimations(materialData, sceneNodeId, importSettings, importSettingsViewModel, dataModelSet, ignoreTextures);
                materialDataModel = materialWithAnimsAsAPair.DataModel;
                
                if (materialWithAnimsAsAPair.AnimationSetNameDictionary.Keys.Count > 0)
                {
                    foreach (var key in materialWithAnimsAsAPair.AnimationSetNameDictionary.Keys)
                    {
                        var anim = materialWithAnimsAsAPair.AnimationSetNameDictionary[(key)];
                        materialDataModel.AddAnimation(anim);
                        if (!dataModelSet.AnimationSetNameToAnimationsDictionary.ContainsKey(key))
                        {
                            dataModelSet.AnimationSetNameToAnimationsDictionary.
                                Add(key, new List<IAnimationDataModel>());
                        }
                        dataModelSet.AnimationSetNameToAnimationsDictionary[key].Add(anim);
                        break;// We only need to consider 1 animationn
                    }
                }
            }
            else
            {
                materialDataModel = materialBuilder.BuildMaterial(materialData, dataModelSet, ignoreTextures);
            }

            // Every material built here is added; the caller's cache keeps repeats from reaching
            // this point.
            dataModelSet.InventoryMaterials.Add(materialDataModel);

            return materialDataModel;
        }
        
        /// <summary>
        /// Scans the textures in the MaterialData structure and returns the procedural
        /// texture coordinate mapping of the first active one.  Inactive textures or
        /// system textures (RGB, colors) are ignored.
        /// </summary>
        /// <param name="materialData"></param>
        /// <returns></returns>
        public static TextureCoordinateMapping BuildTextureMappingFromTextureData(MaterialData materialData)
        {
            // Properties are checked in list order, so the first active texture in that order
            // decides the mapping; names missing from MaterialData or not typed TextureData are
            // skipped.
            foreach (string propname in MaterialDataTexturePropertyNames)
            {
                var prop = typeof(MaterialData).GetProperty(propname);
                if (prop == null)
                {
                    continue;
                }
                if (prop.PropertyType != typeof(TextureData))
                {
                    continue;
                }
                TextureData td = prop.GetValue(materialData) as TextureData;
                if (td == null || !td.IsActive || td.Source == null)
                    continue;

                // Sources ending in "rgb", in any letter case, are skipped.
                if (td.Source.ToString().ToLowerInvariant().EndsWith("rgb"))
                    continue;
                return GetTextureCoordinateMappingFromTextureData(td);
            }
            return null;
        }

        /// <summary>
        /// The perspective mapping gets the full converted matrix, while every other type gets it
        /// reduced through ToMatrix34; any unlisted type gives no mapping.
        /// </summary>
        private static TextureCoordinateMapping GetTextureCoordinateMappingFromTextureData(TextureData td)
        {
            switch (td.ProceduralMapping)
            {
                case TextureData.ProceduralMappingType.Box:
                    return new TextureCoordinateMappingBox(ExchangeBasicTypesConverter.Convert(td.ProceduralMappingTransform).ToMatrix34());
                case TextureData.ProceduralMappingType.Cylinder:
                    return new TextureCoordinateMappingCylinder(ExchangeBasicTypesConverter.Convert(td.ProceduralMappingTransform).ToMatrix34());
                case TextureData.ProceduralMappingType.Ortho:
                    return new TextureCoordinateMappingOrtho(ExchangeBasicTypesConverter.Convert(td.ProceduralMappingTransform).ToMatrix34());
                case TextureData.ProceduralMappingType.Perspective:
                    return new TextureCoordinateMappingPerspective(ExchangeBasicTypesConverter.Convert(td.ProceduralMappingTransform));
                case TextureData.ProceduralMappingType.Radial:
                    return new TextureCoordinateMappingRadial(ExchangeBasicTypesConverter.Convert(td.ProceduralMappingTransform).ToMatrix34());
                case TextureData.ProceduralMappingType.Sphere:
                    return new TextureCoordinateMappingSphere(ExchangeBasicTypesConverter.Convert(td.ProceduralMappingTransform).ToMatrix34());
                default:
                    return null;
            }
        }

        /// <summary>
        /// The order of this list sets which texture's procedural mapping wins in
        /// BuildTextureMappingFromTextureData.
        /// </summary>
        private static readonly List<string> MaterialDataTexturePropertyNames = new List<string>
        {
            "DiffuseTextureData",
            "RoughnessTextureData",
            "SpecularTextureData",
            "BumpTextureData",
            "SpecularAmountTextureData",
            "MetallicTextureData",
            "DisplacementTextureData",
            "ThinFilmThicknessTextureData",
            "TransparencyTextureData",
            "AnisotropicTextureData",
            "AnisotropicRotationTextureData",
            "SheenColorTextureData",
            "SheenRoughnessTextureData",
            "EmissionTextureData",
            "ClearCoatAmountTextureData",
            "ClearCoatNormalTextureData",
            "ClearCoatRoughnessAmountTextureData",
        };
    }
}
