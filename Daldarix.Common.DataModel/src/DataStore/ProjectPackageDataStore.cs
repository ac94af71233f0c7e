/*
 * Gathers the stores of one project package under a single root folder. The constructor creates
 * the root, asset and thumbnail folders first. It then opens a file store for each fixed file name
 * and a directory store for each folder, so every store has its place on disk before use. The
 * properties hand out these stores by interface, and the asset wrapper store lives only in memory.
 * Copying works at the file level and opens a new instance on the copy, and Dispose releases the
 * thumbnail store.
 */
using System.IO;
using System.Windows.Media.Imaging;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.DataStore;

namespace Daldarix.Common.DataModel.DataStore
{
    /// <summary>
    /// Working folder for one project package: Project.xml, Currents.xml, the package preview image
    /// and the Assets and Thumbnails folders all sit under RootDirectory; the asset wrappers built
    /// from the assets are kept in memory.
    /// </summary>
    public class ProjectPackageDataStore : IProjectPackageDataStore, System.IDisposable
    {
        private readonly PackageThumbnailStore _packageThumbnailStore;
        private readonly ProjectFileBasedBaseDataModelStore _fileBasedBaseDataModelStore;
        private readonly ProjectCurrentsStore _projectCurrentsStore;
        private readonly DirectoryBasedAssetStore _assetStore;
        private readonly DirectoryBasedDataModelThumbnailStore _directoryBasedDataModelThumbnailStore;
        /// <summary>
        /// Starts empty in every instance, which is why a copy has no wrappers.
        /// </summary>
        private readonly AssetWrapperStore _assetWrapperStore = new AssetWrapperStore();

        public ProjectPackageDataStore(string rootDirectory)
        {
            RootDirectory = rootDirectory;

            string assetDirectoryPath = Path.Combine(rootDirectory, ProjectPackageConstants.AssetsSubdirectoryName);
            string thumbnailDirectoryPath = Path.Combine(rootDirectory, ProjectPackageConstants.ThumbnailsSubdirectoryName);

            // CreateDirectory does nothing for folders that already exist, so opening an existing
            // package keeps its contents.
            Directory.CreateDirectory(rootDirectory);
            Directory.CreateDirectory(assetDirectoryPath);
            Directory.CreateDirectory(thumbnailDirectoryPath);

            _fileBasedBaseDataModelStore = new ProjectFileBasedBaseDataModelStore(Path.Combine(rootDirectory, ProjectPackageConstants.ProjectDocumentXmlFilename));
            _projectCurrentsStore = new ProjectCurrentsStore(Path.Combine(rootDirectory, ProjectPackageConstants.ProjectCurrentsFilename));
            _packageThumbnailStore = new PackageThumbnailStore(Path.Combine(rootDirectory, ProjectPackageConstants.PackageThumbnailFilename));
            _assetStore = new DirectoryBasedAssetStore(assetDirectoryPath);
            _directoryBasedDataModelThumbnailStore = new DirectoryBasedDataModelThumbnailStore(thumbnailDirectoryPath);
        }

        public string RootDirectory { get; }

        public IFileBasedDataStore<BitmapSource> PackageThumbnail
        {
            get { return _packageThumbnailStore; }
        }

        public IFileBasedDataStore<IProjectDataModel> DataModelStore
        {
            get { return _fileBasedBaseDataModelStore; }
        }

        public IFileBasedDataStore<IProjectCurrentsStorage> ProjectCurrentsStore
        {
            get { return _projectCurrentsStore; }
        }

        public IDirectoryBasedDataStore<IAssetHandle, object> AssetStore
        {
            get { return _assetStore; }
        }

        public IDirectoryBasedDataStore<IBaseDataModel, BitmapSource> ThumbnailStore
        {
            get { return _directoryBasedDataModelThumbnailStore; }
        }

        public IDataStore<IAssetHandleDataModel, IAssetWrapper> AssetWrapperStore
        {
            get { return _assetWrapperStore; }
        }

        /// <summary>
        /// Copies every file under RootDirectory to the same place under copyRootDirectory; the
        /// copy starts with no asset wrappers.
        /// </summary>
        public IProjectPackageDataStore CopyAllExceptAssetWrappers(string copyRootDirectory)
        {
            // Directories are recreated first so that empty folders also reach the copy.
            foreach (string directory in Directory.GetDirectories(RootDirectory, "*", SearchOption.AllDirectories))
            {
                // The relative path is found by cutting RootDirectory plus one separator off the
                // front. For example, root "work\pkg" and "work\pkg\Assets\a.png" give
                // "Assets\a.png". This needs RootDirectory without a trailing separator, in the
                // same form the enumeration returns.
                Directory.CreateDirectory(Path.Combine(copyRootDirectory, directory.Substring(RootDirectory.Length + 1)));
            }

            foreach (string file in Directory.GetFiles(RootDirectory, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(copyRootDirectory, file.Substring(RootDirectory.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // Existing files at the target are overwritten. Only what is on disk at this
                // moment gets copied.
                File.Copy(file, target, true);
            }

            // The new instance runs the same constructor, so any missing folders are created and
            // its stores open on the copied files.
            return new ProjectPackageDataStore(copyRootDirectory);
        }

        #region IDisposable Implementation

        bool _disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing. Only the thumbnail store is
            // disposed here; the other stores are left as they are.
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
