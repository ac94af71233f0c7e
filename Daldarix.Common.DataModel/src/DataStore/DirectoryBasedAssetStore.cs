/*
 * Keeps assets as individual files in one directory, each named from the asset handle's Guid plus
 * an extension chosen by handle type, with MDL material files placed under a
 * Materials\{guid}\shaders subtree. CanStore limits which handle types are accepted. ContainsKey
 * turns a handle into a path through GetAssetFilename and checks that the file exists. GetValue
 * and UpdateValue read and write that file by dispatching on handle or value type. Flush deletes
 * one file and raises ItemFlushed, while FlushAll and FlushAllExcept clear the directory without
 * events. UpdateValue raises ItemUpdated after each call that does not throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Image.DirectDraw;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;

namespace Daldarix.Common.DataModel.DataStore
{
    public class DirectoryBasedAssetStore : IDirectoryBasedDataStore<IAssetHandle, object>
    {
        public event EventHandler<DataStoreEventArgs<IAssetHandle>> ItemUpdated;
        public event EventHandler<DataStoreEventArgs<IAssetHandle>> ItemFlushed;

        public DirectoryBasedAssetStore(string directoryPath)
        {
            DirectoryPath = directoryPath;
        }

        public string DirectoryPath { get; private set; }

        /// <summary>
        /// File names relative to DirectoryPath that FlushAllExcept leaves in place; each entry is
        /// compared against a file's path with the directory prefix and one separator character
        /// removed.
        /// </summary>
        public List<string> ExceptionalPathList { get; set; } = new List<string>();

        public bool CanStore(IAssetHandle assetHandle)
        {
            // Nine handle types are accepted; for any other type ContainsKey returns false, so
            // GetValue, UpdateKey, Flush and GetPathToItem treat the handle as absent and throw
            // KeyNotFoundException.
            return assetHandle is ImportedMeshHandle
                   || assetHandle is UriMeshHandle
                   || assetHandle is PackagedMeshHandle
                   || assetHandle is UriImageHandle
                   || assetHandle is PackagedImageHandle
                   || assetHandle is BakedAnimationHandle
                   || assetHandle is IesProfileAssetHandle
                   || assetHandle is ProceduralMeshHandle
                   || assetHandle is MdlFileHandle;
        }

        public bool ContainsKey(IAssetHandle assetHandle)
        {
            if (!CanStore(assetHandle)) return false;

            var filePath = Path.Combine(DirectoryPath, GetAssetFilename(assetHandle));
            return LongFile.Exists(filePath);
        }

        public object GetValue(IAssetHandle assetHandle)
        {
            if (!ContainsKey(assetHandle)) throw new KeyNotFoundException("Attempted to get non-existant asset.");

            var filePath = Path.Combine(DirectoryPath, GetAssetFilename(assetHandle));

            // MDL assets are returned as a path wrapper only; the stored file is not opened or
            // read here.
            if (assetHandle is MdlFileHandle)
            {
                return new GenericMdlMaterialData
                       {
                           MdlFilePath = filePath
                       };
            }

            // Every remaining branch reads from this one stream, which is closed when the method
            // returns or throws.
            using (var stream = File.OpenRead(filePath))
            {
                if (assetHandle is MeshHandle)
                {
                    return new MeshInstanceInfo(MeshIO.ReadMesh(stream));
                }

                if (assetHandle is ImageHandle)
                {
                    return DirectDrawImageLoadSave.Load(stream);
                }

                if (assetHandle is BakedAnimationHandle)
                {
                    return BakedAnimationDataLoadSave.Load(stream);
                }

                // An IES profile is returned as a file Uri pointing at the stored file rather than
                // as parsed data.
                if (assetHandle is IesProfileAssetHandle)
                {
                    if (!File.Exists(filePath))
                    {
                        StreamOperations.WriteStreamToFile(stream, filePath);
                    }

                    var iesProfileAsset = new IesProfileData
                                          {
                                              IesUri = new Uri(filePath)
                                          };
                    return iesProfileAsset;
                }

                // Reached when a handle passes ContainsKey but matches none of the type tests
                // above.
                throw new ApplicationException("Unexpected asset handle type.");
            }
        }

        /// <summary>
        /// Copies the stored file from the source key's path to the target key's path. The source
        /// file stays in place and no event is raised. Both keys go through ContainsKey and
        /// GetAssetFilename, so both must be storable types.
        /// </summary>
        public void UpdateKey(IAssetHandle source, IAssetHandle target)
        {
            if (!ContainsKey(source)) throw new KeyNotFoundException("Attempted to update key for non-existant asset.");
            if (ContainsKey(target)) throw new ApplicationException("Attempted to overwrite existing asset.");

            var sourcePath = Path.Combine(DirectoryPath, GetAssetFilename(source));
            var targetPath = Path.Combine(DirectoryPath, GetAssetFilename(target));
            File.Copy(sourcePath, targetPath);
        }

        /// <summary>
        /// Dispatch is on the runtime type of value, except for the MDL branch, which tests the
        /// handle and ignores value. Because that branch comes after the mesh, image and animation
        /// checks, an MDL handle paired with one of those value types takes the earlier branch. The
        /// file name is computed from the handle first, so a handle type that GetAssetFilename
        /// rejects throws before anything is written.
        /// </summary>
        public void UpdateValue(IAssetHandle assetHandle,
                                object value)
        {
            var assetFilename = GetAssetFilename(assetHandle);
            var filePath = Path.Combine(DirectoryPath, assetFilename);
            if (value is MeshInstanceInfo)
            {
                MeshIO.WriteMesh(((MeshInstanceInfo)value).Mesh, filePath);
            }
            else if (value is Daldarix.Exchange.Imaging.Types.Image)
            {
                DirectDrawImageLoadSave.Save(((Daldarix.Exchange.Imaging.Types.Image)value), filePath);
            }
            else if (value is IBakedAnimationData)
            {
                using (var fileStream = File.Create(filePath))
                {
                    BakedAnimationDataLoadSave.Save(fileStream, (IBakedAnimationData)value);
                }
            }
            else if (assetHandle is MdlFileHandle)
            {
                var handle = assetHandle as MdlFileHandle;
                // Failures saving the MDL module are written to the console and swallowed, so
                // ItemUpdated is still raised below.
                try
                {
                    MdlModuleLoadSave.Save(handle, filePath);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
            else if (value is IesProfileData)
            {
                // The IES data is copied from the file its IesUri points to. An existing file at
                // the target path is left untouched, so an earlier stored copy is not replaced.
                using (var fileStream = File.OpenRead((value as IesProfileData).IesUri.LocalPath))
                {
                    if (!File.Exists(filePath))
                    {
                        StreamOperations.WriteStreamToFile(fileStream, filePath);
                    }
                }
            }
            else
            {
                throw new ApplicationException("Unexpected asset type.");
            }

            OnItemUpdated(assetHandle);
        }

        /// <summary>
        /// Deletes the one file for the handle and raises ItemFlushed; missing or unstorable
        /// handles throw KeyNotFoundException instead.
        /// </summary>
        public void Flush(IAssetHandle assetHandle)
        {
            if (!ContainsKey(assetHandle)) throw new KeyNotFoundException("Attempted to flush non-existant asset.");

            var filePath = Path.Combine(DirectoryPath, GetAssetFilename(assetHandle));
            File.Delete(filePath);
            OnItemFlushed(assetHandle);
        }

        /// <summary>
        /// Directory.GetFiles lists only files directly in DirectoryPath, so subdirectories such as
        /// Materials are not touched, and no ItemFlushed event is raised.
        /// </summary>
        public void FlushAll()
        {
            var filePaths = Directory.GetFiles(DirectoryPath);
            foreach (var filePath in filePaths)
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Builds two keep-lists from keys, then deletes top-level files and cleans Materials
        /// subfolders that are not on them, raising no events. Keys whose files are not present are
        /// ignored.
        /// </summary>
        public void FlushAllExcept(IEnumerable<IAssetHandle> keys)
        {
            var filePathsToSkip = new FilePathDictionary<int>();
            List<string> additionalAssetsToSkip = new List<string>();

            foreach (var key in keys)
            {
                if (ContainsKey(key))
                {
                    // The first MDL key seen for a given Guid only records that Guid, which later
                    // protects its Materials\{guid} folder, and skips the file-path list. A later
                    // MDL key with the same Guid falls through and adds its path as well.
                    if (key is MdlFileHandle)
                    {
                        if (!additionalAssetsToSkip.Contains(key.Guid.ToString()))
                        {
                            additionalAssetsToSkip.Add(key.Guid.ToString());
                            continue;
                        }
                    }
                    var itemPath = GetPathToItem(key);
                    if (!filePathsToSkip.ContainsKey(itemPath))
                    {
                        filePathsToSkip.Add(itemPath, 0);
                    }
                }
            }

            try
            {
                string[] filePaths = Directory.GetFiles(DirectoryPath);
                // A file survives if its full path matches a kept key or its name relative to
                // DirectoryPath is in ExceptionalPathList. For example, with DirectoryPath <dir>,
                // the file <dir>\a.bmd is looked up in that list as a.bmd.
                foreach (var filePath in filePaths)
                {
                    //not assets, omit directory relative path. 
                    if (!filePathsToSkip.ContainsKey(filePath) && !this.ExceptionalPathList.Contains(filePath.Substring(DirectoryPath.Length + 1)))
                    {
                        File.Delete(filePath);
                    }
                }
                // MDL assets live in per-Guid folders under Materials. Each folder whose name
                // matches a kept MDL Guid is left alone, and every other folder is passed to
                // FileHelpers.CleanDirectory.
                if (Directory.Exists(Path.Combine(DirectoryPath, "Materials")))
                {
                    var subDirectoryPaths = Directory.GetDirectories(DirectoryPath + "\\Materials");
                    foreach (var subDirectoryPath in subDirectoryPaths)
                    {
                        var directoryName = new DirectoryInfo(subDirectoryPath + "\\").Name;
                        if (!additionalAssetsToSkip.Contains(directoryName))
                        {
                            FileHelpers.CleanDirectory(subDirectoryPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining deletions and is only logged, so the directory
                // may be left partly flushed.
                Log.Debug($@"Eror flushing assets: {ex.ToString()}");
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when the file is missing or the handle type is unstorable;
        /// otherwise returns the full path.
        /// </summary>
        public string GetPathToItem(IAssetHandle assetHandle)
        {
            if (!ContainsKey(assetHandle)) throw new KeyNotFoundException("Attempted to obtain path to non-existant asset.");
            return Path.Combine(DirectoryPath, GetAssetFilename(assetHandle));
        }

        #region Helper Methods

        /// <summary>
        /// Maps a handle to a path relative to DirectoryPath. Mesh, image, animation and IES
        /// handles become {guid} plus .bmd, .dds, .bsa or .ies, and MDL handles become a nested
        /// path under Materials\{guid}\shaders. Any other handle type throws ApplicationException.
        /// </summary>
        private static string GetAssetFilename(IAssetHandle assetHandle)
        {
            if (assetHandle is MeshHandle)
            {
                return assetHandle.Guid + ".bmd";
            }

            if (assetHandle is ImageHandle)
            {
                return assetHandle.Guid + ".dds";
            }

            if (assetHandle is BakedAnimationHandle)
            {
                return assetHandle.Guid + ".bsa";
            }

            if (assetHandle is IesProfileAssetHandle)
            {
                return assetHandle.Guid + ".ies";
            }

            if (assetHandle is MdlFileHandle)
            {
                // Without a module reference path, the shader file sits directly in shaders, and
                // its name is taken from the Uri's local path.
                if ((assetHandle as MdlFileHandle).ModuleReferencePath == null)
                {
                    return "Materials\\" + assetHandle.Guid + "\\shaders\\" + Path.GetFileName((assetHandle as MdlFileHandle).Uri.LocalPath);
                }
                // The module path is the reference path up to its last '::', so
                // 'mdl::base::foo::Mat' gives 'mdl::base::foo'. A reference path with no '::'
                // makes LastIndexOf return -1, and Substring then throws.
                var moduleRefPath =
                    (assetHandle as MdlFileHandle).ModuleReferencePath.Substring(0, (assetHandle as MdlFileHandle).ModuleReferencePath.LastIndexOf("::", StringComparison.Ordinal));
                if (moduleRefPath == "mdl")
                {
                    //Special case when referring to the default mdl module. Lazy with string manips. 
                    moduleRefPath = string.Empty;
                }
                else
                {
                    // Every 'mdl::' is removed and the remaining '::' separators become
                    // backslashes: 'mdl::base::foo' becomes '\base\foo', giving
                    // Materials\{guid}\shaders\base\foo\ followed by the file name.
                    moduleRefPath = "\\" + moduleRefPath.Replace("mdl::", null).Replace("::", "\\");
                }
                // Here the file name comes from Uri.OriginalString, whereas the branch without a
                // reference path uses Uri.LocalPath.
                return "Materials\\" + assetHandle.Guid + "\\shaders" + moduleRefPath + "\\" + Path.GetFileName((assetHandle as MdlFileHandle).Uri.OriginalString);
            }

            throw new ApplicationException("Null asset handle or unexpected asset handle type.");
        }

        #endregion

        #region Notification Methods
        private void OnItemUpdated(IAssetHandle assetHandle)
        {   
            ItemUpdated?.Invoke(this, new DataStoreEventArgs<IAssetHandle> {Key = assetHandle});
        }

        private void OnItemFlushed(IAssetHandle assetHandle)
        {
            ItemFlushed?.Invoke(this, new DataStoreEventArgs<IAssetHandle> {Key = assetHandle});
        }
        #endregion
    }
}
