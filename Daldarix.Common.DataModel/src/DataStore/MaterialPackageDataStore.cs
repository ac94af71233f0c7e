/*
 * Lays out a material package's working folder and gives one store for each part of it. The
 * constructor fixes the layout under the root: an Assets folder, a Thumbnails folder, a
 * Material.xml data model file and a Thumb.png package thumbnail. It creates the folders up front
 * so that they exist before anything is written into them. MaterialPackageLoadSave fills such a
 * store on Load and reads these paths back on Save.
 */
using System.IO;
using System.Windows.Media.Imaging;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.DataStore;

namespace Daldarix.Common.DataModel.DataStore
{
    public class MaterialPackageDataStore : IPackageDataStore<IInventoryMaterialDataModel>, System.IDisposable
    {
        private readonly PackageThumbnailStore _packageThumbnailStore;
#pragma warning disable CA2213 // Disposable fields should be disposed
        private readonly MaterialFileBasedBaseDataModelStore _fileBasedBaseDataModelStore;
#pragma warning restore CA2213 // Disposable fields should be disposed
        private readonly DirectoryBasedAssetStore _assetStore;
#pragma warning disable CA2213 // Disposable fields should be disposed
        private readonly DirectoryBasedDataModelThumbnailStore _directoryBasedDataModelThumbnailStore;
#pragma warning restore CA2213 // Disposable fields should be disposed

        /// <summary>
        /// rootDirectory may already exist. Directory.CreateDirectory leaves folders that are
        /// already present unchanged, so reopening an existing root keeps its files.
        /// </summary>
        public MaterialPackageDataStore(string rootDirectory)
        {
            RootDirectory = rootDirectory;

            string assetDirectoryPath = Path.Combine(rootDirectory, "Assets");
            string thumbnailDirectoryPath = Path.Combine(rootDirectory, "Thumbnails");
            string dataModelPath = Path.Combine(rootDirectory, "Material.xml");
            string packageThumbnailPath = Path.Combine(rootDirectory, "Thumb.png");

            // All three folders must exist before extraction, because the loader writes files into
            // Assets and Thumbnails without creating those folders itself.
            Directory.CreateDirectory(rootDirectory);
            Directory.CreateDirectory(assetDirectoryPath);
            Directory.CreateDirectory(thumbnailDirectoryPath);

            _fileBasedBaseDataModelStore = new MaterialFileBasedBaseDataModelStore(dataModelPath);
            _packageThumbnailStore = new PackageThumbnailStore(packageThumbnailPath);
            _assetStore = new DirectoryBasedAssetStore(assetDirectoryPath);
            _directoryBasedDataModelThumbnailStore = new DirectoryBasedDataModelThumbnailStore(thumbnailDirectoryPath);
        }

        /// <summary>
        /// Every other path is built from this folder. Nothing in this class deletes it, Dispose
        /// included.
        /// </summary>
        public string RootDirectory { get; }

        public IFileBasedDataStore<BitmapSource> PackageThumbnail
        {
            get { return _packageThumbnailStore; }
        }

        public IFileBasedDataStore<IInventoryMaterialDataModel> DataModelStore
        {
            get { return _fileBasedBaseDataModelStore; }
        }

        public IDirectoryBasedDataStore<IAssetHandle, object> AssetStore
        {
            get { return _assetStore; }
        }

        public IDirectoryBasedDataStore<IBaseDataModel, BitmapSource> ThumbnailStore
        {
            get { return _directoryBasedDataModelThumbnailStore; }
        }

        #region IDisposable Implementation

        /// <summary>
        /// Set on the first Dispose call so that a second call does nothing.
        /// </summary>
        bool _disposedValue;

        /// <summary>
        /// Only the directory-based thumbnail store is released, and only when disposing is true.
        /// The model, asset and package-thumbnail stores are not disposed by this class.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _directoryBasedDataModelThumbnailStore?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion
    }
}
