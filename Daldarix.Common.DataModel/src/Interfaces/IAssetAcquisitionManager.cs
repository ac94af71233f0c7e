using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Interfaces.Asset;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// Project-level acquisition. It adds whole-model, project-currents and video-texture paths on
    /// top of the import-session based base interface.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IProjectAssetAcquisitionManager : IAssetAcquisitionManager
    {
        #region Lighting things

        /// <summary>
        /// Given a data model, obtains all the required assets.
        /// </summary>
        /// <param name="dataModel">The data model from which the required assets will be derived.</param>
        /// <param name="allowImport">Indicates whether or not the method should prompt the user regarding whether to import an asset 
        ///     from its old file if it is no longer availabe in the acquisition manager.</param>
        /// <param name="acquisitionStrategy">The asset acquisition strategy</param>
        /// <param name="progressState">The progress state of the operation</param>
        bool AcquireRelevantAssets(IBaseDataModel dataModel, bool allowImport, IAssetAcquisitionStrategy acquisitionStrategy, IProgressState progressState);

        /// <summary>
        /// Overload that takes the assets to fetch from the project currents rather than from a
        /// single data model, with no explicit acquisition strategy.
        /// </summary>
        bool AcquireRelevantAssets(IProjectCurrents projectCurrents, bool allowImport, IProgressState progressState);

        /// <summary>
        /// The Guid is passed through with the handle so the video texture acquisition can be tied
        /// to a specific item.
        /// </summary>
        bool AcquireRelevantAssetsForVideoTexture(IAssetHandleDataModel dataModel, IProgressState progressState, System.Guid guid);

        /// <summary>
        /// The asset is passed as a plain object because the wrapper is built from whatever asset
        /// framework object was produced. The texture is saved only when saveTextuure is true.
        /// </summary>
        bool AcquireAssetWrapperVideoFrameTexture(IAssetHandleDataModel assetHandleDataModel, object asset, bool saveTextuure = false);

        #endregion

        /// <summary>
        /// Obtains all the requested assets based on an exemplary list of data models. The order of the returned
        /// assets are in the same order based on the provided list of desired assets.
        /// </summary>
        /// <param name="assetHandleDataModels">List of AssetHandle data models representing all the used assets in a project</param>
        void AcquireAssets(IEnumerable<IAssetHandleDataModel> assetHandleDataModels);


    }

    /// <summary>
    /// Base acquisition contract. Its members are kept only for older callers that still drive
    /// acquisition through an import session.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IAssetAcquisitionManager
    {
        /// <summary>
        /// When set, resolving an asset location may show a dialog, so callers running without a
        /// user should clear it first.
        /// </summary>
        bool ShowAssetUriResolutionDialog { set; get; }

        #region Obsolete: Should no longer be used

        /// <summary>
        /// Tries to acquire the desired asset object based on a given asset model. The asset can then be contained in the AssetModels respective derived
        /// asset handle dataModel. If the result is that the asset object 'need replacement' the file content could be modified or manipulated  
        /// </summary>
        /// <param name="importSession">The import session used to perform the import</param>
        /// <param name="assetHandleDataModels">IEnumerable of asset HandlingDataModels which hold or enables the acquisition of the asset</param>
        /// <param name="progressState">The progress state of the operation</param>
        void AcquireAssets(IImportSession importSession, IEnumerable<IAssetHandleDataModel> assetHandleDataModels, IProgressState progressState);

        /// <summary>
        /// Tries to acquire the desired asset(s) objects based on a given asset model using the provided strategy. The asset(s) can then 
        /// be contained in the respective derived asset handle dataModels. 
        /// If the result is that the asset object 'need replacement' the file content could be modified or manipulated  
        /// </summary>
        /// <param name="importSession">The import session used to perform the import</param>
        /// <param name="assetHandleDataModels">IEnumerable of asset HandlingDataModels which hold or enable the acquisition of the asset</param>
        /// <param name="acquisitionStrategy">Options concerning how and what assets are desired</param>
        /// <param name="progressState">The progress state of the operation</param>
        void BatchAcquireAssets(IImportSession importSession, IEnumerable<IAssetHandleDataModel> assetHandleDataModels, IAssetAcquisitionStrategy acquisitionStrategy, IProgressState progressState);

        #endregion
    }
}
