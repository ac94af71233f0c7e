/*
 * Creates scenes, backgrounds and inventory textures and attaches them to their owners through the
 * undo/redo manager's AddReference, and removes inventory items that nothing else references.
 * Texture creation from a path goes through FindOrBuildTexture, which first asks FindTexture for
 * an inventory texture with the same URI and usage and builds a new one only when none matches. A
 * new texture gets its assets acquired before it is added to the inventory. The pixel-data and
 * video-frame builders use the acquisition result to decide between registering and returning the
 * texture or returning null. The delete methods remove an item only when the inventory is its sole
 * referrer, and batch removals in one composite command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Attributes;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Project.Base;
using Daldarix.Common.Project.Nodes;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;

namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// Holds the collaborators shared by all methods; it keeps no other state between calls, so
    /// every lookup reads the current project through dataProvider.
    /// </summary>
    public class ProjectDocumentHelpers : IProjectDocumentHelpers
    {
        readonly IDataProvider dataProvider;
        readonly IUndoRedoManager undoRedoManager;

        readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
        readonly IProgressManager progressManager;
        /// <summary>
        /// Used instead of undoRedoManager to register textures built from pixel data or video
        /// frames in BuildTexturefromPixelDataModel and BuildVideoFrameTexture.
        /// </summary>
        readonly VideoTextureRefManager videoTextureRefManager;
        /// <summary>
        /// Only LoadMdlModuleLegacy uses this, to load cached MDL modules and map asset handles to
        /// them.
        /// </summary>
        readonly IMaterialFileOperator _materialFileOperator;

        public ProjectDocumentHelpers(IDataProvider dataProvider, IUndoRedoManager undoRedoManager, VideoTextureRefManager videoTextureRefManager, IProjectAssetAcquisitionManager projectAssetAcquisitionManager, IProgressManager progressManager, IMaterialFileOperator materialFileOperator)
        {
            this.dataProvider = dataProvider;
            this.progressManager = progressManager;
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            this.undoRedoManager = undoRedoManager;
            this.videoTextureRefManager = videoTextureRefManager;
            this._materialFileOperator = materialFileOperator;
        }

        /// <summary>
        /// The light set is added before the scene is attached to the world's "Scenes" collection,
        /// so the world receives a scene that already holds one light set named "Light Set".
        /// </summary>
        public ISceneDataModel CreateScene(IWorldDataModel world)
        {
            var lightSetDataModel = new LightSetDataModel() { Name = "Light Set" };
            var scene = new SceneDataModel() { Name = "Scene" };

            scene.AddLightSet(lightSetDataModel);

            // Give the World the scene
            undoRedoManager.AddReference(world, "Scenes", scene);

            return scene;
        }

        /// <summary>
        /// The texture is reused or built as a clamped colour texture, and filename must be an
        /// absolute path or URI because it is parsed with new Uri. The background is named after
        /// the file, so "C:\env\sky.hdr" gives "sky", and it uses the Sphere type.
        /// </summary>
        public IBackgroundDataModel CreateBackgroundSphereAndGround(ISceneDataModel scene, String filename)
        {
            var texture = FindOrBuildTexture(filename, false);

            var background = new BackgroundDataModel()
                                            {
                                                Name = Path.GetFileNameWithoutExtension(filename),
                                                BackgroundType = BackgroundType.Sphere,
                                                Texture = texture
                                            };

            // Give the Scene the background
            undoRedoManager.AddReference(scene, "Backgrounds", background);

            return background;
        }

        /// <summary>
        /// The two textures are looked up or built independently, so passing the same path twice
        /// yields one shared texture when the inventory exists. The background uses the Gumdrop
        /// type and is named after sphereImage. The plate is named after plateImage and attached to
        /// "BackgroundPlates". Only the background is returned.
        /// </summary>
        public IBackgroundDataModel CreateBackgroundSphereAndGroundAndPlate(ISceneDataModel scene, String sphereImage, String plateImage)
        {
            var sphereTexture = FindOrBuildTexture(sphereImage, false);

            var plateTexture = FindOrBuildTexture(plateImage, false);

            var background = new BackgroundDataModel()
            {
                Name = System.IO.Path.GetFileNameWithoutExtension(sphereImage),
                BackgroundType = BackgroundType.Gumdrop,
                Texture = sphereTexture
            };

            // Give the Scene the background
            undoRedoManager.AddReference(scene, "Backgrounds", background);

            var backgroundPlate = new BackgroundPlateDataModel()
                                      {
                                          Name = System.IO.Path.GetFileNameWithoutExtension(plateImage), 
                                          Texture = plateTexture
                                      };


            // Give the Scene the background plate
            undoRedoManager.AddReference(scene, "BackgroundPlates", backgroundPlate);

            return background;
        }

        /// <summary>
        /// Behaves like CreateBackgroundSphereAndGround but uses the Gumdrop type and returns
        /// nothing, so callers reach the background only through the scene.
        /// </summary>
        public void CreateBackgroundGumdrop(ISceneDataModel scene, String filename)
        {
            var texture = FindOrBuildTexture(filename, false);

            var background = new BackgroundDataModel()
            {
                Name = System.IO.Path.GetFileNameWithoutExtension(filename),
                BackgroundType = BackgroundType.Gumdrop,
                Texture = texture
            };

            // Give the Scene the background
            undoRedoManager.AddReference(scene, "Backgrounds", background);
        }

        /// <summary>
        /// The texture comes from a resource embedded in the given assembly and skips the inventory
        /// lookup, so each call adds a new texture even for a resource name used before. The device
        /// context is set on the handle after construction through a cast to ResourceTextureHandle.
        /// </summary>
        public IBackgroundDataModel CreateBackgroundGumdrop(ISceneDataModel scene, Assembly resourceTextureAssembly, string resourceName, IDeviceContext deviceContext)
        {
            var inventoryTexture = new InventoryTextureDataModel
            {
                Name = resourceName,
                AssetHandle = new ResourceTextureHandle(resourceTextureAssembly, resourceName)
            };

            ((ResourceTextureHandle)inventoryTexture.AssetHandle).DeviceContext = deviceContext;
            // 1/2.2 gives about 0.4545.
            inventoryTexture.TextureOperations.GammaCorrection = 1.0f / 2.2f;
            inventoryTexture.TextureSettings.AddressU = TextureAddress.Clamp;
            inventoryTexture.TextureSettings.AddressV = TextureAddress.Clamp;

            // The texture joins the inventory before the background that references it is attached
            // to the scene.
            undoRedoManager.AddReference(dataProvider.Project.Inventory, "Textures", inventoryTexture);

            var background = new BackgroundDataModel()
            {
                Name = resourceName,
                BackgroundType = BackgroundType.Gumdrop,
                Texture = inventoryTexture
            };

            // Give the Scene the background
            undoRedoManager.AddReference(scene, "Backgrounds", background);

            return background;
        }

        /// <summary>
        /// Convenience overloads form a chain: string paths become a Uri, which throws for relative
        /// or malformed paths, and the two-argument forms default the usage to Color.
        /// </summary>
        public IInventoryTextureDataModel FindOrBuildTexture(String filename, bool wrapped)
        {
            var uri = new Uri(filename);
            return FindOrBuildTexture(uri, wrapped);
        }

        public IInventoryTextureDataModel FindOrBuildTexture(Uri uri, bool wrapped)
        {
            return FindOrBuildTexture(uri, wrapped, TextureUsage.Color);
        }

        public IInventoryTextureDataModel FindOrBuildTexture(String filename, bool wrpped, TextureUsage textureUsage)
        {
            var uri = new Uri(filename);
            return FindOrBuildTexture(uri, wrpped, textureUsage);
        }

        /// <summary>
        /// A texture is matched only on both URI and usage, so the same image requested as Color
        /// and as Bump produces two separate inventory textures.
        /// </summary>
        public IInventoryTextureDataModel FindOrBuildTexture(Uri uri, bool wrapped, TextureUsage textureUsage)
        {
            var found = FindTexture(uri, textureUsage);
            if (found != null)
                return found;

            var name = Path.GetFileNameWithoutExtension(uri.AbsolutePath);
            name = name == null ? String.Empty : Uri.UnescapeDataString(name);
            // The extension comes from LocalPath and decides the HDR handling below.
            var ext = Path.GetExtension(uri.LocalPath);

            var inventoryTexture = new InventoryTextureDataModel() { Name = name };
            // HDR formats other than EXR get RGBE expansion, a red/blue swap, a TileT of -1 and a
            // ShiftT of 1. EXR and non-HDR images keep default operations.
            if (FileExtensionAttribute.GetEnumValueFromExtension<ImageOutputFormats>(ext).IsHDR() && !ext.GetOutputFormat().IsEXR())
            {
                inventoryTexture.TextureOperations.EnableRGBEExpansion = true;
                inventoryTexture.TextureOperations.FlipRB = true;
                inventoryTexture.TextureOperations.TileT = -1;
                inventoryTexture.TextureOperations.ShiftT = 1;
            }

            inventoryTexture.TextureUsage = textureUsage;
            // Normal-map detection and conversion are switched on only for Bump usage.
            inventoryTexture.TextureSettings.DoNormalMapHeuristicCheck = (textureUsage == TextureUsage.Bump);
            inventoryTexture.TextureSettings.DoNormalMapConversion = (textureUsage == TextureUsage.Bump);

            // The wrapped flag sets both U and V addressing together, to Wrap or to Clamp.
            if (wrapped)
            {
                inventoryTexture.TextureSettings.AddressU = TextureAddress.Wrap;
                inventoryTexture.TextureSettings.AddressV = TextureAddress.Wrap;
            }
            else
            {
                inventoryTexture.TextureSettings.AddressU = TextureAddress.Clamp;
                inventoryTexture.TextureSettings.AddressV = TextureAddress.Clamp;
            }

            // FindTexture compares against this URI, so later requests for the same URI and usage
            // return this object.
            inventoryTexture.AssetHandle = new UriImageHandle() { Uri = uri };

            using (DummyProgressState state = new DummyProgressState())
            {
                // Assets are acquired before the texture is added to the inventory. The progress
                // state is a throwaway disposed at the end of the block.
                projectAssetAcquisitionManager.AcquireRelevantAssets(inventoryTexture, true, null, state);
                // Without an inventory the texture is still returned but not registered.
                // FindTexture then cannot find it, so repeated calls build new textures.
                if (dataProvider.Project.Inventory != null)
                {
                    undoRedoManager.AddReference(dataProvider.Project.Inventory, "Textures", inventoryTexture);
                }
            }

            return inventoryTexture;
        }

        /// <summary>
        /// Configures a texture exactly as FindOrBuildTexture does and acquires its assets, but
        /// skips the inventory lookup and registration. Every call returns a distinct object that
        /// no inventory collection references.
        /// </summary>
        public IInventoryTextureDataModel BuildTextureWithoutAddingToInvent(String filename, bool wrapped, TextureUsage textureUsage)
        {
            var uri = new Uri(filename);

            var name = Path.GetFileNameWithoutExtension(uri.AbsolutePath);
            name = name == null ? String.Empty : Uri.UnescapeDataString(name);
            var ext = Path.GetExtension(uri.LocalPath);

            var inventoryTexture = new InventoryTextureDataModel() { Name = name };
            if (FileExtensionAttribute.GetEnumValueFromExtension<ImageOutputFormats>(ext).IsHDR() && !ext.GetOutputFormat().IsEXR())
            {
                inventoryTexture.TextureOperations.EnableRGBEExpansion = true;
                inventoryTexture.TextureOperations.FlipRB = true;
                inventoryTexture.TextureOperations.TileT = -1;
                inventoryTexture.TextureOperations.ShiftT = 1;
            }

            inventoryTexture.TextureUsage = textureUsage;
            inventoryTexture.TextureSettings.DoNormalMapHeuristicCheck = (textureUsage == TextureUsage.Bump);
            inventoryTexture.TextureSettings.DoNormalMapConversion = (textureUsage == TextureUsage.Bump);

            if (wrapped)
            {
                inventoryTexture.TextureSettings.AddressU = TextureAddress.Wrap;
                inventoryTexture.TextureSettings.AddressV = TextureAddress.Wrap;
            }
            else
            {
                inventoryTexture.TextureSettings.AddressU = TextureAddress.Clamp;
                inventoryTexture.TextureSettings.AddressV = TextureAddress.Clamp;
            }

            inventoryTexture.AssetHandle = new UriImageHandle() { Uri = uri };

            using (DummyProgressState state = new DummyProgressState())
            {
                projectAssetAcquisitionManager.AcquireRelevantAssets(inventoryTexture, true, null, state);
            }

            return inventoryTexture;
        }
        

        public IInventoryTextureDataModel BuildTextureFromPixelDataGeneric(object asset, string name, bool wrapped, bool saveTexture = false)

        {
            // The usage is fixed to Color, so both normal-map flags below are always false.
            var textureUsage = TextureUsage.Color;// Creates the inventory texture data

            var inventoryTexture = new InventoryTextureDataModel { Name = name };

            inventoryTexture.TextureUsage = textureUsage;
            inventoryTexture.TextureSettings.DoNormalMapHeuristicCheck = (textureUsage == TextureUsage.Bump);
            inventoryTexture.TextureSettings.DoNormalMapConversion = (textureUsage == TextureUsage.Bump);

            if (wrapped)
            {
                inventoryTexture.TextureSettings.AddressU = TextureAddress.Wrap;
                inventoryTexture.TextureSettings.AddressV = TextureAddress.Wrap;
            }
            else
            {
                inventoryTexture.TextureSettings.AddressU = TextureAddress.Clamp;
                inventoryTexture.TextureSettings.AddressV = TextureAddress.Clamp;
            }


            // The handle has a null URI, so FindTexture never returns textures built from pixel
            // data.
            inventoryTexture.AssetHandle = new UriImageHandle() { Uri = null };
            bool bAcquired = false;

            using (DummyProgressState state = new DummyProgressState())
            {
                // The result of this call decides both registration and the return value.
                bAcquired = projectAssetAcquisitionManager.AcquireAssetWrapperVideoFrameTexture(
                    inventoryTexture,
                    asset , saveTexture);

                // Registration needs both a successful acquisition and an existing inventory.
                if (bAcquired == true && dataProvider.Project.Inventory != null)
                {
                    undoRedoManager.AddReference(dataProvider.Project.Inventory, "Textures", inventoryTexture);
                }
            }

            // On failure the built texture is discarded and the caller gets null. On success
            // without an inventory, the texture is returned unregistered.
            if (bAcquired == false)
            {
                return null;
            }

            return inventoryTexture;
        }
        

        /// <summary>
        /// Differs from BuildTextureFromPixelDataGeneric in always using Wrap addressing and in
        /// registering through videoTextureRefManager rather than undoRedoManager.
        /// </summary>
        public IInventoryTextureDataModel BuildTexturefromPixelDataModel(object asset, string name, bool saveTexture)
        {
            var textureUsage = TextureUsage.Color;// Creates the inventory texture data

            var inventoryTexture = new InventoryTextureDataModel { Name = name };

            inventoryTexture.TextureUsage = textureUsage;
            inventoryTexture.TextureSettings.DoNormalMapHeuristicCheck = (textureUsage == TextureUsage.Bump);
            inventoryTexture.TextureSettings.DoNormalMapConversion = (textureUsage == TextureUsage.Bump);


            inventoryTexture.TextureSettings.AddressU = TextureAddress.Wrap;
            inventoryTexture.TextureSettings.AddressV = TextureAddress.Wrap;


            inventoryTexture.AssetHandle = new UriImageHandle() { Uri = null };
            bool bAcquired = false;

            using (DummyProgressState state = new DummyProgressState())
            {
                bAcquired = projectAssetAcquisitionManager.AcquireAssetWrapperVideoFrameTexture(
                    inventoryTexture,
                    asset, saveTexture);

                // With the non-short-circuit & both operands are evaluated, but the outcome equals
                // that of &&.
                if(dataProvider.Project.Inventory != null & bAcquired == true)
                {
                    videoTextureRefManager.AddReference(dataProvider.Project.Inventory, "Textures", inventoryTexture);
                }
            }

            if (bAcquired == false)
            {
                return null;
            }

            return inventoryTexture;
        }

        /// <summary>
        /// Rebuilds an inventory texture from a saved node. It reuses the node's Guid, name, active
        /// flag, usage, image handle, operations and settings, so the model carries the same Guid
        /// as the node. A null node gives null.
        /// </summary>
        public IInventoryTextureDataModel BuildVideoFrameTexture(InventoryTextureNode textureNodeData)

        {
            if (textureNodeData == null)
            {
                return null;
            }

            var inventoryTexture = new InventoryTextureDataModel()
            {
                Active = textureNodeData.Active,
                Guid = textureNodeData.Guid,
                Name = textureNodeData.Name,
                AssetHandle = textureNodeData.TextureConstructionInfo.ImageHandle,
                TextureUsage = textureNodeData.TextureUsage,
                TextureOperations = textureNodeData.TextureConstructionInfo.TextureOperations,
                TextureSettings = textureNodeData.TextureConstructionInfo.TextureSettings,
            };

            bool bAcquired = false;
            using (DummyProgressState state = new DummyProgressState())
            {
            
                // The handle's Guid identifies the video asset to acquire. It is read from
                // AssetHandle, so the node's construction info must supply a handle.
                bAcquired = projectAssetAcquisitionManager.AcquireRelevantAssetsForVideoTexture( 
                    inventoryTexture,
                    state,
                    inventoryTexture.AssetHandle.Guid);

                if (dataProvider.Project.Inventory != null & bAcquired == true)
                {
                    videoTextureRefManager.AddReference(dataProvider.Project.Inventory, "Textures", inventoryTexture);
                }
                
            }

            // As with the pixel-data builders, failed acquisition returns null and leaves the
            // texture unregistered.
            if (bAcquired == false)
            {
                return null;
            }

            return inventoryTexture;
        }
        /// <summary>
        /// Only inventory materials whose Material is a GenericMdlMaterial are processed. Each is
        /// repointed to a copy of its MDL file under MdlStorePath, and its parameters are resolved
        /// against that cached module.
        /// </summary>
        public void LoadMdlModuleLegacy(string MdlStorePath, IProjectDataModel project)
        {
            IEnumerable<InventoryMaterialDataModel> nodes = project.Traverse().Where(node => node is InventoryMaterialDataModel).Select(node => (InventoryMaterialDataModel)node);
            foreach (InventoryMaterialDataModel inventoryMaterial in nodes)
            {
                if (inventoryMaterial.Material is GenericMdlMaterial genMat)
                {
                    // Paths are joined with backslashes. For example, MdlStorePath "D:\store" and
                    // an MdlFilePath ending in "wood.mdl" give "D:\store\shaders\wood.mdl", with
                    // textures read from "D:\store\textures".
                    string cachedMaterialPath = MdlStorePath + "\\shaders\\" + System.IO.Path.GetFileName(genMat.MdlFilePath);
                    string cachedTexturePath = MdlStorePath + "\\textures";

                    IMdlModuleInfo moduleInfoCache = _materialFileOperator.LoadMdlModule(cachedMaterialPath, false, cachedTexturePath);

                    // The first definition whose name equals MdlMaterialDataBaseName is used, and
                    // the cast assumes the list holds MdlMaterialDataBaseName-compatible
                    // definition info objects.
                    Common.Interfaces.Iray.MdlMaterialDefinitionInfo materialDefinition =
                        (Common.Interfaces.Iray.MdlMaterialDefinitionInfo)moduleInfoCache.MaterialDefinitionList.FirstOrDefault(
                            x => x.MaterialDefinitionName.Equals(genMat.MdlMaterialDataBaseName));
                    // When no definition matches, parameter resolution is skipped, but the
                    // material still receives the new handle below.
                    if (materialDefinition != null)
                    {
                        foreach (KeyValuePair<string, GenericMaterialParameterAttributeEntry> set in materialDefinition.GenericMaterialAttributeSet.Attributes)
                        {
                            // Resolves each attribute of the definition's generic attribute set on
                            // the material, passing null as the third argument.
                            genMat.ResolveValue(materialDefinition, set, null);
                        }
                    }

                    // The new handle replaces the material's existing asset handle and carries the
                    // loaded module, which is then mapped to that handle.
                    var assetHandle = new MdlFileHandle
                    {
                        Uri = new Uri(cachedMaterialPath),
                        ModuleInfo = moduleInfoCache
                    };

                    inventoryMaterial.AssetHandle = assetHandle;

                    _materialFileOperator.MapAssetToModule(moduleInfoCache, assetHandle);
                }
            }
        }
        public IInventoryTextureDataModel FindTexture(String filename, TextureUsage textureUsage)
        {
            var uri = new Uri(filename);
            return FindTexture(uri, textureUsage);
        }

        /// <summary>
        /// The null-conditional chain returns null when the project or inventory is missing.
        /// Otherwise all inventory textures are scanned linearly and the first match is returned.
        /// </summary>
        public IInventoryTextureDataModel FindTexture(Uri uri, TextureUsage textureUsage)
        {
            var textures = this.dataProvider.Project?.Inventory?.Traverse()?.OfType<IInventoryTextureDataModel>();

            if (textures != null)
            {
                foreach (var texture in textures)
                {
                    if (texture.TextureUsage != textureUsage)
                    {
                        continue;
                    }

                    // Only URI-backed textures can match, and URIs are compared with Uri equality
                    // rather than reference identity.
                    if (texture.AssetHandle is UriImageHandle imageHandle && imageHandle.Uri == uri)
                    {
                        return texture;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Any referrer other than the inventory itself keeps the item, so a texture used by one
        /// material stays.
        /// </summary>
        public void DeleteInventoryIfNotInUse(IBaseDataModel inventoryItem)
        {
            if (dataProvider.Project.WhoPointsAt(inventoryItem).Any(n => !n.Equals(dataProvider.Project.Inventory)))
            {
                return;
            }

            // The item is removed from the inventory collection matching its type. Items that are
            // none of texture, part or material are left in place.
            if (inventoryItem is IInventoryTextureDataModel)
                    undoRedoManager.RemoveReference(dataProvider.Project.Inventory, "Textures", inventoryItem);
                else if (inventoryItem is IInventoryPartDataModel)
                    undoRedoManager.RemoveReference(dataProvider.Project.Inventory, "Parts", inventoryItem);
                else if (inventoryItem is IInventoryMaterialDataModel)
                    undoRedoManager.RemoveReference(dataProvider.Project.Inventory, "Materials", inventoryItem);

        }

        /// <summary>
        /// AllReferences is copied into a list first because removals change the collection being
        /// enumerated. The composite command groups every removal into one undoable step.
        /// </summary>
        public void DeleteAllUnusedInventoryItems()
        {
            using (this.undoRedoManager.BeginCompositeCommand())
            {
                var removableTextures = new List<IBaseDataModel>(this.dataProvider.Project.Inventory.AllReferences);

                foreach (var removableTexture in removableTextures)
                {
                    DeleteInventoryIfNotInUse(removableTexture);
                }
            }
        }

        /// <summary>
        /// Materials are processed before textures, so textures are checked after unused materials
        /// have been removed. Textures in exceptions are kept regardless of use.
        /// </summary>
        public void DeleteAllUnusedMaterialsAndTextures(List<IInventoryTextureDataModel> exceptions = null)
        {
            using (this.undoRedoManager.BeginCompositeCommand())
            {
                var removableMaterails = this.dataProvider.Project.Inventory.Materials.ToList();

                foreach (var removableMaterial in removableMaterails)
                {
                    DeleteInventoryIfNotInUse(removableMaterial);
                }

                var removableTextures = this.dataProvider.Project.Inventory.Textures.ToList();

                foreach (var removableTexture in removableTextures)
                {
                    if (exceptions is null)
                    {
                        DeleteInventoryIfNotInUse(removableTexture);
                    }
                    else
                    {
                        if (!(exceptions.Contains(removableTexture)))
                        {
                            DeleteInventoryIfNotInUse(removableTexture);
                        }
                    }                   
                }
            }
        }

        /// <summary>
        /// Handles textures only and leaves materials untouched. A null exceptions list means every
        /// unused texture is a candidate.
        /// </summary>
        public void DeleteAllUnusedTextures(List<IInventoryTextureDataModel> exceptions = null)
        {
            using (this.undoRedoManager.BeginCompositeCommand())
            {
                var removableTextures = this.dataProvider.Project.Inventory.Textures.ToList();


                foreach (var removableTexture in removableTextures)
                {
                    if (exceptions is null)
                    {
                        DeleteInventoryIfNotInUse(removableTexture);
                    }
                    else
                    {
                        if (!(exceptions.Contains(removableTexture)))
                        {
                            DeleteInventoryIfNotInUse(removableTexture);
                        }
                    }
                }
            }
        }
    }
}
