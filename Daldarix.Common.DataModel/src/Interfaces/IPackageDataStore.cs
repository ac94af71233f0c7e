/*
 * Declares a package's storage layout under a root directory. It has file-based stores for the
 * package thumbnail and for the data model itself. It also has directory-based stores for
 * per-data-model thumbnails and for assets keyed by asset handle.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.DataStore;
using System.Windows.Media.Imaging;

namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// TDataModel only types DataModelStore; ThumbnailStore always keys on IBaseDataModel, whatever
    /// TDataModel is.
    /// </summary>
    public interface IPackageDataStore<TDataModel>
        where TDataModel : IBaseDataModel
    {
        string RootDirectory
        {
            get;
        }

        IFileBasedDataStore<BitmapSource> PackageThumbnail
        {
            get;
        }

        IFileBasedDataStore<TDataModel> DataModelStore
        {
            get;
        }

        IDirectoryBasedDataStore<IBaseDataModel, BitmapSource> ThumbnailStore
        {
            get;
        }

        IDirectoryBasedDataStore<IAssetHandle, object> AssetStore
        {
            get;
        }
    }
}
