/*
 * Reads and writes material packages as System.IO.Packaging zip files. Load unpacks a package into
 * a fresh temp folder laid out by MaterialPackageDataStore and returns that store. Save adds each
 * file of a store as a compressed part, linked from the package root by a typed relationship
 * (Material, Thumbnail, Asset or AssetThumbnail), builds the package in a scratch folder and then
 * moves it over the target. Load uses those relationship types to route each part back to its
 * place, so both directions must share the type strings and the Version and Description values.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.DataModelResources;

namespace Daldarix.Common.DataModel.DataStore
{
    public class MaterialPackageLoadSave : IPackageLoadSave<IPackageDataStore<IInventoryMaterialDataModel>>
    {
        /// <summary>
        /// Supplies the folder that Load unpacks into and the scratch folder where Save builds the
        /// package.
        /// </summary>
        private readonly ITempDirectoryManager _tempDirectoryManager;

        public MaterialPackageLoadSave(ITempDirectoryManager tempDirectoryManager)
        {
            _tempDirectoryManager = tempDirectoryManager;
        }

        /// <summary>
        /// The returned store sits in a temp folder that this method does not delete, so the caller
        /// owns that folder. Errors from opening or validating the package reach the caller.
        /// </summary>
        public IPackageDataStore<IInventoryMaterialDataModel> Load(string packageFilePath, IProgressState progressState)
        {
            var tempLocation = _tempDirectoryManager.GenerateTempPath();
            // The store is built first so that its Assets and Thumbnails folders exist before
            // extraction writes into them.
            var cameraDataStore = new MaterialPackageDataStore(tempLocation);

            using (Stream packageStream = new FileStream(packageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                ExtractAndInitializePackage(packageStream, cameraDataStore);
            }

            return cameraDataStore;
        }

        /// <summary>
        /// The existing package file is replaced only after the new one has been written completely
        /// in a temp folder.
        /// </summary>
        public void Save(
            string packageFilePath,
            IPackageDataStore<IInventoryMaterialDataModel> materialDataStore,
            IProgressState progressState,
            IUserSettings settings,
            string tempLocation = null)
        {
            using (progressState.CreateTask(1, DataModelResource.MaterialPackageLoadSave_Writing_appearance_package_ProgressState))
            {
                var fileName = Path.GetFileName(packageFilePath);

                // A path that ends in a separator has no file name, and the temp copy is named
                // after it.
                if (string.IsNullOrEmpty(fileName))
                {
                    throw new ApplicationException(DataModelResource.DMR_Invalid_package_ProgressState);
                }

                var tempPackagePath = _tempDirectoryManager.GenerateTempPath();
                var newTempPackageFilePath = Path.Combine(tempPackagePath, fileName);

                try
                {
                    using (Package package = Package.Open(newTempPackageFilePath, FileMode.Create))
                    {
                        package.PackageProperties.Version = "2011.0";
                        package.PackageProperties.Description = "Daldarix Material File";
                        package.PackageProperties.Title = fileName;
                        // Part names are taken relative to the folder that holds Material.xml, the
                        // store's root, so every file added must lie beneath it.
                        var dataRootDirectoryPath = Path.GetDirectoryName(materialDataStore.DataModelStore.FilePath);

                        using (var task = progressState.CreateTask(.1f, DataModelResource.CPLS_Adding_base_files_to_ProgressState))
                        {
                            // Add data model and thumbnail.
                            AddPartToPackage(package, dataRootDirectoryPath, materialDataStore.DataModelStore.FilePath, "text/xml", "Material");
                            // Added without a check. AddPartToPackage returns false and adds
                            // nothing when Thumb.png does not exist.
                            AddPartToPackage(package, dataRootDirectoryPath, materialDataStore.PackageThumbnail.FilePath, "application/octet-stream", "Thumbnail");
                        }

                        // Add the assets.
                        using (var task = progressState.CreateTask(.7f, DataModelResource.CPLS_Adding_asset_files_to_package_ProgressState))
                        {
                            // Searches all subfolders, so nested assets keep their relative
                            // folders in the part name. Load rebuilds those folders by turning /
                            // back into \.
                            foreach (var assetPath in Directory.GetFiles(materialDataStore.AssetStore.DirectoryPath, "*.*", SearchOption.AllDirectories))
                            {
                                AddPartToPackage(package, dataRootDirectoryPath, assetPath, "application/octet-stream", "Asset");
                            }
                            // Only files directly inside Thumbnails are packed, under
                            // AssetThumbnail.
                            foreach (var assetThumbnailPath in Directory.GetFiles(materialDataStore.ThumbnailStore.DirectoryPath))
                            {
                                AddPartToPackage(package, dataRootDirectoryPath, assetThumbnailPath, "application/octet-stream", "AssetThumbnail");
                            }
                        }
                    }

                    // The package has been disposed by now, so its file is complete and closed
                    // before the move.
                    using (var task = progressState.CreateTask(1, DataModelResource.CameraPackageLoadSave_Finalizing_package_save_ProgressState))
                    {
                        try
                        {
                            if (File.Exists(packageFilePath))
                            {
                                // Delete file because File.Move does not support directly overwriting files.
                                File.Delete(packageFilePath);
                            }
                            // A failure in the delete or the move becomes an ApplicationException
                            // that wraps the original exception.
                            File.Move(newTempPackageFilePath, packageFilePath);
                        }
                        catch (Exception e)
                        {
                            throw new ApplicationException("Unable to save package file.  This is probably due to the destination file being open or marked as read-only.", e);
                        }
                    }
                }
                finally
                {
                    // Attempt to clean up the tempPath directory just in case those haven't been deleted already.
                    try
                    {
                        // Runs on success and on failure. Errors during cleanup are swallowed so
                        // they cannot mask the save's own result.
                        _tempDirectoryManager.DeleteTempPath(tempPackagePath);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns false without touching the package when filePath does not exist, and true after
        /// the part and its relationship are added. Otherwise it behaves as in
        /// CameraPackageLoadSave: the part name is the file path with the normalized root and one
        /// separator cut off. For example, root C:\T\abc and file C:\T\abc\Assets\sub\a.png leave
        /// Assets\sub\a.png.
        /// </summary>
        private static bool AddPartToPackage(
            Package package,
            string projectDataRootDirectoryPath,
            string filePath,
            string partMediaType,
            string relationshipType)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }

            // Normalize the two paths we'll be trying to make relative.  They have to be in the exact same format with exact same slashes/etc.
            var normalizedProjectDataRootDirectoryPath = FilePathNormalizer.NormalizePathStringFast(projectDataRootDirectoryPath);
            var normalizedFilePath = FilePathNormalizer.NormalizePathStringFast(filePath);

            var packageUri = PackUriHelper.CreatePartUri(new Uri(normalizedFilePath.Substring(normalizedProjectDataRootDirectoryPath.Length + 1), UriKind.Relative));

            // CreatePart throws if a part with this URI was already added, so each file may be
            // added only once.
            var packagePart = package.CreatePart(packageUri, partMediaType, CompressionOption.Maximum);
            using (var packagePartStream = packagePart.GetStream())
            {
                StreamOperations.WriteFileToStream(filePath, packagePartStream);
            }

            package.CreateRelationship(packagePart.Uri, TargetMode.Internal, relationshipType);
            return true;
        }

        /// <summary>
        /// Resolves relativePath inside directoryPath and throws FileFormatException when the
        /// result falls outside it. Appending a separator to the base makes the prefix test exact.
        /// With base C:\T\Assets, ..\Assets2\x becomes C:\T\Assets2\x, which fails the StartsWith
        /// check against C:\T\Assets\. Letter case is ignored.
        /// </summary>
        private static string GetPathInsideDirectory(string directoryPath, string relativePath)
        {
            var baseFullPath = Path.GetFullPath(directoryPath);
            if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFullPath += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(Path.Combine(baseFullPath, relativePath));
            if (!fullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new FileFormatException("Package part path is outside of the target directory.");
            }

            return fullPath;
        }

        /// <summary>
        /// Checks Version and Description, then writes each relationship type's parts to the store.
        /// With no Material relationship, Material.xml stays unwritten and no error is raised.
        /// </summary>
        private static void ExtractAndInitializePackage(Stream packageStream, IPackageDataStore<IInventoryMaterialDataModel> materialDataStore)
        {
            using (Package package = Package.Open(packageStream, FileMode.Open, FileAccess.Read))
            {
                // Both values must equal exactly what Save writes. A missing value is rejected
                // too, before anything is written.
                if (string.IsNullOrEmpty(package.PackageProperties.Version) ||
                    !package.PackageProperties.Version.Equals("2011.0"))
                {
                    throw new ApplicationException("Invalid project package version");
                }
                if (string.IsNullOrEmpty(package.PackageProperties.Description) ||
                    !package.PackageProperties.Description.Equals("Daldarix Material File"))
                {
                    throw new ApplicationException("Invalid project package description");
                }

                // Only the first Material relationship is used, and errors here are not caught.
                foreach (PackageRelationship relationship in package.GetRelationshipsByType("Material"))
                {
                    var targetUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri);
                    var part = package.GetPart(targetUri);

                    StreamOperations.WriteStreamToFile(part.GetStream(), materialDataStore.DataModelStore.FilePath);

                    break;
                }

                // Each asset gets its own try. A FileFormatException, such as a rejected path, or
                // an InvalidOperationException skips that asset, and the loop continues.
                foreach (PackageRelationship relationship in package.GetRelationshipsByType("Asset"))
                {
                    try
                    {
                        var targetUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri);
                        var part = package.GetPart(targetUri);

                        // The text after a fixed-length prefix of the target URI becomes the path
                        // relative to the destination folder.
                        var assetFile = relationship.TargetUri.ToString().Substring(8);
                        // Replacing / with \ turns the URI's subfolders into Windows path parts.
                        // Names ending in .thb.png, in any case, go to Thumbnails, and the rest go
                        // to Assets.
                        var destinationFilePath = GetPathInsideDirectory(assetFile.ToLowerInvariant().EndsWith(".thb.png")
                                                                   ? materialDataStore.ThumbnailStore.DirectoryPath
                                                                   : materialDataStore.AssetStore.DirectoryPath, assetFile.Replace("/", "\\"));

                        // Convert this on load
                        if (destinationFilePath.ToLowerInvariant().EndsWith(".luxt"))
                        {
                            // A .luxt mesh is converted through MeshIO and saved straight in
                            // Assets as a .bmd file with the same base name, so sub/m.luxt becomes
                            // m.bmd in Assets, and its subfolder is dropped.
                            var mesh = MeshLuxtReadOperations.ReadMeshLuxT(part.GetStream());
                            var memoryStream = new MemoryStream();
                            MeshIO.WriteMesh(mesh, memoryStream);
                            destinationFilePath = Path.Combine(materialDataStore.AssetStore.DirectoryPath,
                                                   Path.GetFileNameWithoutExtension(assetFile) + ".bmd");

                            // Rewinds the buffer so the whole mesh is copied to the file.
                            memoryStream.Position = 0;
                            StreamOperations.WriteStreamToFile(memoryStream, destinationFilePath);

                        }
                        else
                        {
                            StreamOperations.WriteStreamToFile(part.GetStream(), destinationFilePath);
                        }
                    }
                    catch (FileFormatException)
                    {
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }

                // GetPart is outside the try, so a missing part ends the load; only a rejected
                // destination path is skipped.
                foreach (PackageRelationship relationship in package.GetRelationshipsByType("AssetThumbnail"))
                {
                    var targetUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri);
                    var part = package.GetPart(targetUri);

                    // Trims a fixed prefix, like the Asset pass, but the prefix here is longer.
                    var assetFile = relationship.TargetUri.ToString().Substring(12);

                    try
                    {
                        var destinationFilePath = GetPathInsideDirectory(materialDataStore.ThumbnailStore.DirectoryPath, assetFile);

                        StreamOperations.WriteStreamToFile(part.GetStream(), destinationFilePath);
                    }
                    catch (FileFormatException)
                    {
                    }
                }

                // Only the first Thumbnail relationship is written, to Thumb.png. A package saved
                // without that file has no such relationship, and Thumb.png is then not created.
                foreach (PackageRelationship relationship in package.GetRelationshipsByType("Thumbnail"))
                {
                    var targetUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri);
                    var part = package.GetPart(targetUri);

                    try
                    {
                        StreamOperations.WriteStreamToFile(part.GetStream(), materialDataStore.PackageThumbnail.FilePath);
                    }
                    catch (FileFormatException)
                    {
                    }

                    break;
                }
            }
        }
    }
}
