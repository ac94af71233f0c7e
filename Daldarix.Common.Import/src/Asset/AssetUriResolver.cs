/*
 * Finds a replacement location for an asset file that failed to load and writes it back into the
 * asset's handle. Resolve tries several places in turn: the configured auto-search folders, the
 * last folder remembered for that kind of asset, the referencing file's folder and the folders
 * below it, and finally a question to the user followed by a file dialog. The user's answers for
 * each URI are cached, including refusals stored as null. The remembered folders carry over
 * between calls so that later failures look where earlier files were found. Reset clears the
 * cache, the cancel flag and the wait time, and reloads the starting folders; the constructor
 * calls it.
 */
namespace Daldarix.Common.Import.Asset
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Windows.Threading;
    using Daldarix.Common.Base.General;
    using Daldarix.Common.Interfaces.Asset;
    using Daldarix.Common.Interfaces.Image;
    using Daldarix.Common.Interfaces.Import;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.Common.Interfaces.UI;
    using Daldarix.Common.Asset.Asset;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataProvider;
    using System.Reflection;
    using Daldarix.Exchange.Common.Types;
    using Daldarix.Exchange.Scene;


    public class AssetUriResolver : DispatcherObject, IAssetUriResolver
    {
        public bool AutoSearchEnabled { get; set; }

        public bool ManualSearchEnabled { get; set; }

        public bool AttemptToResolveUnknownImageFileExtensions { get; set; }

        public int NumberOfSubdirectoryLevelsToSearchForImageFiles { get; set; }

        /// <summary>
        /// Total time spent waiting for the user to answer the question notification since the last
        /// Reset; time spent in the file dialog is not counted.
        /// </summary>
        public TimeSpan UserInputTimeSpan { get; private set; }

        public StringCollection AutoSearchPaths
        {
            get { return autoSearchPaths; }
            // Writes the new list into the user settings as well, so the setting and the
            // resolver's copy stay the same list.
            set
            {
                userSettings.MissingAssetAutoSearchPaths = value;
                autoSearchPaths = value;
            }
        }

        public Uri Resolve(AssetUriException exception)
        {
            //marshal the call to the UI thread if we are not on it
            if (Dispatcher != null && !Dispatcher.CheckAccess())
            {
                // Reruns Resolve on the dispatcher's thread and blocks until it returns, because
                // the notification and the file dialog must be shown from that thread.
                return Dispatcher.Invoke(new AssetUriExceptionDelegate(Resolve), exception) as Uri;
            }

            var assetHandle = exception.AssetHandle;

            Uri uri = exception.Uri;
            if (uri == null)
            {
                return null;
            }
            // URIs that neither the image loader nor the import data source loader supports are
            // not looked for at all.
            if (!this.imageManager.FileLoadSupportInfo.SupportsUri(uri) && !this.importDataSourceManager.FileLoadSupportInfo.SupportsUri(uri))
            {
                return null;
            }

            // The first auto-search folder holding a file of the same name wins. For example, for
            // a URI ending in wood.png and paths A and B, A\wood.png is checked, then B\wood.png.
            // A match here is returned without being cached or written into the handle.
            if (AutoSearchEnabled && AutoSearchPaths != null)
            {
                string filenameWithoutPath = Daldarix.Common.Base.General.UriOperations.ExtractFilenameWithoutPath(uri);
                foreach (var path in AutoSearchPaths)
                {
                    string sourceFilename = Path.Combine(path, filenameWithoutPath);
                    if (File.Exists(sourceFilename))
                    {
                        return new Uri(sourceFilename);
                    }
                }
            }

            // A null entry means the user answered No for this URI before, so it is refused
            // without asking again.
            if (uriToResolvedUriDictionary.ContainsKey(uri) && uriToResolvedUriDictionary[uri] == null)
            {
                return null;
            }

            //set up a search path and base bump to see if we've been here before on this file
            Uri currentSearchPathUri;
            // The first matching test picks which remembered folder to try. A handle matching none
            // of the three tests throws before any search or prompt.
            if (assetHandle is ImageHandle)
            {
                currentSearchPathUri = this.currentImageSearchPathUri;
            }
            else if (assetHandle is UriMeshHandle)
            {
                currentSearchPathUri = this.currentPackagedDataSearchPathUri;
            }
            else if (assetHandle is MeshHandle)
            {
                currentSearchPathUri = this.currentModelSearchPathUri;
            }
            else
            {
                throw new ApplicationException("Unexpected handle type.");
            }

            Uri resolvedUri;
            if (uriToResolvedUriDictionary.ContainsKey(uri))
            {
                // A URI the user already located is reused for this handle without searching or
                // prompting; it is applied to the handle below.
                resolvedUri = uriToResolvedUriDictionary[uri];
            }
            else
            {
                string filenameWithoutPath = Daldarix.Common.Base.General.UriOperations.ExtractFilenameWithoutPath(uri);
                // Adds the file name as a new '/' segment after the remembered folder's path. For
                // example, a remembered folder maps and the file wood.png give maps/wood.png. With
                // no remembered folder, the default UriBuilder path is used.
                var uriBuilder = currentSearchPathUri == null ? new UriBuilder() : new UriBuilder(currentSearchPathUri);
                var bumpedPath = new HierarchicalName(uriBuilder.Path, '/');
                bumpedPath.Push(filenameWithoutPath);
                uriBuilder.Path = bumpedPath.FullName;

                //see if we have a bump for this file
                if (this.uriFileSystem.IsFile(uriBuilder.Uri))
                {
                    return uriBuilder.Uri;
                }

                // The search folder is switched to the referencing file's folder even when nothing
                // is found, so the file dialog later opens there.
                if (exception.ReferencingUri != null)
                {
                    var referencingDirectory = Path.GetDirectoryName(exception.ReferencingUri.LocalPath);
                    var referencingPathString = string.IsNullOrEmpty(referencingDirectory) ? null : Uri.UnescapeDataString(referencingDirectory);
                    if (!string.IsNullOrEmpty(referencingPathString))
                    {
                        currentSearchPathUri = new Uri(referencingPathString);
                        // Searches that folder and up to
                        // NumberOfSubdirectoryLevelsToSearchForImageFiles levels of subfolders
                        // below it (one level by default).
                        resolvedUri = LocateFile(referencingPathString, filenameWithoutPath, NumberOfSubdirectoryLevelsToSearchForImageFiles);
                        if (resolvedUri != null)
                        {
                            return resolvedUri;
                        }
                    }
                }

                // Without manual search the method gives up here, and nothing is cached, so later
                // calls search again.
                if (!ManualSearchEnabled)
                {
                    return null;
                }

                // After the user has chosen Cancel, no more prompts are shown until Reset, and
                // unresolved URIs return null.
                if (cancelHasBeenSelected)
                {
                    if (uri != null && uriToResolvedUriDictionary.ContainsKey(uri))
                    {
                        return uriToResolvedUriDictionary[uri];
                    }
                    return null;
                }

                // Builds an OpenFileDialog filter from label|pattern pairs joined by '|'. The
                // first pair matches only the missing name, for example "Missing Image File
                // (wood.png)|wood.png", followed by a broader pattern for that kind of asset.
                string filter;

                if (exception is AssetNotFoundException)
                {
                    filter = "Missing ";
                }
                else
                {
                    filter = "Unavailable ";
                }

                if (assetHandle is UriImageHandle)
                {
                    filter += "Image File (" + filenameWithoutPath + ")|" + filenameWithoutPath;
                    filter += "|" + this.imageManager.FileLoadSupportInfo.BuildFileDialogFilterString("All Supported Image Files", false, true);
                }
                else if (assetHandle is ImportedMeshHandle)
                {
                    filter += "Geometry File (" + filenameWithoutPath + ")|" + filenameWithoutPath;
                    filter += "|" + this.importDataSourceManager.FileLoadSupportInfo.BuildFileDialogFilterString("All Supported Geometry Files", true, true);
                }
                else if (assetHandle is UriMeshHandle)
                {
                    filter += "Mesh File (" + filenameWithoutPath + ")|" + filenameWithoutPath;
                    filter += "|Mesh files (*.bmd)|*.bmd";
                }
                else
                {
                    filter += "Asset File (" + filenameWithoutPath + ")|" + filenameWithoutPath;
                    filter += "|All Files|*.*";
                }

                DateTime start = DateTime.Now;

                var result = this.notifications.Show(
                    string.Format(LocalizationResources.ImportResources.ImportResource.AUR_Unable_to_load_file_at_Notification, uri),
                    NotificationButtons.YesNoCancel,
                    NotificationTypes.AssetQuestion);
                this.UserInputTimeSpan += DateTime.Now.Subtract(start);

                if (result == NotificationResult.Yes)
                {
                    var dialog = new System.Windows.Forms.OpenFileDialog
                    {
                        Filter = filter,
                        CheckFileExists = true,
                        Title = LocalizationResources.ImportResources.ImportResource.AssetUriResolver_Locate_Missing_Asset_File_Title,
                        Tag = filenameWithoutPath,
                        Multiselect = false,
                        FileName = filenameWithoutPath
                    };
                    if (currentSearchPathUri != null)
                    {
                        dialog.InitialDirectory = currentSearchPathUri.LocalPath;
                    }
                    // Closing the dialog without picking a file runs Resolve again from the top,
                    // so the question is asked again until the user picks a file or answers No or
                    // Cancel.
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return Resolve(exception);
                    }
                    resolvedUri = new Uri(dialog.FileName);
                    // The chosen file's folder becomes the search folder, so the next missing
                    // asset of the same kind is looked for there first and the dialog opens there.
                    var resolvedLocationName = new HierarchicalName(dialog.FileName, Path.DirectorySeparatorChar);
                    resolvedLocationName.Pop();   //remove filename
                    currentSearchPathUri = new Uri(resolvedLocationName.FullName);
                }
                else if (result == NotificationResult.No)
                {
                    // The null entry keeps this URI from being asked about again until Reset.
                    uriToResolvedUriDictionary.Add(uri, null);
                    return null;
                }
                else
                {
                    // Cancel stops prompting for every remaining asset, not only this one.
                    this.cancelHasBeenSelected = true;
                    return null;
                }

                // Add would throw on a duplicate key, but this branch runs only when the URI is
                // not yet a key.
                uriToResolvedUriDictionary.Add(uri, resolvedUri);
            }

            //save the search path and bump for the next failed asset
            if (assetHandle is UriImageHandle)
            {
                // The folder is stored back for the matching kind of asset before the handle is
                // pointed at the resolved URI.
                currentImageSearchPathUri = currentSearchPathUri;
                (assetHandle as UriImageHandle).Uri = resolvedUri;
            }
            else if (assetHandle is UriMeshHandle)
            {
                currentPackagedDataSearchPathUri = currentSearchPathUri;
                (assetHandle as UriMeshHandle).Uri = resolvedUri;
            }
            else if (assetHandle is ImportedMeshHandle)
            {
                // An imported mesh can be referenced by several scene nodes, and each one gets the
                // resolved URI.
                foreach (SceneNodeId id in (assetHandle as ImportedMeshHandle).SceneNodeIds)
                {
                    currentPackagedDataSearchPathUri = currentSearchPathUri;
                    id.Uri = resolvedUri;
                }
            }
            else
            {
                throw new ApplicationException("Unexpected handle type.");
            }
            return resolvedUri;
        }

        /// <summary>
        /// Depth-first search: first the folder itself, then each subfolder with one level fewer,
        /// and the first hit is returned. With one level, dir\f is checked, then sub\f for each
        /// direct subfolder, but nothing deeper. An IOException while listing a folder ends the
        /// search below that folder only.
        /// </summary>
        private static Uri LocateFile(string directory, string filenameWithoutPath, int subdirectoryLevelsToSearch)
        {
            var resolvedPath = Path.Combine(directory, filenameWithoutPath);
            if (File.Exists(resolvedPath))
            {
                return new Uri(resolvedPath);
            }
            if (subdirectoryLevelsToSearch > 0)
            {
                try
                {
                    var possibleDirectories = Directory.GetDirectories(directory);
                    foreach (var possibleDirectory in possibleDirectories)
                    {
                        var result = LocateFile(possibleDirectory, filenameWithoutPath, subdirectoryLevelsToSearch - 1);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                }
                catch (IOException)
                {
                    //ignore it
                }
            }
            return null;
        }

        public bool HasAttemptedResolution(Uri uri)
        {
            // Also true for URIs the user refused, since those are stored with a null value.
            return uriToResolvedUriDictionary.ContainsKey(uri);
        }

        public void Reset()
        {
            // Each starting folder is set only if it exists; any failure leaves that folder's
            // earlier value in place.
            UserInputTimeSpan = TimeSpan.Zero;
            // create a uri to provide a starting path for the path browser
            try
            {
                if (System.IO.Directory.Exists(userFolders.ModelsFolder))
                    this.currentModelSearchPathUri = new Uri(userFolders.ModelsFolder);
            }
            catch
            {
                //ignore it
            }
            try
            {
                if (System.IO.Directory.Exists(userFolders.ImagesFolder))
                    this.currentImageSearchPathUri = new Uri(userFolders.ImagesFolder);
            }
            catch
            {
                //ignore it
            }
            try
            {
                if (System.IO.Directory.Exists(userFolders.ProjectsFolder))
                    this.currentPackagedDataSearchPathUri = new Uri(userFolders.ProjectsFolder);
            }
            catch
            {
                //ignore it
            }
            // Clearing the cache lets refused URIs be asked about again.
            uriToResolvedUriDictionary.Clear();
            this.cancelHasBeenSelected = false;
        }

        /// <summary>
        /// Maps a failed URI to the location the user gave for it, or to null when the user
        /// answered No.
        /// </summary>
        private readonly Dictionary<Uri, Uri> uriToResolvedUriDictionary = new Dictionary<Uri, Uri>();
        private StringCollection autoSearchPaths;

        public AssetUriResolver(INotifications notifications, IUserFolders userFolders, IUriFileSystem uriFileSystem,
                                IImageManager imageManager, IImportDataSourceManager importDataSourceManager, IUserSettings userSettings,
                                IDataProvider dataProvider)
        {
            this.notifications = notifications;
            this.uriFileSystem = uriFileSystem;
            this.imageManager = imageManager;
            this.importDataSourceManager = importDataSourceManager;
            this.dataProvider = dataProvider;
            this.userFolders = userFolders;
            this.userSettings = userSettings;
            // The auto-search and manual-search switches start false. Auto-search paths come from
            // the user settings, and image searches go one subfolder level deep.
            this.autoSearchPaths = userSettings.MissingAssetAutoSearchPaths;
            AttemptToResolveUnknownImageFileExtensions = true;
            NumberOfSubdirectoryLevelsToSearchForImageFiles = 1;
            // Sets up the starting search folders and empties the cache before first use.
            Reset();
        }

        readonly IImageManager imageManager;
        readonly IImportDataSourceManager importDataSourceManager;
        readonly IUriFileSystem uriFileSystem;
        readonly IDataProvider dataProvider;
        readonly INotifications notifications;
        readonly IUserFolders userFolders;
        readonly IUserSettings userSettings;

        Uri currentModelSearchPathUri;
        Uri currentImageSearchPathUri;
        Uri currentPackagedDataSearchPathUri;

        private bool cancelHasBeenSelected;

        /// <summary>
        /// Matches the signature of Resolve so the call can be handed to Dispatcher.Invoke.
        /// </summary>
        private delegate Uri AssetUriExceptionDelegate(AssetUriException ex);
    }
}
