/*
 * Loads and refreshes textures. LoadTexture runs a texture download as a long job, either through
 * WebFileDownloadHelper with progress or through the web file's own DownloadFile call, and passes
 * the resulting local path to the caller's callback. Failures and cancellations are reported
 * through notifications. RefreshTextureFromDisk works on a local file behind a URI image handle:
 * it flushes the cached wrapper, asset and thumbnail entries for that texture, then acquires the
 * asset again inside an import pipeline session.
 */
namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    using System;
    using System.IO;
    using System.Reflection;

    using Daldarix.Common.Asset.Asset;
    using Daldarix.Common.Base.General;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.Interfaces.Asset;
    using Daldarix.Common.Interfaces.DataStore;
    using Daldarix.Common.Interfaces.Import;
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.Common.Interfaces.Threading;
    using Daldarix.Common.Interfaces.UI;
    using Daldarix.LocalizationResources.ApplicationLayerResources;
    using Daldarix.Common.Interfaces.ViewModels;

    [Obfuscation(Exclude = true)]
    public class TextureManager : ITextureManager
    {
        private readonly ILongJobManager longJobManager;
        private readonly IProgressManager progressManager;
        private readonly INotifications notifications;
        private readonly IImportPipeline importPipeline;
        private readonly IProjectPackageDataStoreProvider projectPackageDataStoreProvider;
        private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureManager" /> class.
        /// </summary>
        public TextureManager(
            ILongJobManager longJobManager,
            IProgressManager progressManager,
            INotifications notifications,
            IImportPipeline importPipeline,
            IProjectPackageDataStoreProvider projectPackageDataStoreProvider,
            IProjectAssetAcquisitionManager projectAssetAcquisitionManager)
        {
            this.longJobManager = longJobManager;
            this.progressManager = progressManager;
            this.notifications = notifications;
            this.importPipeline = importPipeline;
            this.projectPackageDataStoreProvider = projectPackageDataStoreProvider;
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
        }

        /// <summary>
        /// Loads the texture. Downloads the given texture item to the local drive and calls back when the file is ready at the path 
        /// </summary>
        public void LoadTexture(IWebFileViewModel textureFile, Action<string> succeeded)
        {
            // The static WebFileDownloadHelper.DownloadFilesWithProgress flag picks the download
            // path. Both delegates return the local file path, so the success callback gets a
            // string either way.
            var job = WebFileDownloadHelper.DownloadFilesWithProgress ?
                            new LongJobDelegate<string>(() => DownloadTextureFileAsync(textureFile)) :
                            new LongJobDelegate<string>(() => DownloadTextureFile(textureFile));

            // Any exception from the delegate, including the one thrown for an empty path, reaches
            // DownloadFailed. Cancelling the long job goes to DownloadCanceled with the same web
            // file.
            longJobManager.RunLongJob(job, x => succeeded(x), DownloadFailed, () => DownloadCanceled(textureFile));
        }

        private void DownloadCanceled(IWebFileViewModel webFile)
        {
            var message = string.Format(ApplicationLayerResource.TM_Download_of_texture_was_canceled_Message, webFile.ParsingName);
            // The web file's download is cancelled before the user is notified, so the
            // notification follows the cancellation.
            webFile.CancelDownload();
            notifications.Show(message, NotificationButtons.OK, NotificationTypes.AssetInformation);
        }

        private void DownloadFailed(Exception exception)
        {
            // Only the exception's message is shown. The stack and any inner exceptions are not
            // shown.
            notifications.Show(exception.Message, NotificationButtons.OK, NotificationTypes.AssetLoadingError);
        }

        private string DownloadTextureFile(IWebFileViewModel textureFile)
        {
            string file;

            // The abortion delegate sends an abort from the progress UI to the same
            // DownloadCanceled handler that the long job uses on cancellation.
            var job = new ProgressJob
            {
                Description = ApplicationLayerResource.TM_Downloading_Texture_ProgressState,
                Category = ProgressCategories.Load,
                AbortionDelegate = () => DownloadCanceled(textureFile)
            };

            // The nested usings dispose the progress first and then the job.
            using (job)
            using (var progress = progressManager.CreateJob(job))
            {
                // A single one-unit task wraps the blocking DownloadFile call, so progress only
                // shows started and finished.
                using (progress.CreateTask(1, ApplicationLayerResource.TM_Downloading_Texture_ProgressState + textureFile.ParsingName))
                {
                    file = textureFile.DownloadFile();
                }
            }

            // A null or empty path counts as a failed download. Throwing here makes the long job
            // report it through DownloadFailed instead of passing an empty path to the success
            // callback.
            if (string.IsNullOrEmpty(file))
            {
                throw new Exception(string.Format("The file {0} failed to download. Please try again later.", textureFile.ParsingName));
            }

            return file;
        }

        private string DownloadTextureFileAsync(IWebFileViewModel textureFile)
        {
            string file;

            var job = new ProgressJob
            {
                Description = ApplicationLayerResource.TM_Downloading_Texture_ProgressState,
                Category = ProgressCategories.Load,
                AbortionDelegate = () => DownloadCanceled(textureFile)
            };

            using (job)
            using (var progress = progressManager.CreateJob(job))
            {
                // The helper gets the "Texture" label, the progress handle for reporting, and
                // OnDownloadFailed for its error text. The returned path is checked the same way
                // as in the synchronous variant.
                file = WebFileDownloadHelper.DownloadWebFile("Texture", textureFile, progress, OnDownloadFailed);
            }

            if (string.IsNullOrEmpty(file))
            {
                throw new Exception(
                    $"The file {textureFile.ParsingName} failed to download. Please try again later.");
            }

            return file;
        }

        private void OnDownloadFailed(string err)
        {
            // The notification shows the resource title with the helper's error text as details.
            notifications.Show(ApplicationLayerResource.ALR_File_Download_Error_Notification, err, NotificationButtons.OK,
                NotificationTypes.AssetLoadingError);
        }

        public void RefreshTextureFromDisk(IInventoryTextureDataModel dataModel)
        {
            // Only URI-based image handles can be refreshed. Any other handle type is ignored
            // without notice.
            if (!(dataModel.AssetHandle is UriImageHandle))
            {
                return;
            }

            var uri = (dataModel.AssetHandle as UriImageHandle).Uri;
            if (uri == null)
            {
                return;
            }

            // Only a file URI whose local file exists triggers a refresh. Remote URIs and missing
            // files do nothing.
            if (uri.IsFile && File.Exists(uri.LocalPath))
            {
                var wrapperStore = projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore;

                var assetStore = projectPackageDataStoreProvider.ProjectDataStore.AssetStore;

                var thumbnailStore = projectPackageDataStoreProvider.ProjectDataStore.ThumbnailStore;

                // The wrapper store is keyed by the data model. The cached wrapper is disposed and
                // then its entry is flushed.
                if (wrapperStore.ContainsKey(dataModel))
                {
                    wrapperStore.GetValue(dataModel).Dispose();
                    wrapperStore.Flush(dataModel);
                }

                // The asset store is keyed by the asset handle, not by the data model like the
                // other two stores.
                if (assetStore.ContainsKey(dataModel.AssetHandle))
                {
                    assetStore.Flush(dataModel.AssetHandle);
                }

                if (thumbnailStore.ContainsKey(dataModel))
                {
                    thumbnailStore.Flush(dataModel);
                }

                // The session is disposed once acquisition returns. The texture is passed as a
                // one-element array, with a DummyProgressState in place of a progress job.
                using (var session = importPipeline.InitiateSession())
                {
                    projectAssetAcquisitionManager.AcquireAssets(session, new IAssetHandleDataModel[] { dataModel }, new DummyProgressState());
                }
            }
        }
    }
}
