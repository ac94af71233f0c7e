/*
 * Imports material files into the project inventory, applies inventory materials to scene objects,
 * and writes inventory materials back out as package files. Files ending in .mdl or .axf go
 * through a renderer API's MDL importer, and each material definition in the module becomes its
 * own inventory material, all sharing one MdlFileHandle. Any other file is loaded as a material
 * package: its root material and referenced materials are merged into the inventory, a GUID that
 * is already in use gets a fresh GUID, and textures, thumbnails and assets are copied from the
 * package stores into the project stores. The moduleHandleMap is shared state, filled by
 * MapAssetToModule and read by ImportFromMdlFile, so that repeated imports of the same module
 * reuse one handle. Saving runs the other way: a temporary package store is filled from the
 * project stores, written to the target path, and its directory is then removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.DataStore;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Interfaces.Progress;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Graphics.Interfaces.Asset;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.DataModel.Asset;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.LorbeTra.Manipulate.Materials
{
    public class MaterialFileOperator : IMaterialFileOperator
    {
        /// <summary>
        /// Loads material packages in ImportMaterial and saves them in SaveMaterialDocumentFile.
        /// </summary>
        readonly IPackageLoadSave<IPackageDataStore<IInventoryMaterialDataModel>> materialPackageLoadSave;
        readonly IDataProvider dataProvider;
        /// <summary>
        /// Records inventory edits such as added materials, textures and animations, and the rename
        /// of an imported root material.
        /// </summary>
        readonly IUndoRedoChanger changer;
        /// <summary>
        /// Used to change the Material property of targets, and to open the composite command that
        /// groups several of those changes into one.
        /// </summary>
        readonly IUiChanger uiChanger;
        /// <summary>
        /// Gives access to the project's thumbnail, asset and asset-wrapper stores, which are the
        /// destination when importing and the source when saving.
        /// </summary>
        readonly IProjectPackageDataStoreProvider projectPackageDataStoreProvider;
        readonly IAssetWrapperBuilder assetWrapperBuilder;
        readonly ITempDirectoryManager tempDirectoryManager;
        readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
        readonly IRendererApiManager _rendererApiManager;
        readonly INotifications notifications;
        readonly Reader3Dx Reader3Dx;
        readonly ReaderDspbr ReaderDspbr;
        private readonly IUserSettings _userSettings;


        /// <summary>
        /// The renderer that is currently active; LoadMdlModule tries it first.
        /// </summary>
        IRendererApi RendererApi => _rendererApiManager.RendererApi;
        /// <summary>
        /// Fallback renderer, used when the active one cannot load the requested format.
        /// </summary>
        IStellarApi StellarApi => _rendererApiManager.StellarVizApi;
        /// <summary>
        /// Maps each loaded module to the handle its materials share. Entries are only added, never
        /// removed, and live as long as this instance; equality of keys depends on the
        /// IMdlModuleInfo implementation.
        /// </summary>
        readonly Dictionary<IMdlModuleInfo, MdlFileHandle> moduleHandleMap = new Dictionary<IMdlModuleInfo, MdlFileHandle>();

        public MaterialFileOperator(IPackageLoadSave<IPackageDataStore<IInventoryMaterialDataModel>> materialPackageLoadSave, IDataProvider dataProvider, IUndoRedoChanger changer, IUiChanger uiChanger, IProjectPackageDataStoreProvider projectPackageDataStoreProvider, IAssetWrapperBuilder assetWrapperBuilder, ITempDirectoryManager tempDirectoryManager, IProjectAssetAcquisitionManager projectAssetAcquisitionManager, IRendererApiManager rendererApiManager, INotifications notifications, Reader3Dx Reader3Dx, ReaderDspbr ReaderDspbr, IUserSettings userSettings)
        {
            this.materialPackageLoadSave = materialPackageLoadSave;
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            this.uiChanger = uiChanger;
            this.tempDirectoryManager = tempDirectoryManager;
            this.assetWrapperBuilder = assetWrapperBuilder;
            this.projectPackageDataStoreProvider = projectPackageDataStoreProvider;
            this.changer = changer;
            this.dataProvider = dataProvider;
            this._rendererApiManager = rendererApiManager;
            this.notifications = notifications;
            this.Reader3Dx = Reader3Dx;
            this.ReaderDspbr = ReaderDspbr;
            _userSettings = userSettings;
        }

        /// <summary>
        /// Returns false when the import yields no material; otherwise returns whatever the public
        /// ApplyMaterial returns for the target.
        /// </summary>
        public bool ApplyMaterialPackage(string materialFilePath, IBaseDataModel targetDataModel, IAnimationSetDataModel animationSetDataModel)
        {
            IInventoryMaterialDataModel materialDataModel = this.ImportMaterial(materialFilePath, animationSetDataModel);
            if (materialDataModel == null) return false;

            return ApplyMaterial(materialDataModel, targetDataModel);
        }

        /// <summary>
        /// Linear search of the project inventory by GUID; returns null when no material matches.
        /// </summary>
        IInventoryMaterialDataModel GetProjectMaterialWithMatchingGUID(System.Guid guid)
        {
            return this.dataProvider.Project.Inventory.Materials.Where(material => material.Guid.Equals(guid)).FirstOrDefault();
        }

        /// <summary>
        /// Returns the primary imported material, or null when the package is empty, the load fails
        /// or the MDL module cannot be read.
        /// </summary>
        public IInventoryMaterialDataModel ImportMaterial(string materialFilePath, IAnimationSetDataModel animationSetDataModel)
        {
            string extension = Path.GetExtension(materialFilePath);
            // Both comparisons are case-sensitive, so a name ending in ".MDL" is treated as a
            // material package instead.
            bool isAxf = extension.Equals(".axf");

            if(extension.Equals(".mdl") || isAxf)
            {
                return ImportFromMdlFile(materialFilePath, isAxf);
            }
            // The load sits outside the try block, so an exception thrown here reaches the caller
            // rather than being reported through a notification.
            IPackageDataStore<IInventoryMaterialDataModel> materialPackageDataStore = this.materialPackageLoadSave.Load(materialFilePath, new DummyProgressState());

            try
            {
                IInventoryMaterialDataModel materialProviderDataModel = materialPackageDataStore.DataModelStore.GetValue();
                if (materialProviderDataModel == null) return null;

                IInventoryMaterialDataModel materialDataModel = materialProviderDataModel;
                IInventoryMaterialDataModel existingMaterialDataModel = GetProjectMaterialWithMatchingGUID(materialProviderDataModel.Guid);
                // A package material whose GUID already exists in the project is either swapped
                // for the project copy or re-keyed, so that two inventory materials never share a
                // GUID.
                if (existingMaterialDataModel != null)
                {
                    if (!MaterialDataModelsAreEquivalent(existingMaterialDataModel, materialProviderDataModel))
                    {
                        // Changing the GUID requires the concrete InventoryMaterialDataModel; a
                        // different implementation of the interface would make this cast throw,
                        // and the catch below would handle it.
                        System.Guid newGuid = System.Guid.NewGuid();
                        ((InventoryMaterialDataModel)materialProviderDataModel).Guid = newGuid;

                        IDirectoryBasedDataStore<IBaseDataModel, BitmapSource> projectThumbnailStore = projectPackageDataStoreProvider.ProjectDataStore.ThumbnailStore;
                        // A thumbnail the project store holds under the renamed model is rekeyed
                        // with UpdateKey, using the package model and the existing project model.
                        if (projectThumbnailStore.ContainsKey(materialProviderDataModel))
                        {
                            projectThumbnailStore.UpdateKey(materialProviderDataModel, existingMaterialDataModel);
                        }
                    }
                    else
                    {
                        // The project's existing material is returned as is, and none of the
                        // package content is incorporated.
                        materialDataModel = existingMaterialDataModel;
                    }
                }

                // Only runs when the package's own model is kept, meaning there was no GUID clash
                // or it was re-keyed; referenced materials are processed first and the root
                // material last.
                if (materialDataModel == materialProviderDataModel)
                {
                    // Replace similar references in the package with the ones already in the materials
                    foreach (IInventoryMaterialDataModel referencedMaterialDataModel in materialProviderDataModel.AllReferences.OfType<IInventoryMaterialDataModel>())
                    {
                        IInventoryMaterialDataModel existingReferencedMaterialDataModel = GetProjectMaterialWithMatchingGUID(referencedMaterialDataModel.Guid);
                        // A referenced material that clashes with a project GUID gets a new GUID
                        // in the same way as the root; one with no clash keeps its GUID.
                        if(existingReferencedMaterialDataModel != null && !MaterialDataModelsAreEquivalent(existingReferencedMaterialDataModel, referencedMaterialDataModel))
                        {
                            System.Guid newGuid = Guid.NewGuid();
                            ((InventoryMaterialDataModel)referencedMaterialDataModel).Guid = newGuid;

                            IDirectoryBasedDataStore<IBaseDataModel, BitmapSource> projectThumbnailStore = projectPackageDataStoreProvider.ProjectDataStore.ThumbnailStore;
                            if (projectThumbnailStore.ContainsKey(referencedMaterialDataModel))
                            {
                                projectThumbnailStore.UpdateKey(referencedMaterialDataModel, existingReferencedMaterialDataModel);
                            }
                        }

                        // Referenced materials are passed rename=false, so they keep their stored
                        // names; only the root is renamed after the file.
                        IncorporateMaterialFileMaterial(false, materialFilePath, materialPackageDataStore, referencedMaterialDataModel, animationSetDataModel);
                    }

                    // The root material is renamed after the file name without its extension, so
                    // importing C:\lib\Oak.mat names it "Oak".
                    IncorporateMaterialFileMaterial(true, materialFilePath, materialPackageDataStore, materialProviderDataModel, animationSetDataModel);
                }

                return materialDataModel;
            }
            catch (Exception ex)
            {
                // The search starts at the inner exception and skips any chain of
                // InvalidOperationException wrappers. For example, InvalidOperationException
                // wrapping InvalidOperationException wrapping XmlException reaches the
                // XmlException and is logged as an XML error.
                Exception exception = ex.InnerException;
                while (exception is InvalidOperationException)
                {
                    exception = exception.InnerException;
                }

                if (exception is XmlException)
                {
                    Log.Error("Error deserializing Project XML!", exception);
                }
                else
                {
                    Log.Error("Error opening project!", ex);
                }

                // The user is shown the full file path together with the outer exception's
                // message, whichever branch did the logging.
                string errorString = string.Format(ApplicationLayerResource.DM_Error_loading_document_Notification, materialFilePath, ex.Message);
                this.notifications.Show(errorString, NotificationButtons.Ok, NotificationTypes.GenericError);
                return null;
            }
        }

        /// <summary>
        /// Moves one package material into the project: thumbnail, MDL module, textures, texture
        /// maps and animations, and adds the material to the inventory. The package store must
        /// still hold the material's files while this runs.
        /// </summary>
        void IncorporateMaterialFileMaterial(bool rename, string materialFilePath, IPackageDataStore<IInventoryMaterialDataModel> packageMaterialDataStore, IInventoryMaterialDataModel packageMaterialDataModel, IAnimationSetDataModel animationSetDataModel)
        {
            // The project thumbnail is stored under the package model itself, which is the object
            // that gets added to the inventory.
            if (packageMaterialDataStore.ThumbnailStore.ContainsKey(packageMaterialDataModel))
            {
                BitmapSource thumbnail = packageMaterialDataStore.ThumbnailStore.GetValue(packageMaterialDataModel);
                this.projectPackageDataStoreProvider.ProjectDataStore.ThumbnailStore.UpdateValue(packageMaterialDataModel, thumbnail);
            }

            var userMaterial = packageMaterialDataModel.Material as GenericMdlMaterial;
            if (userMaterial != null)
            {
                using (DummyProgressState progressState = new Daldarix.Common.Interfaces.Progress.DummyProgressState())
                {
                    // For MDL and AxF materials the handle is expected to be an MdlFileHandle; a
                    // handle of any other type gives a null here, and the calls below would then
                    // fail.
                    var assetHandle = packageMaterialDataModel.AssetHandle as MdlFileHandle;
                    string mdlFilePath = packageMaterialDataStore.AssetStore.GetPathToItem(assetHandle);
                    // Textures are looked up under <package dir>\Materials\<handle GUID>\textures.
                    // LoadMdlModule only registers this folder when it actually exists.
                    string textureFolderPath = packageMaterialDataStore.AssetStore.DirectoryPath + @"\Materials\" + assetHandle.Guid.ToString() + @"\textures";
                    // The module is reloaded from the file inside the package, and the handle's
                    // Uri is pointed at that file so later lookups resolve to it.
                    assetHandle.ModuleInfo = LoadMdlModule(mdlFilePath, userMaterial is GenericAxfMaterial, textureFolderPath);
                    assetHandle.Uri = new Uri(mdlFilePath);
                    // If the module is already in the map, the entry it has keeps its existing
                    // handle.
                    MapAssetToModule(assetHandle.ModuleInfo, assetHandle);
                    projectAssetAcquisitionManager.AcquireRelevantAssets(packageMaterialDataModel, true, null, progressState);
                }
            }

            // Each entry of the Textures list is replaced in place by the project copy of that
            // texture, or by the package texture once it has been registered.
            for (int i = 0; i < packageMaterialDataModel.Textures.Count; i++)
            {
                // A texture that is not an InventoryTextureDataModel becomes null here and is then
                // handed to RetrieveOrAddTexture.
                InventoryTextureDataModel texture = packageMaterialDataModel.Textures[i] as InventoryTextureDataModel;
                packageMaterialDataModel.Textures[i] = (RetrieveOrAddTexture(texture, packageMaterialDataStore, animationSetDataModel));
            }

            // The material is added after its textures have been swapped, so the inventory entry
            // already points at project texture instances.
            changer.AddReference(dataProvider.Project.Inventory, "Materials", packageMaterialDataModel);

            if (rename)
            {
                changer.ChangeProperty(packageMaterialDataModel, "Name", Path.GetFileNameWithoutExtension(materialFilePath));
            }

            // Each individual map goes through the same lookup as the Textures list. A map that is
            // also in that list resolves to the same project texture by GUID.
            if (packageMaterialDataModel.DiffuseMap != null)
            {
                ((InventoryMaterialDataModel)packageMaterialDataModel).DiffuseMap = RetrieveOrAddTexture(packageMaterialDataModel.DiffuseMap, packageMaterialDataStore, animationSetDataModel);
            }

            if (packageMaterialDataModel.SpecularMap != null)
            {
                ((InventoryMaterialDataModel)packageMaterialDataModel).SpecularMap = RetrieveOrAddTexture(packageMaterialDataModel.SpecularMap, packageMaterialDataStore, animationSetDataModel);
            }

            if (packageMaterialDataModel.BumpMap != null)
            {
                ((InventoryMaterialDataModel)packageMaterialDataModel).BumpMap = RetrieveOrAddTexture(packageMaterialDataModel.BumpMap, packageMaterialDataStore, animationSetDataModel);
            }

            if (packageMaterialDataModel.TransparencyMap != null)
            {
                ((InventoryMaterialDataModel)packageMaterialDataModel).TransparencyMap = RetrieveOrAddTexture(packageMaterialDataModel.TransparencyMap, packageMaterialDataStore, animationSetDataModel);
            }

            if (packageMaterialDataModel.AnisotropicMap != null)
            {
                ((InventoryMaterialDataModel)packageMaterialDataModel).AnisotropicMap = RetrieveOrAddTexture(packageMaterialDataModel.AnisotropicMap, packageMaterialDataStore, animationSetDataModel);
            }
            if (packageMaterialDataModel.MetallicMap != null)
            {
                ((InventoryMaterialDataModel)packageMaterialDataModel).MetallicMap = RetrieveOrAddTexture(packageMaterialDataModel.MetallicMap, packageMaterialDataStore, animationSetDataModel);
            }
            if (packageMaterialDataModel.RoughnessMap != null)
            {
                ((InventoryMaterialDataModel)packageMaterialDataModel).RoughnessMap = RetrieveOrAddTexture(packageMaterialDataModel.RoughnessMap, packageMaterialDataStore, animationSetDataModel);
            }

            // Add each of the animations to the animation set
            foreach (IAnimationDataModel animationDataModel in packageMaterialDataModel.Animations)
            {
                // Every animation of the material is added to the set the caller passed in,
                // whether it is the root or a referenced material.
                this.changer.AddReference(animationSetDataModel, "Animations", animationDataModel);
            }
        }

        /// <summary>
        /// Registers the file with the renderer API chosen below and imports its module info.
        /// Returns null after notifying the user when the import throws. resourceSearchPath is
        /// optional, and an absent directory is ignored.
        /// </summary>
        public IMdlModuleInfo LoadMdlModule(string materialFilePath, bool isAxf, string resourceSearchPath = null)
        {
            // Makes sure the renderer manager is initialized before RendererApi and StellarApi are
            // read.
            SetupStellarApi();

            IRendererApi currentApi = RendererApi;
            // Falls back to Stellar when the active renderer does not support the format. For
            // example, an .axf file on a renderer without AxF support is imported through Stellar.
            if (isAxf && !currentApi.Details.MaterialsSupportAxF)
            {
                currentApi = StellarApi;
            }
            else if (!isAxf && !currentApi.Details.MaterialsSupportMDL)
            {
                currentApi = StellarApi;
            }

            // When Stellar is initialized but is not the chosen API, the path is also registered
            // with Stellar, so both renderers can find the module.
            if (StellarApi.IsInitialized && currentApi != StellarApi)
            {
                StellarApi.AddShaderPath(materialFilePath);
            }

            // The path that the chosen API returns is the one passed to the importer; the path the
            // caller gave is kept as OriginalFileName.
            string resolvedMaterialFilePath = currentApi.AddShaderPath(materialFilePath);

            if (resourceSearchPath != null && Directory.Exists(resourceSearchPath))
            {
                if (StellarApi.IsInitialized && currentApi != StellarApi)
                {
                    StellarApi.AddResourcePath(resourceSearchPath);
                }
                currentApi.AddResourcePath(resourceSearchPath);
            }

            IMdlModuleInfo moduleInfo;
            try
            {
                if (isAxf)
                {
                    moduleInfo = currentApi.MdlImporter.ImportMdlModuleInfo(resolvedMaterialFilePath, true);
                }
                else
                {
                    moduleInfo = currentApi.MdlImporter.ImportMdlModuleInfo(resolvedMaterialFilePath, false);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The notification uses the bare file name, not the
                // full path.
                Log.Error(ex.Message);
                this.notifications.Show(
                    string.Format(ApplicationLayerResource.DM_Error_loading_document_Notification, Path.GetFileName(materialFilePath),
                        ex.Message), NotificationButtons.Ok,
                    NotificationTypes.AssetLoadingError);
                return null;
            }

            // BuildMdlUserMaterial copies this into MdlFilePath, so materials keep the path the
            // caller passed and not the resolved one.
            moduleInfo.OriginalFileName = materialFilePath;
            return moduleInfo;
        }

        public IInventoryMaterialDataModel ImportFrom3DxFile(string materialFilePath)
        {
            // A file with several PBR materials yields only the first; an empty result gives null.
            return this.Reader3Dx.ReadPbrMaterials(materialFilePath).FirstOrDefault();
        }

        public IInventoryMaterialDataModel ImportFromDspbrFile(string materialFilePath)
        {
            return this.ReaderDspbr.ReadDspbrMaterial(materialFilePath);
        }

        /// <summary>
        /// Creates one inventory material for each definition in the module and adds each to the
        /// inventory. Returns the first of them, or null when loading fails or the module holds no
        /// definitions.
        /// </summary>
        public IInventoryMaterialDataModel ImportFromMdlFile(string materialFilePath, bool isAxf)
        {
            IMdlModuleInfo moduleInfo = LoadMdlModule(materialFilePath, isAxf);
            if (moduleInfo == null)
            {
                return null;
            }

            InventoryMaterialDataModel firstMaterialDataModel = null;

            MdlFileHandle assetHandle;
            // If the module is already mapped, its existing handle is reused and its Uri is left
            // unchanged.
            moduleHandleMap.TryGetValue(moduleInfo, out assetHandle);

            if (assetHandle == null)
            {
                assetHandle = new MdlFileHandle();
                assetHandle.Uri = new Uri(materialFilePath);
                assetHandle.ModuleInfo = moduleInfo;

                MapAssetToModule(moduleInfo, assetHandle);
            }

            // A single name manager is shared by every definition in this import.
            ObjectNameManager objectNameManager = new ObjectNameManager(this.dataProvider);

            foreach (var mdlMaterialDefinition in moduleInfo?.MaterialDefinitionList)
            {
                InventoryMaterialDataModel materialDataModel = new InventoryMaterialDataModel();
                // DisplayName is preferred; otherwise the last "::" segment of the qualified name
                // is used, so "::lib::metals::Brushed_Steel" yields "Brushed_Steel" as the base
                // name.
                materialDataModel.Name = objectNameManager.CreateName(typeof(InventoryMaterialDataModel),
                    mdlMaterialDefinition.DisplayName ?? mdlMaterialDefinition.MaterialDefinitionName.Split(new string[] { "::" }, StringSplitOptions.None).Last());
                // All materials from one module share this one handle.
                materialDataModel.AssetHandle = assetHandle;

                GenericMdlMaterial userMaterial = BuildMdlUserMaterial(mdlMaterialDefinition, moduleInfo, isAxf);
                materialDataModel.Material = userMaterial;

                // Each definition is added to the inventory here, not only the one that is
                // returned.
                this.changer.AddReference(dataProvider.Project.Inventory, "Materials", materialDataModel);

                if (firstMaterialDataModel == null)
                    firstMaterialDataModel = materialDataModel;
            }

            return firstMaterialDataModel;
        }

        /// <summary>
        /// Builds the material object from a definition: the AxF subtype is used when isAxf is set,
        /// the file path and qualified definition name are recorded, and every attribute in the
        /// definition's attribute set is resolved onto the material.
        /// </summary>
        private GenericMdlMaterial BuildMdlUserMaterial(IMdlMaterialDefinitionInfo materialDefinition, IMdlModuleInfo mdlModuleInfo, bool isAxf)
        {
            GenericMdlMaterial mdlMaterial = isAxf ? new GenericAxfMaterial() : new GenericMdlMaterial();

            mdlMaterial.MdlFilePath = mdlModuleInfo.OriginalFileName;
            mdlMaterial.MdlMaterialDataBaseName = materialDefinition.MaterialDefinitionName;

            GenericMaterialAttributeSet paramSet = materialDefinition?.GenericMaterialAttributeSet;
            if (paramSet != null)
            {
                // Iterate through the set and resolve all values
                foreach (var attributeEntry in paramSet.Attributes)
                {
                    // How each value is resolved is up to GenericMdlMaterial.ResolveValue; it is
                    // given the whole definition as context.
                    mdlMaterial.ResolveValue(materialDefinition, attributeEntry);
                }
            }

            return mdlMaterial;
        }

        /// <summary>
        /// The first handle added for a module is kept, and later calls for the same module change
        /// nothing.
        /// </summary>
        public void MapAssetToModule(IMdlModuleInfo module, MdlFileHandle handle)
        {
            if (!moduleHandleMap.ContainsKey(module))
                moduleHandleMap.Add(module, handle);
        }

        /// <summary>
        /// A part instance or decal target receives the material directly. A material target means
        /// "replace it everywhere": every part instance that points at it gets the new material.
        /// Any other target type returns false.
        /// </summary>
        public bool ApplyMaterial(IInventoryMaterialDataModel materialDataModel, IBaseDataModel targetDataModel)
        {
            bool success = false;
            if (targetDataModel is IPartInstanceDataModel || targetDataModel is IDecalDataModel)
            {
                success = ApplyMaterial(materialDataModel, (IAnimatableDataModel)targetDataModel);
            }
            else if (targetDataModel is IInventoryMaterialDataModel)
            {
                // All reassignments are grouped in one composite command on the UI changer.
                using (this.uiChanger.BeginCompositeCommand())
                {
                    // Only part instances are collected here, so decals that point at the target
                    // material are left unchanged.
                    var sceneNodeDataModels = this.dataProvider.Project.WhoPointsAt(targetDataModel).Where(n => n is IPartInstanceDataModel);
                    foreach (IBaseDataModel instanceDataModel in sceneNodeDataModels)
                    {
                        // The result is true if at least one instance was updated. For example,
                        // with 3 referencing instances it is true; with 0 it stays false.
                        success |= ApplyMaterial(materialDataModel, (IAnimatableDataModel)instanceDataModel);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Always returns true; the change goes through the UI changer.
        /// </summary>
        bool ApplyMaterial(IInventoryMaterialDataModel materialDataModel, IAnimatableDataModel targetDataModel)
        {
            this.uiChanger.ChangeProperty(targetDataModel, "Material", materialDataModel);
            return true;
        }

        /// <summary>
        /// Builds a package in a temporary directory from the material and its project thumbnails
        /// and assets, saves it to materialPackagePath, and removes the temporary directory whether
        /// or not the save succeeds.
        /// </summary>
        public void SaveMaterialDocumentFile(string materialPackagePath, IInventoryMaterialDataModel materialDataModel)
        {
            string packagePath = this.tempDirectoryManager.GenerateTempPath();
            try
            {
                // The material's relevant assets are acquired into the project store first, so the
                // copy loop below can find them there.
                this.projectAssetAcquisitionManager.AcquireRelevantAssets(materialDataModel, true, null, new DummyProgressState());
                MaterialPackageDataStore packageDataStore = new MaterialPackageDataStore(packagePath);
                packageDataStore.DataModelStore.UpdateValue(materialDataModel);

                var projectThumbnailStore = this.projectPackageDataStoreProvider.ProjectDataStore.ThumbnailStore;
                // The material's own project thumbnail becomes the thumbnail of the whole package.
                if (projectThumbnailStore.ContainsKey(materialDataModel))
                {
                    var projectThumbnail = projectThumbnailStore.GetValue(materialDataModel);
                    packageDataStore.PackageThumbnail.UpdateValue(projectThumbnail);
                }

                // Every asset handle reachable from the material (textures, MDL handles and so on)
                // has its thumbnail and asset copied when the project store holds them; the rest
                // are skipped.
                List<IAssetHandleDataModel> assetHandles = materialDataModel.Traverse().OfType<IAssetHandleDataModel>().ToList();
                foreach (IAssetHandleDataModel assetHandleDataModel in assetHandles)
                {
                    if (projectThumbnailStore.ContainsKey(assetHandleDataModel))
                    {
                        var projectThumbnail = projectThumbnailStore.GetValue(assetHandleDataModel);
                        packageDataStore.ThumbnailStore.UpdateValue(assetHandleDataModel, projectThumbnail);
                    }

                    if (this.projectPackageDataStoreProvider.ProjectDataStore.AssetStore.ContainsKey(assetHandleDataModel.AssetHandle))
                    {
                        var asset = this.projectPackageDataStoreProvider.ProjectDataStore.AssetStore.GetValue(assetHandleDataModel.AssetHandle);
                        packageDataStore.AssetStore.UpdateValue(assetHandleDataModel.AssetHandle, asset);
                    }
                }

                this.materialPackageLoadSave.Save(materialPackagePath, packageDataStore, new DummyProgressState(), _userSettings);
            }
            finally
            {
                try
                {
                    // Any failure while deleting the temporary directory is ignored.
                    this.tempDirectoryManager.DeleteTempPath(packagePath);
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns the project texture with the same GUID when one exists, and adds nothing in that
        /// case. Otherwise it copies the package texture's asset, asset wrapper and thumbnail into
        /// the project stores, adds the texture to the inventory, and returns it.
        /// </summary>
        IInventoryTextureDataModel RetrieveOrAddTexture(IInventoryTextureDataModel packageTextureDataModel, IPackageDataStore<IInventoryMaterialDataModel> materialPackageDataStore,
            IAnimationSetDataModel animationSetDataModel)
        {
            IInventoryTextureDataModel textureDataModel = packageTextureDataModel;
            IInventoryTextureDataModel projectTextureDataModel = this.dataProvider.Project.Inventory.Textures.Where(texture => texture.Guid.Equals(packageTextureDataModel.Guid)).FirstOrDefault();
            if (projectTextureDataModel != null)
            {
                return projectTextureDataModel;
            }
            else
            {
                // A texture with no asset handle, or one whose asset is missing from the package,
                // is still added, but without an asset or wrapper.
                if (textureDataModel.AssetHandle != null && materialPackageDataStore.AssetStore.ContainsKey(textureDataModel.AssetHandle))
                {
                    var asset = materialPackageDataStore.AssetStore.GetValue(textureDataModel.AssetHandle);
                    this.projectPackageDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(textureDataModel.AssetHandle, asset);

                    IAssetWrapper assetWrapper = this.assetWrapperBuilder.BuildAssetWrapper(textureDataModel, asset, false);
                    this.projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(textureDataModel, assetWrapper);
                }

                if (materialPackageDataStore.ThumbnailStore.ContainsKey(textureDataModel))
                {
                    BitmapSource thumbnail = materialPackageDataStore.ThumbnailStore.GetValue(textureDataModel);
                    this.projectPackageDataStoreProvider.ProjectDataStore.ThumbnailStore.UpdateValue(textureDataModel, thumbnail);
                }
            }

            // Only reached for new textures, because the match case has already returned.
            this.changer.AddReference(dataProvider.Project.Inventory, "Textures", textureDataModel);
            return textureDataModel;
        }

        void SetupStellarApi()
        {
            // Initialization is requested only the first time; later calls do nothing while the
            // manager reports that it is initialized.
            if (!_rendererApiManager.IsInitialized)
            {
                _rendererApiManager.InitializeRenderer(false);
            }
        }

        static bool MaterialDataModelsAreEquivalent(IInventoryMaterialDataModel projectMaterialDataModel, IInventoryMaterialDataModel packageMaterialDataModel)
        {
            return false;
        }
    }
}
