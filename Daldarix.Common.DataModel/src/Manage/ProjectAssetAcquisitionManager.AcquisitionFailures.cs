using System;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.Common.DataModel.Manage
{
    public partial class ProjectAssetAcquisitionManager
    {
        /// <summary>
        /// Adds a user warning naming the asset and what went wrong, under a category for loading
        /// from the project or for importing from the asset's source.
        /// </summary>
        private void ReportUserWarning(IAssetHandle handle, Exception ex, bool onImport)
        {
            this.userWarnings.AddWarning(onImport ? "Assets that could not be imported" : "Assets that could not be loaded", handle + ": " + ex.Message);
        }

        /// <summary>
        /// Asks the URI resolver where the missing image now lies; when it finds one, the image
        /// handle takes that URI so the retry imports from it.
        /// </summary>
        private bool ResolveMissingDataUri(IAssetHandleDataModel missing, Exception exception)
        {
            var imageHandle = missing.AssetHandle as UriImageHandle;
            if (imageHandle == null)
            {
                return false;
            }

            Uri resolved = this.assetUriResolver.Resolve(exception as AssetUriException ?? new AssetUriException(imageHandle, imageHandle.Uri));
            if (resolved == null)
            {
                return false;
            }

            imageHandle.Uri = resolved;
            return true;
        }
    }
}
