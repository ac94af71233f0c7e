/*
 * Turns data models into asset wrappers and WPF thumbnail images. GetAsset needs an asset-handle
 * model, while GetThumbnail takes any base data model. ItemUpdated and ItemFlushed carry data
 * store event arguments for asset-handle models.
 */
namespace Daldarix.Common.DataModel.Interfaces
{
    #region using

    using System;
    using System.Windows.Media;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Asset;
    using Daldarix.Common.Interfaces.DataStore;

    #endregion

    public interface IAssetAccessor
    {
        IAssetWrapper GetAsset(IAssetHandleDataModel dataModel);

        ImageSource GetThumbnail(IBaseDataModel dataModel);

        event EventHandler<DataStoreEventArgs<IAssetHandleDataModel>> ItemUpdated;

        event EventHandler<DataStoreEventArgs<IAssetHandleDataModel>> ItemFlushed;
    }
}
