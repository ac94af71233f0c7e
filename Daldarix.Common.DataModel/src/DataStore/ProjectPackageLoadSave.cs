/*
 * Moves a project between a single package file on disk and an unpacked working directory. Load
 * opens the file and checks whether it is a zip archive. If it is, Load extracts it under a fresh
 * data store root; if not, it copies a loose legacy project and its assets into that root. Save
 * does the reverse: it stages package metadata and a zip of the files under the store root in a
 * temporary directory, then swaps the result over the destination. While replacing the
 * destination, Save arms a file-system watcher and timer held in instance fields, and polls until
 * the old file's deletion is seen or the timeout fires.
 */
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Project.Nodes;
using Daldarix.LocalizationResources.DataModelResources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Project.Project;
using Stream = System.IO.Stream;

namespace Daldarix.Common.DataModel.DataStore
{
    /// <summary>
    /// Implements package load and save for project data stores; disposal releases any deletion
    /// watcher and timer still held from a Save.
    /// </summary>
    public class ProjectPackageLoadSave : IPackageLoadSave<IProjectPackageDataStore>, IDisposable
    {
        /// <summary>
        /// Supplies a fresh temporary directory both for a loaded store's root and for Save's
        /// staging area when no temp location is given.
        /// </summary>
        private readonly ITempDirectoryManager tempDirectoryManager;

        /// <summary>
        /// The undo redo manager.
        /// </summary>
        private readonly IUndoRedoManager undoRedoManager;

        /// <summary>
        /// Builds frame textures for image-sequence video textures and performs the legacy module
        /// load that LoadMdlLegacy forwards to.
        /// </summary>
        private readonly IProjectDocumentHelpers projectDocumentHelpers;

        /* Watch for if old project file is deleted.  We do this because we want the open to block until the */
        /* file is deleted (it can take some small amount of time due to caching) otherwise, open may prompt */
        /* the user saying that the project file is still there */
        private readonly object _watcherLock = new object();
        /// <summary>
        /// Non-null only while Save is waiting for the old package file to be deleted;
        /// StillWatching reads it under _watcherLock.
        /// </summary>
        private FileSystemWatcher _fileSystemWatcher;
        /// <summary>
        /// One-shot timer that ends the deletion wait by calling StopWatching when the timeout
        /// elapses, even if no delete event ever arrives.
        /// </summary>
        private Timer _timer;

        private readonly object _autoSaveLock = new object();

        // To detect redundant calls to Dispose.
        private bool _disposedValue;

        #region Lifecycle

        /// <summary>
        /// Dependencies are stored as given with no null checks; nothing is loaded or watched until
        /// Load or Save is called.
        /// </summary>
        public ProjectPackageLoadSave( ITempDirectoryManager tempDirectoryManager, IUndoRedoManager undoRedoManager, 
            IProjectDocumentHelpers projectDocumentHelpers )
        {
            this.tempDirectoryManager = tempDirectoryManager;
            this.undoRedoManager = undoRedoManager;
            this.projectDocumentHelpers = projectDocumentHelpers;
        }

        #endregion

        #region IPackageLoadSave<IProjectPackageDataStore> Implementation

        /// <summary>
        /// Loads the specified package into a new IPackageDataStore
        /// </summary>
        /// <param name="packageFilePath">An absolute path to the package file to load</param>
        /// <param name="progressState">Allows progress reporting</param>
        /// <returns>An IPackageDataStore instance containing the loaded data</returns>
        public IProjectPackageDataStore Load(string packageFilePath, IProgressState progressState)
        {

            // Each load gets its own newly generated temp root, so two loads never extract into
            // the same directory.
            var projectDataStore = new ProjectPackageDataStore(tempDirectoryManager.GenerateTempPath());

            // Tries to load the project as a package (zipped) project first
            bool isNotPackage = false;
            // The stream is used only to detect a zip and to extract from it; FileShare.Read lets
            // other readers keep the file open meanwhile.
            using (Stream stream = new FileStream(packageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (stream.IsStreamZipFile())
                {
                    ExtractAndInitializePackage(stream, projectDataStore);
                }
                else
                {
                    isNotPackage = true;
                }
            }

            // If the file is not a zipped package, load it as a completely unpackaged project.
            if (isNotPackage)
            {
                // Runs after the using block has closed the stream, so the original file is no
                // longer held open by this method while it is copied into the store.
                MountUnpackagedProject(packageFilePath, projectDataStore);
            }

            return projectDataStore;
        }

        /// <summary>
        /// Special system recovery save method that does not use a file lock
        /// </summary>
        /// <param name="recoveredProjectPath"></param>
        /// <param name="settings"></param>
        /// <param name="progressState"></param>
        /// <returns></returns>
        public bool ShadowRecoverAndSave(string recoveredProjectPath, IUserSettings settings, IProgressState progressState)
        {
            // Any failure, including a null settings argument dereferenced below, is caught and
            // reported as false instead of being thrown.
            try
            {
                // The store is rooted at the autosave folder, so the save packages whatever
                // currently sits in that folder into recoveredProjectPath.
                var projectDataStore = new ProjectPackageDataStore(settings.AutosaveFolder);
                Save(recoveredProjectPath, projectDataStore, progressState, settings);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Saves the provided package data model store to the specified path including the .mpk extension
        /// </summary>
        /// <param name="packageFilePath">An absolute path to the file to write to, must include the .mpk extension.</param>
        /// <param name="projectDataStore">The IPackageDataStore instance to write out</param>
        /// <param name="progressState">Allows progress reporting</param>
        /// <param name="settings"></param>
        /// <param name="tempLocation">The directory used to store temp files during the save operations, if not specified, will generate one.</param>
        public void Save(string packageFilePath, IProjectPackageDataStore projectDataStore, IProgressState progressState, IUserSettings settings, string? tempLocation = null)
        {
            var watch = Stopwatch.StartNew();
            using (progressState.CreateTask(1f, DataModelResource.ProjectPackageLoadSave_Writing_project_package_ProgressState))
            {
                // Fastest applies only when no settings are supplied; otherwise the settings'
                // ZipCompressionLevel is used.
                var compressionLevel = System.IO.Compression.CompressionLevel.Fastest;
                
                if (settings != null)
                    compressionLevel = settings.ZipCompressionLevel;

                string packageTempDirectory = null;

                // A path ending in a directory separator yields an empty file name, which aborts
                // the save before anything is written.
                var fileName = Path.GetFileName(packageFilePath);
                if(String.IsNullOrEmpty(fileName))
                    throw new ApplicationException("Invalid package file name");

                // A caller-supplied tempLocation is used as the staging directory and, like a
                // generated one, is cleaned by the finally block below.
                if (string.IsNullOrEmpty(tempLocation))
                {
                    packageTempDirectory = tempDirectoryManager.GenerateTempPath();
                }
                else
                {
                    packageTempDirectory = tempLocation;
                }

                // The archive is first written here under the destination's file name, so the real
                // package file stays untouched until the move at the end.
                var tempPackageFilePath = Path.Combine(packageTempDirectory, fileName).ExtendPathIfNeeded();

                try
                {
                    // Allow Windows to understand the file is a package file

                    var tempPropertiesFilePath = Path.Combine(packageTempDirectory, "properties.psmdcp").ExtendPathIfNeeded();
                    var tempRelationshipsFilePath = Path.Combine(packageTempDirectory, "rels.rels").ExtendPathIfNeeded();
                    var tempContentTypesFilePath = Path.Combine(packageTempDirectory, "[Content_Types].xml").ExtendPathIfNeeded();

                    // Both metadata files are written into the staging directory rather than under
                    // the store root, so they are added to the archive explicitly below instead of
                    // through the directory walk.
                    ConstructPackagePropertiesFile(projectDataStore.RootDirectory, Path.GetFileName(packageFilePath), tempPropertiesFilePath);
                    // The relationships file classifies every file under the root, so a file that
                    // no naming rule matches throws here and stops the save before the archive is
                    // created.
                    ConstructRelationshipsFile(projectDataStore.RootDirectory, tempRelationshipsFilePath);

                    using (progressState.CreateTask(.8f, DataModelResource.ProjectPackageLoadSave_Adding_project_base_ProgressState))
                    {
                        using var fileStream = File.Open(tempPackageFilePath, FileMode.Create, FileAccess.Write);
                        // UTF-8 entry names keep non-ASCII file and directory names intact inside
                        // the archive.
                        using var output = new ZipArchive(fileStream, ZipArchiveMode.Create, leaveOpen: false, entryNameEncoding: System.Text.Encoding.UTF8);
                        // Collects the distinct extensions of every file seen, so the
                        // content-types part can declare a default for each.
                        var supportedTypes = new HashSet<string>();

                        // Explicit directory entries carry no content, which is why extraction
                        // skips entries whose compressed length is zero.
                        output.CreateEntry("package/", compressionLevel);
                        output.CreateEntry("package/services/", compressionLevel);
                        output.CreateEntry("package/services/metadata/", compressionLevel);
                        output.CreateEntry("package/services/metadata/core-properties/", compressionLevel);
                        output.CreateEntry("_rels/", compressionLevel);

                        // The staged metadata files get fixed archive names here; for example, the
                        // staged rels.rels is stored as _rels/.rels.
                        output.CreateEntryFromFile(tempPropertiesFilePath, "package/services/metadata/core-properties/properties.psmdcp", compressionLevel);
                        output.CreateEntryFromFile(tempRelationshipsFilePath, "_rels/.rels", compressionLevel);
                        
                        foreach (string directory in System.IO.Directory.GetDirectories(projectDataStore.RootDirectory, "*", SearchOption.AllDirectories))
                        {
                            // Relative names drop the root plus one separator. For example, root
                            // C:\P with directory C:\P\Assets\Sub gives the entry Assets/Sub/
                            // after the slash swap.
                            string relative = directory.Substring(projectDataStore.RootDirectory.Length + 1);
                            output.CreateEntry(relative.Replace('\\', '/') + '/', compressionLevel);
                        }

                        foreach (var srcFilePath in System.IO.Directory.GetFiles(projectDataStore.RootDirectory, "*", SearchOption.AllDirectories))
                        {
                            // The extension is recorded even for files left out of the archive
                            // below, so content types can be declared with no matching entry.
                            supportedTypes.Add(Path.GetExtension(srcFilePath));

                            // Files whose path relative to the asset store directory is on
                            // ExceptionalPathList are not packaged.
                            if (!projectDataStore.AssetStore.ExceptionalPathList.Contains(srcFilePath.Substring(projectDataStore.AssetStore.DirectoryPath.Length + 1)))
                            {
                                var relative = srcFilePath.Substring(projectDataStore.RootDirectory.Length + 1);
                                var extendedPath = srcFilePath.ExtendPathIfNeeded();
                                output.CreateEntryFromFile(extendedPath, relative.Replace('\\', '/'), compressionLevel);
                            }
                        }

                        // Built only after the walk, because it needs the complete set of
                        // extensions collected above.
                        ConstructPackageContentTypes(projectDataStore.RootDirectory, supportedTypes, tempContentTypesFilePath);
                        output.CreateEntryFromFile(tempContentTypesFilePath, "[Content_Types].xml", compressionLevel);
                    }

                    // The destination is replaced only after the archive has been fully written
                    // and closed by the using declarations in the block above.
                    using (var task = progressState.CreateTask(1f, DataModelResource.ProjectPackageLoadSave_Finalizing_project_save_ProgressState))
                    {
                        try
                        {
                            if (File.Exists(packageFilePath))
                            {
                                // The watch is armed before the delete so the delete event cannot
                                // be missed; 60000 ms caps how long Save will wait.
                                var bWatching = WatchForFileDeletion(packageFilePath, 60000);
                                File.Delete(packageFilePath);

                                // Polls every 200 ms until the watcher sees the deletion or the
                                // timer stops it. If no watch could be armed, bWatching is false
                                // and there is no wait.
                                while (bWatching && StillWatching())
                                    Thread.Sleep(200);
                            }
                            // Without an overwrite flag, File.Move throws if the destination still
                            // exists; that error is wrapped below.
                            File.Move(tempPackageFilePath, packageFilePath);
                        }
                        catch (Exception e)
                        {
                            // Any delete or move failure is rethrown with the original exception
                            // as InnerException; the staged package is then removed by the cleanup
                            // below.
                            throw new ApplicationException("Unable to save project file.  This is probably due to the destination file being open or marked as read-only.", e);
                        }
                    }
                }
                finally
                {
                    // Always try to clean up the temp directory we created
                    try
                    {
                        // Cleanup errors are swallowed so they never replace the save's own result
                        // or an exception already propagating.
                        FileHelpers.CleanDirectory(packageTempDirectory);
                    }
                    catch { }
                }
                watch.Stop();
            }
        }

        /// <summary>
        /// Walks the whole project tree and, for each image-sequence video texture, rebuilds its
        /// frame list from its Files in order; video textures that are not image sequences are left
        /// untouched.
        /// </summary>
        public void LoadVideoTextures(IProjectDataModel project)
        {
            var videoTextures = project.Traverse()
                    .Where(node => node is VideoTextureDataModel)
                    .Select(node => (VideoTextureDataModel)node);

            foreach (var v in videoTextures)
            {
                if (v.IsImageSequence)
                {
                    // Cleared first, so repeated calls replace the frames rather than appending to
                    // them.
                    v.FramesTextureInfoDictionary.Clear();

                    foreach (var file in v.Files)
                    {
                        // Builds a texture model per frame file without adding it to the
                        // inventory; only its properties are copied into the frame node.
                        var dataModel = projectDocumentHelpers.BuildTextureWithoutAddingToInvent(file, true);

                        // ImageHandle ends up null when the built asset handle is not an
                        // ImageHandle, since the as cast does not throw.
                        var node = new InventoryTextureNode
                        {
                            Active     = dataModel.Active,
                            Name       = dataModel.Name,
                            Guid       = dataModel.Guid,
                            TextureUsage = dataModel.TextureUsage,
                            TextureConstructionInfo = new TextureConstructionInfo
                            {
                                ImageHandle     = dataModel.AssetHandle as ImageHandle,
                                TextureSettings = dataModel.TextureSettings,
                                TextureOperations = dataModel.TextureOperations
                            }
                        };

                        v.FramesTextureInfoDictionary.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// Single-model counterpart of LoadVideoTextures, with the same clear-and-rebuild of the
        /// frame list; a null model is ignored.
        /// </summary>
        public void LoadVideoTexture(IVideoTextureDataModel dataModel)
        {
            if (dataModel == null)
                return;

            // The cast throws InvalidCastException for any IVideoTextureDataModel that is not a
            // VideoTextureDataModel.
            var v = (VideoTextureDataModel)dataModel;

            if (v.IsImageSequence)
            {
                v.FramesTextureInfoDictionary.Clear();

                foreach (var file in v.Files)
                {
                    var dShare = projectDocumentHelpers.BuildTextureWithoutAddingToInvent(file, true);

                    var node = new InventoryTextureNode
                    {
                        Active     = dShare.Active,
                        Name       = dShare.Name,
                        Guid       = dShare.Guid,
                        TextureUsage = dShare.TextureUsage,
                        TextureConstructionInfo = new TextureConstructionInfo
                        {
                            ImageHandle     = dShare.AssetHandle as ImageHandle,
                            TextureSettings = dShare.TextureSettings,
                            TextureOperations = dShare.TextureOperations,
                        }
                    };

                    v.FramesTextureInfoDictionary.Add(node);
                }
            }
        }

        /// <summary>
        /// Delegates straight to the document helpers; no package or watcher state in this class is
        /// touched.
        /// </summary>
        public void LoadMdlLegacy(string MdlStorePath, IProjectDataModel project)
        {
            projectDocumentHelpers.LoadMdlModuleLegacy(MdlStorePath, project);
        }

        #endregion

        #region Watch for file deletion methods

        /// <summary>
        /// Arms a deletion watch on one file and reports whether Save should wait for it. Returns
        /// false without arming anything when a watch is already active. A path with no directory
        /// part gets a timer but no watcher, so it also returns false.
        /// </summary>
        private bool WatchForFileDeletion(string uri, int timeout)
        {
            if(StillWatching())
                return false;

            var dir = Path.GetDirectoryName(uri) ?? "";
            var filename = Path.GetFileName(uri);
            // Due after timeout milliseconds with an infinite period, so the timer invokes
            // StopWatching at most once.
            _timer = new Timer(StopWatching, null, timeout, Timeout.Infinite);
            if (dir != (""))
            {
                _fileSystemWatcher = new FileSystemWatcher(dir)
                {
                    Filter = filename
                };
                // The lambda captures filename so the handler can ignore events for any other
                // name.
                _fileSystemWatcher.Deleted += (sender, e) => OnFileDeleted(sender, e, filename);
                _fileSystemWatcher.EnableRaisingEvents = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The lock pairs with StopWatching, which may clear the watcher from the timer thread or
        /// from the watcher's event thread.
        /// </summary>
        private bool StillWatching()
        {
            lock (_watcherLock)
            {
                return _fileSystemWatcher != null;
            }
        }

        private void OnFileDeleted(object sender, FileSystemEventArgs e, string filename)
        {
            // Filter already narrows events to this file; this check drops any event whose name
            // still does not match exactly.
            if (e.Name != filename) return;
            StopWatching(null);
        }

        /// <summary>
        /// Can be reached from the timer callback, the delete handler, or both. The
        /// null-conditional disposals followed by null assignments make a second call do nothing.
        /// </summary>
        private void StopWatching(object? state)
        {
            lock (_watcherLock)
            {
                _fileSystemWatcher?.Dispose();
                _fileSystemWatcher = null;
                _timer?.Dispose();
                _timer = null;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Writes one file as a package part named by its path relative to the root, and adds a
        /// package-level relationship of the given type pointing at it; a missing file is skipped.
        /// </summary>
        private static void AddPartToPackage(Package package, string projectDataRootDirectoryPath, string filePath, string partMediaType, string relationshipType)
        {
            if(File.Exists(filePath) == false)
                return; //if part does not exist, we are done.

            string normalizedProjectDataRootDirectoryPath = FilePathNormalizer.NormalizePathStringFast(projectDataRootDirectoryPath);

            // Both paths are normalized the same way before the root length plus one separator is
            // cut off, so the substring lines up with the file's relative path.
            var part = package.CreatePart(PackUriHelper.CreatePartUri(new Uri( FilePathNormalizer.NormalizePathStringFast( filePath ).Substring( normalizedProjectDataRootDirectoryPath.Length + 1 ), UriKind.Relative)), partMediaType);

            // The whole file is read into memory before being copied into the part stream.
            var stream = new MemoryStream();
            StreamOperations.WriteFileToStream(filePath, stream);

            using (Stream s = part.GetStream())
            {
                StreamOperations.WriteStreamToStream(stream, s);
            }

            package.CreateRelationship(part.Uri, TargetMode.Internal, relationshipType);
        }

        /// <summary>
        /// Extracts archive entries under the store root. Along the way it skips package metadata,
        /// converts .luxt meshes to .bmd files, and redirects asset thumbnails into a Thumbnails
        /// directory.
        /// </summary>
        private static void ExtractAndInitializePackage(Stream packageStream, IProjectPackageDataStore projectDataStore)
        {
            var psfFiles = new List<Uri>();

            // Open the Package
            ZipArchive output = new ZipArchive(packageStream, ZipArchiveMode.Read);

            // Enumerate the parts
            foreach (ZipArchiveEntry entry in output.Entries)
            {
                // Zero-length entries, such as the directory entries Save writes, are skipped;
                // parent directories are created on demand below instead.
                if (entry.CompressedLength == 0) continue;
                {
                    var relative = entry.FullName.Replace('/', Path.DirectorySeparatorChar);
                    var combined = Path.Combine(projectDataStore.RootDirectory, relative);
                    // An entry whose combined path resolves outside the root, such as one named
                    // ..\x, is skipped.
                    if (!IsInsideDirectory(projectDataStore.RootDirectory, combined))
                        continue;
                    var destination = combined.ExtendPathIfNeeded();

                    var parent = Path.GetDirectoryName(destination);
                    var ext = Path.GetExtension(destination).ToLowerInvariant();

                    // Package plumbing (.rels, .psmdcp and the content-types part) is not
                    // extracted, so only project content ends up in the store.
                    if (ext == ".rels" || ext == ".psmdcp" || relative.Contains("[Content_Types].xml"))
                        continue;

                    if (LongDirectory.Exists(parent) == false)
                    {
                        LongDirectory.CreateDirectory(parent);
                    }

                    // A .luxt mesh is not written as-is; it is read and rewritten in .bmd form
                    // under the same base name.
                    if (ext == ".luxt")
                    {
                        // The entry is buffered into memory and rewound so the mesh reader starts
                        // at byte zero.
                        using (var memoryStream = new MemoryStream())
                        {
                            Stream source = null;
                            IMesh mesh;
                            using (source = entry.Open())
                            {
                                source.CopyTo(memoryStream);
                                memoryStream.Seek(0, SeekOrigin.Begin);
                            }

                            mesh = MeshLuxtReadOperations.ReadMeshLuxT(memoryStream);

                            // When the mesh cannot be read, nothing is written for that entry.
                            if (mesh != null)
                            {
                                var bmdStream = new MemoryStream();
                                MeshIO.WriteMesh(mesh, bmdStream);
                                // For example, Assets\car.luxt is written as Assets\car.bmd next
                                // to where the original would have gone.
                                destination = Path.Combine(Path.GetDirectoryName(destination), Path.GetFileNameWithoutExtension(destination) + ".bmd");
                                bmdStream.Position = 0;
                                bmdStream.WriteStreamToFile(destination);
                            }
                        }
                    }
                    else
                    {

                        /* Special handling for thumnails */
                        if (destination.ToLowerInvariant().EndsWith(".thb.png") && relative.StartsWith("Assets"))
                        {
                            // Thumbnails stored under Assets are placed in a Thumbnails directory
                            // instead, and its parent directory is created if it is missing.
                            destination = destination.Replace("Assets", "Thumbnails");
                            parent = Path.GetDirectoryName(destination);
                            if (Directory.Exists(parent) == false)
                                Directory.CreateDirectory(parent);
                            entry.ExtractToFile(destination);
                        }
                        else if (relative.StartsWith(@"Models"))
                        {
                            psfFiles.Add(new Uri(destination));
                            entry.ExtractToFile(destination);
                        }
                        else
                            entry.ExtractToFile(destination);
                    }
                }
            }

        }

        /// <summary>
        /// Compares full paths case-insensitively against the root plus a trailing separator, so
        /// C:\P\Assets\a matches root C:\P while C:\Px\a does not.
        /// </summary>
        private static bool IsInsideDirectory(string rootDirectory, string path)
        {
            var root = Path.GetFullPath(rootDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes the content-types part, with fixed defaults for xml, rels and psmdcp plus one
        /// Default entry for each other extension found.
        /// </summary>
        private static void ConstructPackageContentTypes(string rootDirectory, IEnumerable<string> presentExtensions, string outputPath)
        {
            string fileContents = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                    "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                                    "  <Default Extension=\"xml\" ContentType=\"text/xml\" />" +
                                    "\t<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\" />" +
                                    " \t<Default Extension=\"psmdcp\" ContentType=\"application/vnd.openxmlformats-package.core-properties+xml\" />";

            foreach (var extension in presentExtensions)
            {
                if (extension == ".xml"
                    || extension == ".rels"
                    || extension == ".psmdcp")
                    continue;
                // Substring(1) drops the leading dot; for example, .bmd is emitted as
                // Extension="bmd".
                fileContents += "\t<Default Extension=\"" + extension.Substring(1) + "\" ContentType=\"application/octet-str+m\" />";
            }

            fileContents += "</Types>";

            using (FileStream fileStream = File.Open(outputPath, FileMode.Create, FileAccess.Write))
            {
                var rtfBytes = System.Text.Encoding.UTF8.GetBytes(fileContents);
                fileStream.Write(rtfBytes, 0, rtfBytes.Length);
                fileStream.Close();
            }
        }

        /// <summary>
        /// Writes the core-properties part with a fixed version and description, and the package
        /// file name as its title.
        /// </summary>
        private static void ConstructPackagePropertiesFile(string rootDirectory, string title, string outputPath)
        {
            /* The names of metadata tags are defined in the following document: */
            /* http://wiki.openpackaging.org/uploads/pub/Main/CoT/OOXML_IA_Ecma_TG4_May2007.pdf */
            // Add base tags
            string fileContents = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                        @"<coreProperties xmlns:dc=""http://purl.org/dc/elements/1.1/"" xmlns:dcterms=""http://purl.org/dc/terms/"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""" +
                                            @" xmlns=""http://schemas.openxmlformats.org/package/2006/metadata/core-properties"">" +
                                            "\t<version>{0}</version>\t<dc:description>{1}</dc:description>\t<dc:title>{2}</dc:title></coreProperties>", "2011.0", "Daldarix Project File", title);

            using (FileStream fileStream = File.Open(outputPath, FileMode.Create, FileAccess.Write))
            {
                var rtfBytes = System.Text.Encoding.UTF8.GetBytes(fileContents);
                fileStream.Write(rtfBytes, 0, rtfBytes.Length);
                fileStream.Close();
            }
        }

        /// <summary>
        /// Writes one Relationship per file under the root, typed by the first naming rule that
        /// matches, followed by a fixed relationship to the core-properties part.
        /// </summary>
        private static void ConstructRelationshipsFile(string rootDirectory, string outputPath)
        {
            var text = new System.Text.StringBuilder();
            text.Append( "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");
            var id = 0;
            foreach (var filePath in System.IO.Directory.GetFiles(rootDirectory, "*.*", SearchOption.AllDirectories))
            {
                var relative = filePath.Substring(rootDirectory.Length + 1);
                var extension = "";

                // Rule order decides the type: Assets\a.thb.png meets the .thb.png rule before the
                // Assets prefix rule, so it is typed AssetThumbnail.
                if (relative.EndsWith("Project.xml"))
                    extension = "Project";
                else if (relative.EndsWith("Currents.xml"))
                    extension = "Currents";
                else if (relative.EndsWith("Thumb.png"))
                    extension = "Thumbnail";
                else if (relative.EndsWith("RenderProfiles.xml"))
                    extension = "RenderProfiles";
                else if (relative.EndsWith(".thb.png"))
                    extension = "AssetThumbnail";
                else if (relative.StartsWith("Assets"))
                    extension = "Asset";
                else if (relative.StartsWith("Models"))
                    extension = "ModelFile";
                else if (relative.EndsWith(".psmdcp"))
                    extension = "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties";
                else if (relative.StartsWith("[Content_Types].xml") || relative.EndsWith(".rels"))
                    continue;
                else
                    throw new NotImplementedException("Unknown asset type");

                // Ids count up from R0 over emitted relationships only; for example, three
                // classified files give R0, R1 and R2. The fixed entry below uses RProperties, so
                // it cannot clash with them.
                text.Append($"""<Relationship Type="{extension}" Target="/{relative.Replace('\\', '/')}" Id="R{id++}" />""");
            }

            text.Append( "<Relationship Type=\"http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties\" Target=\"/package/services/metadata/core-properties/properties.psmdcp\" Id=\"RProperties\" />");
            text.Append( "</Relationships>");

            using (FileStream fileStream = File.Open(outputPath, FileMode.Create, FileAccess.Write))
            {
                var contents = System.Text.Encoding.UTF8.GetBytes(text.ToString());
                fileStream.Write(contents, 0, contents.Length);
                fileStream.Close();
            }
        }

        // Takes an existing .psf file and generates a new package from it
        private static void MountUnpackagedProject(string projectFilePath, IProjectPackageDataStore projectDataStore)
        {
            // Copies the loose project file into the store's data model file; File.Copy throws if
            // that file already exists.
            File.Copy(projectFilePath, projectDataStore.DataModelStore.FilePath);

            // Assets come from the legacy assets subdirectory derived from the project path, and
            // only its top-level files are read.
            var assetFiles = Directory.GetFiles(ProjectFileHelpers.GetLegacyProjectAssetsSubdirectoryName(projectFilePath));

            foreach(var asset in assetFiles)
            {
                var filename = Path.GetFileName(asset);
                if (string.IsNullOrEmpty(filename))
                    continue;

                // The .luxt check is case-insensitive; such assets are converted to .bmd in the
                // asset store rather than copied.
                if(asset.ToLowerInvariant().EndsWith(".luxt"))
                {
                    using (var FileStream = File.OpenRead(asset))
                    {
                        var mesh = MeshLuxtReadOperations.ReadMeshLuxT(FileStream);

                        var destination = Path.ChangeExtension(Path.Combine(projectDataStore.AssetStore.DirectoryPath, filename), ".bmd");

                        MeshIO.WriteMesh(mesh, destination);
                        FileStream.Close();
                    }
                }
                else
                {
                    /* Special handling for thumnails */
                    var destination = Path.Combine(filename.ToLowerInvariant().EndsWith(".thb.png") ? projectDataStore.ThumbnailStore.DirectoryPath : projectDataStore.AssetStore.DirectoryPath
                        , filename);
                    
                    // Thumbnails ending in .thb.png go to the thumbnail store and everything else
                    // to the asset store, keeping the original file name.
                    File.Copy(asset, destination);
                    File.SetAttributes(destination, FileAttributes.Normal); /* This removes the Archive attribute so the file does */
                                                                                   /* not have the ReadOnly attribute of the original file */
                }
            }
        }

        /// <summary>
        /// For each image asset referenced through a Uri whose &lt;Guid&gt;.dds file is missing
        /// from the asset store, copies in a file found under an older name, leaving that older
        /// file in place. The name derived from the Uri with .dds appended is tried first, then its
        /// Uri-escaped form; for example, a name containing a space is retried with %20.
        /// </summary>
        public static void PatchOldImageFilenames( IProjectPackageDataStore projectDataStore, IProjectDataModel projectDataModel )
        {
            if(projectDataModel == null)
                return;

            // The Where clause guarantees the as cast in Select never yields null.
            var uriBasedAssetHandleDataModels = projectDataModel.Traverse()
                .Where( dm => dm is IAssetHandleDataModel && ((IAssetHandleDataModel) dm).AssetHandle is UriImageHandle)
                .Select(dm => ((IAssetHandleDataModel) dm).AssetHandle as UriImageHandle); // Traverse the project
            
            foreach( var uriBasedAssetHandle in uriBasedAssetHandleDataModels)
            {
                var expectedFilePath = Path.Combine(projectDataStore.AssetStore.DirectoryPath, uriBasedAssetHandle.Guid + ".dds");
                
                if (File.Exists(expectedFilePath) == false) // The expected image file is not present
                {

                    // Without a Uri there is no older name to try, so the asset is left as it is.
                    if (uriBasedAssetHandle.Uri == null)
                        continue;
                    var assumedFilename = uriBasedAssetHandle.Uri.ExtractFilenameWithoutPathOrExtension() + ".dds";
                    var assumedFilepath = Path.Combine(projectDataStore.AssetStore.DirectoryPath, assumedFilename);
                    if (File.Exists(assumedFilepath))
                    {
                        // The old filename was the best predictor we have
                        File.Copy(assumedFilepath, expectedFilePath);
                    }
                    else
                    {
                        // Try with encoded path string
                        assumedFilename = Uri.EscapeDataString(assumedFilename);
                        assumedFilepath = Path.Combine(projectDataStore.AssetStore.DirectoryPath, assumedFilename);
                        if (File.Exists(assumedFilepath))
                            File.Copy(assumedFilepath, expectedFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Moves each top-level file into destination under the same name. A file that fails to
        /// move, for example because the target exists, is left in place and the remaining files
        /// still move.
        /// </summary>
        private void MoveAssets(string source, string destination)
        {
            var assets = Directory.GetFiles(source, "*", SearchOption.TopDirectoryOnly);
            foreach (var asset in assets)
            {
                try
                {
                    var filename = Path.GetFileName(asset);
                    File.Move(asset, Path.Combine(destination, filename));
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region IDispose Implementation

        /// <summary>
        /// Releases only the managed watcher and timer, and does so at most once.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if( !_disposedValue )
            {
                if( disposing )
                {
                    _fileSystemWatcher?.Dispose();
                    _timer?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose( bool disposing ) above.
            Dispose( true );
            GC.SuppressFinalize( this );
        }
        #endregion
    }
}
