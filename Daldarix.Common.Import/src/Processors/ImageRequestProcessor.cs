/*
 * Loads an image named by a request, resolving its URI the same way as the IES profile processor.
 * A blank URI gives null, a relative URI is tried against each source URI in the data store, an
 * absolute one is used as given, and an unresolvable URI raises a UriResolutionException. Once
 * resolved, the URI file system turns the URI into a file path and the image manager loads it,
 * reporting to the caller's progress state.
 */
namespace Daldarix.Common.Import.Processors
{
    using System;

    using Daldarix.Common.Import.Requests;
    using Daldarix.Common.Interfaces.Asset;
    using Daldarix.Common.Interfaces.Image;
    using Daldarix.Common.Interfaces.Import;
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.Exchange.Imaging.Types;

    public class ImageRequestProcessor : ImportRequestProcessor<ImportRequestImage, Image>
    {
        private readonly IImageManager imageManager;
        private readonly IUriFileSystem uriFileSystem;

        public ImageRequestProcessor(IImageManager imageManager, IUriFileSystem uriFileSystem)
        {
            this.imageManager = imageManager;
            this.uriFileSystem = uriFileSystem;
        }

        public override Image ProcessRequest(ImportRequestImage request, IImportDataStore dataStore, IImportMappingApplicator importMappingApplicator, IProgressState progressState)
        {
            Uri uri = null;
            if (request.Uri == null || request.Uri.OriginalString.Trim().Length < 1)
            {
                // Not sure if this is a good idea.
                return null;
            }

            var referencedUris = dataStore.GetReferencedUris();
            var referencingUri = (referencedUris.Count > 0) ? referencedUris[0] : null;

            if (!request.Uri.IsAbsoluteUri)
            {
                // The first base whose combination the file system can provide wins, and that base
                // becomes the referencing URI reported on failure.
                foreach (var localReferencingUri in dataStore.GetReferencedUris())
                {
                    var testUri = new Uri(localReferencingUri, request.Uri);
                    if (this.uriFileSystem.CanProvideFilePath(testUri))
                    {
                        uri = testUri;
                        referencingUri = localReferencingUri;
                        break;
                    }
                }

                // Fallback candidate from the first referenced URI, so the check below has
                // something concrete to test and to name in the exception.
                if (uri == null && referencingUri != null && !String.IsNullOrEmpty(referencingUri.LocalPath))
                {
                    uri = new Uri(referencingUri, request.Uri);
                }
            }
            else
            {
                uri = request.Uri;
            }

            // Checked before GetFilePath, so only URIs the file system accepts are turned into
            // paths.
            if (uri == null || !this.uriFileSystem.CanProvideFilePath(uri))
            {
                throw new UriResolutionException(uri, "File not found.") { ReferencingUri = referencingUri };
            }

            // The image manager receives the caller's progress state directly rather than a
            // sub-task.
            return this.imageManager.LoadImage(this.uriFileSystem.GetFilePath(uri), progressState);
        }
    }
}
