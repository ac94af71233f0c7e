/*
 * Turns a loaded asset object and the data model holding its handle into an IAssetWrapper,
 * choosing the wrapper by the asset's runtime type. For inventory parts, a mesh wrapper takes the
 * part's symmetry and mesh settings, runs any pending mesh operations and writes the resulting
 * mesh back to the project asset store. Images become texture wrappers tuned by texture settings,
 * and baked animation data serves as its own wrapper. IES and MDL data are stored under the handle
 * and returned as wrappers that carry only its Guid.
 */
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;

namespace Daldarix.Common.DataModel.Asset
{
    public class AssetWrapperBuilder : IAssetWrapperBuilder
    {
        /// <summary>
        /// Gives access to the project's asset store, which the mesh, IES and MDL branches update
        /// under the data model's asset handle.
        /// </summary>
        IProjectPackageDataStoreProvider projectPackageDataStoreProvider;


        public AssetWrapperBuilder(IProjectPackageDataStoreProvider projectPackageDataStoreProvider)
        {
            this.projectPackageDataStoreProvider = projectPackageDataStoreProvider;
        }


        /// <summary>
        /// Tests the asset's type only, so for IES and MDL assets true does not mean
        /// BuildAssetWrapper succeeds: that method also needs a LightDataModel or an
        /// InventoryMaterialDataModel respectively, and throws otherwise.
        /// </summary>
        public bool CanBuildAssetWrapper(object asset)
        {
            if (asset is MeshInstanceInfo)
                return true;
            if (asset is Daldarix.Exchange.Imaging.Types.Image)
                return true;
            if (asset is BakedAnimationData)
                return true;
            if (asset is IesProfileData)
                return true;
            if (asset is GenericMdlMaterialData)
                return true;

            return false;
        }

        public IAssetWrapper BuildAssetWrapper(IAssetHandleDataModel dataModel, object asset, bool initSymmetryFromMesh = false)
        {
            if (asset is MeshInstanceInfo)
            {
                MeshInstanceInfo meshInstanceInfo = (MeshInstanceInfo) asset;

                MeshWrapper meshWrapper = new MeshWrapper();

                // With no mesh, the wrapper is returned uninitialized and no settings, operations
                // or store update are applied.
                if (meshInstanceInfo.Mesh != null)
                {
                    meshWrapper.InitializeDirectMesh(meshInstanceInfo.Mesh, meshInstanceInfo.IsMeshClosed, meshInstanceInfo.IsMeshPlanar, meshInstanceInfo.MeshPlane);

                    if (dataModel is IInventoryPartDataModel)
                    {
                        IInventoryPartDataModel dm = (IInventoryPartDataModel)dataModel;

                        // When this is set, the part's symmetry settings are overwritten from the
                        // mesh; when it is not, whatever the part already holds is kept and
                        // applied.
                        if (initSymmetryFromMesh)
                        {
                            if (meshInstanceInfo.UsesSymmetry)
                            {
                                dm.MeshSettings.ForceSymmetry = true;
                                dm.MeshSettings.ForcedSymmetricPlane = meshInstanceInfo.SymmetryPlane;

                            }
                            else
                            {
                                dm.MeshSettings.ForceSymmetry = false;
                                dm.MeshSettings.ForcedSymmetricPlane = new Plane();
                            }
                        }
                        
                        meshWrapper.ApplyMeshSettings(dm.MeshSettings);

                        if (dm.MeshOperations != null)
                        {
                            meshWrapper.ApplyMeshOperations(dm.MeshOperations);

                            // Only the concrete InventoryPartDataModel has its operations list
                            // cleared; other IInventoryPartDataModel implementations keep theirs,
                            // so a later build with the same data model finds them non-null again.
                            if (dm is InventoryPartDataModel)
                            {
                                ((InventoryPartDataModel)dm).MeshOperations = null;
                            }

                            // The stored asset is replaced by one built from the processed mesh
                            // alone; the original's closed, planar and symmetry values are not
                            // passed to this constructor.
                            MeshInstanceInfo newMeshInstanceInfo = new MeshInstanceInfo(meshWrapper.Mesh);

                            projectPackageDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(dm.AssetHandle, newMeshInstanceInfo);
                        }
                    }
                }

                return meshWrapper;
            }
            else if (asset is Daldarix.Exchange.Imaging.Types.Image)
            {
                TextureWrapper textureWrapper = new TextureWrapper();

                textureWrapper.Guid = dataModel.AssetHandle.Guid;

                textureWrapper.InitializeFromImage((Daldarix.Exchange.Imaging.Types.Image)asset, dataModel.AssetHandle.ToString());

                if (dataModel is IInventoryTextureDataModel)
                {
                    IInventoryTextureDataModel textureDataModel = dataModel as IInventoryTextureDataModel;

                    // The normal-map heuristic and conversion flags come only from inventory
                    // texture data models; any other data model leaves the wrapper as
                    // InitializeFromImage set it.
                    textureWrapper.ApplySettings(textureDataModel.TextureSettings.DoNormalMapHeuristicCheck, textureDataModel.TextureSettings.DoNormalMapConversion);
                }

                return textureWrapper;
            }
            else if (asset is BakedAnimationData)
            {
                // The cast object is returned directly, which compiles only because
                // BakedAnimationData itself implements IAssetWrapper; no new object is created.
                return (BakedAnimationData)asset;
            }
            else if (asset is IesProfileData && dataModel is LightDataModel)
            {
                // The IES data is written to the asset store under the handle, and the returned
                // wrapper holds only the handle's Guid.
                projectPackageDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(dataModel.AssetHandle, asset);

                return new IesProfileWrapper()
                {
                    Guid = dataModel.AssetHandle.Guid
                };
            }
            else if (asset is GenericMdlMaterialData && dataModel is InventoryMaterialDataModel)
            {
                // Follows the same pattern as the IES branch: the material data is stored under
                // the handle and the wrapper carries only its Guid.
                projectPackageDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(dataModel.AssetHandle, asset);

                return new MdlFileWrapper()
                {
                    Guid = dataModel.AssetHandle.Guid
                };
            }
            else
            {
                // Reached for any type that CanBuildAssetWrapper rejects, and for IES or MDL data
                // paired with another data model type.
                throw new System.ApplicationException("Unsupported asset type.");
            }
        }
    }
}
