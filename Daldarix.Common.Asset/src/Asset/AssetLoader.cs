/*
 * Turns a batch of asset handles into loaded objects. LoadAssets walks the queue once, reporting
 * progress per item. For each handle it takes the store's value, or loads the asset when
 * IsAssetDirectlyLoadable accepts the handle's type, or records null; a failure is logged and the
 * exception itself becomes the entry. LoadAsset picks one overload per handle kind by runtime type
 * and produces GPU textures, mesh wrappers or small descriptor objects. The context supplies the
 * device adapter for procedural textures, and the file source maps mesh URIs to local paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;
using Plane = Daldarix.Common.Base.GeometryMath.Plane;
using Daldarix.LocalizationResources.AnimationResources;

namespace Daldarix.Common.Asset.Asset
{
    public class AssetLoader : IAssetLoader
    {
        private static readonly ILog Log = LogManager.GetLogger();
        private readonly IHierarchicalContext _context;
        private readonly IUriFileSource uriFileSource;
        #region Contructor

        public AssetLoader(IHierarchicalContext context, IUriFileSource uriFileSource)
        {
            _context = context;
            this.uriFileSource = uriFileSource;
        } 

        #endregion 

        #region IAssetLoader Members

        /// <summary>
        /// The result has one entry per queued handle, keyed by the handle's own Equals, and a
        /// handle repeated in the queue makes Add throw. An entry's value can be the asset, null
        /// for a type this loader does not handle, or the caught Exception. This method does not
        /// add loaded values to assetStore.
        /// </summary>
        public IDictionary<IAssetHandle, object> LoadAssets(ICollection<IAssetHandle> assetRequestQueue, IDataStore<IAssetHandle, object> assetStore, IProgressState progressState)
        {
            var dictionary = new Dictionary<IAssetHandle, object>();

            using (progressState.CreateTask(1, AnimationResource.AssetLoader_Loading_assets_ProgressTask))
            {
                int index = 0;
                foreach (var assetRequest in assetRequestQueue)
                {
                    // Each item opens a nested task with its 1-based position and the queue size;
                    // for example, the third of five handles passes (3, 5).
                    using (progressState.CreateTask(++index, assetRequestQueue.Count))
                    {
                        try
                        {
                            // A stored value takes precedence, so a handle already in the store is
                            // not reloaded.
                            if (assetStore.ContainsKey(assetRequest))
                            {
                                dictionary.Add(assetRequest, assetStore.GetValue(assetRequest));
                            }else if (IsAssetDirectlyLoadable(assetRequest))
                            {
                                dictionary.Add(assetRequest, LoadAsset(assetRequest));
                            }
                            else
                            {
                                dictionary.Add(assetRequest, null);
                            }
                        }

                        catch(Exception ex)
                        {
                            // Storing the exception as the entry lets the rest of the batch
                            // continue after one handle fails.
                            Log.Warn("Error trying to load asset " + assetRequest, ex);
                            dictionary.Add(assetRequest, ex);
                        }
                    }
                }
            }

            return dictionary;

        }

        /// <summary>
        /// Tests each known type in turn and calls the matching overload; any other type gives
        /// null. LoadAssets calls this only after IsAssetDirectlyLoadable, so the two methods must
        /// list the same types.
        /// </summary>
        private object LoadAsset(IAssetHandle handle)
        {
            if (handle is ResourceTextureHandle)
            {
                return LoadAsset(handle as ResourceTextureHandle);
            }
            if (handle is ProceduralTextureHandle)
            {
                return LoadAsset(_context, handle as ProceduralTextureHandle);
            }
            if (handle is UriMeshHandle)
            {
                return LoadAsset(handle as UriMeshHandle);
            }
            if (handle is ResourceMeshHandle)
            {
                return LoadAsset(handle as ResourceMeshHandle);
            }
            if(handle is ProceduralMeshHandle)
            {
                return LoadAsset(handle as ProceduralMeshHandle);
            }
            if (handle is IesProfileAssetHandle)
            {
                return LoadAsset(handle as IesProfileAssetHandle);
            }
            if (handle is MdlFileHandle)
            {
                return LoadAsset(handle as MdlFileHandle);
            }
            return null;
        }

        /// <summary>
        /// A type accepted here but missing from LoadAsset would load as null, and a type missing
        /// here would never be loaded.
        /// </summary>
        public bool IsAssetDirectlyLoadable(IAssetHandle handle)
        {
            if (handle is ResourceTextureHandle)
            {
                return true;
            }
            else if (handle is ProceduralTextureHandle)
            {
                return true;
            }
            else if (handle is UriMeshHandle)
            {
                return true;
            }
            else if (handle is ResourceMeshHandle)
            {
                return true;
            }
            else if (handle is ProceduralMeshHandle)
            {
                return true;
            }
            else if (handle is IesProfileAssetHandle)
            {
                return true;
            }
            else if (handle is MdlFileHandle)
            {
                return true;
            }
            else{
                return false;
            }
        }

        #endregion

        #region Static Methods


        /// <summary>
        /// DeviceContext supplies the device the texture is created on, and the whole embedded
        /// resource stream is read, with its length passed as an int.
        /// </summary>
        private static object LoadAsset(ResourceTextureHandle handle)
        {
            if (handle.DeviceContext == null)
            {
                throw new ApplicationException("DeviceContext must be set before resolving this object.");
            }
    
            Stream resourceTextureStream = handle.Assembly.GetManifestResourceStream(handle.ResourceName);
      
            if (resourceTextureStream == null)
            {
    
                throw new ApplicationException("Could not obtain stream for resource texture '" + handle.ResourceName + "'.");
            }

            // IsCubeTexture then decides whether the texture is wrapped as a cube texture or as a
            // 2D texture.
            SharpDX.Direct3D11.Texture2D texture = Texture2DUtils.FromStream(handle.DeviceContext.Device, resourceTextureStream, (int)resourceTextureStream.Length);

            // The cast to BaseTexture gives both branches of the conditional a common type.
            return handle.IsCubeTexture? (BaseTexture)new TextureCubeAdapter { TextureResource = texture }: new Texture2DAdapter { TextureResource = texture };
        }

        /// <summary>
        /// Uses the first IDeviceAdapterBaseContext among the context and its descendants, and
        /// First throws if there is none. The handle's DeviceContext is still required and is
        /// passed separately.
        /// </summary>
        private static object LoadAsset(IHierarchicalContext context, ProceduralTextureHandle handle)
        {
            if (handle.DeviceContext == null)
            {
                throw new ApplicationException("DeviceContext must be set before resolving this object.");
            }

            return ProceduralTextureCreator.GenerateProcedural(context.FindAllDescendentsInclusive<IDeviceAdapterBaseContext>().First(), handle.ProceduralTextureType, handle.ProceduralTextureData, handle.DeviceContext, null);
        }

        private object LoadAsset(UriMeshHandle handle)
        {
            try
            {
                // Only the extension picks the reader, compared in lower case, so both "Car.LUXT"
                // and "car.luxt" go to the LuxT reader and every other extension goes to MeshIO.
                string path = uriFileSource.GetFilePath(handle.Uri);
                string ext = Path.GetExtension(path);
                IMesh mesh = (ext != null && ext.ToLowerInvariant() == ".luxt") ?
                    MeshLuxtReadOperations.ReadMeshLuxT(path) :
                    MeshIO.ReadMesh(path);

                // A null mesh is raised as a URI resolution failure so that it takes the same path
                // as other UriResolutionExceptions.
                if (mesh == null)
                {
                    throw new UriResolutionException(handle.Uri);
                }
                 
                return new MeshInstanceInfo(mesh);
                  
            }
            catch (UriResolutionException ex)
            {
                // Every UriResolutionException from the try block becomes an
                // AssetNotFoundException carrying the handle and the unresolved Uri.
                throw new AssetNotFoundException(handle, ex.Uri);
            }
        }

        private static object LoadAsset(ResourceMeshHandle handle)
        {
            // The embedded mesh is read from the handle's Assembly, so the Assembly must be set; a
            // missing resource stream or an unreadable mesh also throws.
            if (handle.Assembly == null)
            {   
                throw new ApplicationException("Failed to load Assembly for Resource Mesh '" + handle.ResourceName + "'.");
            }

            Stream resourceMeshStream = handle.Assembly.GetManifestResourceStream(handle.ResourceName);

            if (resourceMeshStream == null)
            {
                throw new ApplicationException("Could not obtain stream for resource texture '" + handle.ResourceName + "'.");
            }

            IMesh mesh = MeshIO.ReadMesh(resourceMeshStream);

            if (mesh == null)
            {
                throw new ApplicationException("Failed to load resource mesh '" + handle.ResourceName + "'.");
            }

            return new MeshInstanceInfo(mesh);
        }

        private static object LoadAsset(ProceduralMeshHandle handle)
        {   
            // Receives the plane from the planarity call. Object initializer assignments run in
            // the order written, so MeshPlane reads plane only after that call has set it. Closure
            // and planarity come from the procedural parameters, not from the generated mesh.
            Plane plane;

            return new MeshInstanceInfo(ProceduralMeshCreator.GenerateProcedural(handle.ProceduralMeshType, handle.ProceduralMeshData))
             {
                IsMeshClosed = ProceduralMeshCreator.DetermineMeshClosureFromProceduralInitialization(handle.ProceduralMeshType, handle.ProceduralMeshData),
                IsMeshPlanar = ProceduralMeshCreator.DeterminePlanarityFromProceduralInitialization(handle.ProceduralMeshType, handle.ProceduralMeshData, out plane),
                MeshPlane = plane
             };
        }

        private static object LoadAsset(IesProfileAssetHandle handle)
        {
            try
            {
                // The code only checks that a file exists at the Uri's local path; the profile is
                // not read here, and the returned data just carries the Uri. LocalPath throws for
                // a relative Uri, and a null Uri throws as well; any such failure is rethrown as a
                // plain Exception that keeps only the message.
                if (System.IO.File.Exists(handle.Uri.LocalPath))
                {
                    return new IesProfileData { IesUri = handle.Uri };
                }
                else
                {
                    throw new ApplicationException("Failed to load ies profile '" + handle.Uri.LocalPath + "'.");
                }
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message);
            }    
        }

        private static object LoadAsset(MdlFileHandle handle)
        {
            // Returns a new default material data object, and nothing from the handle is used.
            return new GenericMdlMaterialData();
        }
          
        #endregion
    }
}
