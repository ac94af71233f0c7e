/*
 * Stores one PNG thumbnail per data model in a directory, named from the model's Guid with a
 * .thb.png suffix. A single ReaderWriterLockSlim guards the directory. Lookups and reads take a
 * read lock, and writes and deletes take a write lock. Operations that check before they modify
 * hold an upgradeable read lock around the check and upgrade to the write lock for the change.
 * UpdateValue and Flush raise their events after the lock is released, FlushAll and FlushAllExcept
 * raise none, and Dispose releases the lock object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.DataStore;

namespace Daldarix.Common.DataModel.DataStore
{
    public class DirectoryBasedDataModelThumbnailStore : IDirectoryBasedDataStore<IBaseDataModel, BitmapSource>, IDisposable
    {
        private bool _disposedValue;

        public event EventHandler<DataStoreEventArgs<IBaseDataModel>> ItemUpdated;
        public event EventHandler<DataStoreEventArgs<IBaseDataModel>> ItemFlushed;

        private readonly ReaderWriterLockSlim thumbnailDirLock = new ReaderWriterLockSlim();
        public List<string> ExceptionalPathList { get; private set; } = new List<string>();

        public DirectoryBasedDataModelThumbnailStore(string directoryPath)
        {
            DirectoryPath = directoryPath;
        }

        public string DirectoryPath { get; private set; }

        /// <summary>
        /// Accepts any key as long as the directory exists; the key itself is not inspected.
        /// </summary>
        public bool CanStore(IBaseDataModel key)
        {
            return Directory.Exists(DirectoryPath);
        }

        /// <summary>
        /// The path depends only on the Guid, so it is built outside the lock, and only the
        /// existence check runs under the read lock.
        /// </summary>
        public bool ContainsKey(IBaseDataModel node)
        {
            var filePath = Path.Combine(DirectoryPath, GetThumbnailFilename(node));
            using (thumbnailDirLock.DisposableReadLock())
            {
                return File.Exists(filePath);
            }
        }

        public BitmapSource GetValue(IBaseDataModel node)
        {
            // The existence check and the read below take the read lock in separate scopes. An
            // IOException while reading is logged and gives null instead of propagating, and a PNG
            // with no frames also gives null.
            if (!ContainsKey(node)) throw new KeyNotFoundException("Attempted to get non-existant thumbnail.");

            var filePath = Path.Combine(DirectoryPath, GetThumbnailFilename(node));
            try
            {
                using (thumbnailDirLock.DisposableReadLock())
                {
                    using (var stream = File.OpenRead(filePath))
                    {
                        // OnLoad decodes the whole image before the stream is disposed. Freezing
                        // the frame makes it read-only, so it can be used from threads other than
                        // the one that loaded it.
                        var decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        if (decoder.Frames.Count == 0)
                        {
                            return null;
                        }

                        var frame = decoder.Frames[0];
                        frame.Freeze();
                        return frame;
                    }
                }
            }
            catch (IOException ex)
            {
                Log.Debug("Error trying to get Thumbnail:", ex);
                return null;
            }

            
        }

        /// <summary>
        /// Copies the source thumbnail to the target's file name; the source stays in place and no
        /// event is raised. The upgradeable read lock keeps writers out between the two existence
        /// checks and the copy, and it is upgraded to a write lock only for the copy.
        /// </summary>
        public void UpdateKey(IBaseDataModel source,
                              IBaseDataModel target)
        {
            using (thumbnailDirLock.DisposableUpgradableReadLock())
            {
                if (!ContainsKey(source)) throw new KeyNotFoundException("Attempted to update key for non-existant thumbnail.");
                if (ContainsKey(target)) throw new ApplicationException("Attempted to overwrite existing thumbnail.");

                var sourcePath = Path.Combine(DirectoryPath, GetThumbnailFilename(source));
                var targetPath = Path.Combine(DirectoryPath, GetThumbnailFilename(target));
                using (thumbnailDirLock.DisposableWriteLock())
                {
                    File.Copy(sourcePath, targetPath);
                }
            }
        }

        public void UpdateValue(IBaseDataModel node,
                                BitmapSource value)
        {
            //As thumbnails are optional, we don't throw an error here. Instead, do nothing
            //if they try to update a thumbnail in an integrated permanent media library store.  
            if (!Directory.Exists(DirectoryPath))
            {
                return;
            }

            // The thumbnail is encoded to PNG before the write lock is taken, so the locked
            // section covers only the file operations.
            var filePath = Path.Combine(DirectoryPath, GetThumbnailFilename(node));
            var encoder = this.GetEncoder(value);

            using (thumbnailDirLock.DisposableWriteLock())
            {
                // The old file is deleted first because File.OpenWrite does not truncate, so a
                // shorter new PNG would otherwise keep trailing bytes of the previous one.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                using (var fileStream = File.OpenWrite(filePath))
                {
                    encoder.Save(fileStream);
                }
            }

            // Raised after the write lock has been released.
            OnItemUpdated(node);
        }

        private PngBitmapEncoder GetEncoder(BitmapSource value)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(value));
            return encoder;
        }

        /// <summary>
        /// Throws KeyNotFoundException when no thumbnail exists; otherwise deletes it under the
        /// write lock and raises ItemFlushed once all locks are released.
        /// </summary>
        public void Flush(IBaseDataModel node)
        {
            using (thumbnailDirLock.DisposableUpgradableReadLock())
            {
                if (!ContainsKey(node)) throw new KeyNotFoundException("Attempted to flush non-existant thumbnail.");

                var filePath = Path.Combine(DirectoryPath, GetThumbnailFilename(node));
                using (thumbnailDirLock.DisposableWriteLock())
                {
                    File.Delete(filePath);
                }
            }

            OnItemFlushed(node);
        }

        /// <summary>
        /// A missing directory is treated as already empty instead of being an error.
        /// </summary>
        public void FlushAll()
        {
            using (thumbnailDirLock.DisposableWriteLock())
            {
                if (Directory.Exists(DirectoryPath))
                {
                    var filePaths = Directory.GetFiles(DirectoryPath);
                    foreach (var filePath in filePaths)
                    {
                        File.Delete(filePath);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only the files whose full paths belong to thumbnails for the given keys, ignoring
        /// keys with no thumbnail. The upgradeable read lock spans both the key scan and the
        /// deletion, so no writer can add files between building the keep-list and deleting. Unlike
        /// FlushAll, a missing directory makes Directory.GetFiles throw.
        /// </summary>
        public void FlushAllExcept(IEnumerable<IBaseDataModel> keys)
        {
            var filePathsToSkip = new FilePathDictionary<int>();
            using (thumbnailDirLock.DisposableUpgradableReadLock())
            {
                foreach (var key in keys)
                {
                    if (ContainsKey(key))
                    {
                        // GetPathToItem repeats the existence check just made and returns the full
                        // path, which is then compared with the Directory.GetFiles results.
                        var itemPath = GetPathToItem(key);
                        if (!filePathsToSkip.ContainsKey(itemPath))
                        {
                            filePathsToSkip.Add(itemPath, 0);
                        }
                    }
                }

                var filePaths = Directory.GetFiles(DirectoryPath);
                using (thumbnailDirLock.DisposableWriteLock())
                {
                    foreach (var filePath in filePaths)
                    {
                        if (!filePathsToSkip.ContainsKey(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }
            }
        }

        #region Helper Methods

        /// <summary>
        /// Throws KeyNotFoundException when the thumbnail file is absent.
        /// </summary>
        public string GetPathToItem(IBaseDataModel dataModel)
        {
            if (!ContainsKey(dataModel)) throw new KeyNotFoundException("Attempted to get path to non-existant thumbnail.");
            return Path.Combine(DirectoryPath, GetThumbnailFilename(dataModel));
        }

        private static string GetThumbnailFilename(IBaseDataModel baseDataModel)
        {
            return string.Format("{0}.thb.png", baseDataModel.Guid);
        }

        #endregion

        #region Notification Methods
        private void OnItemUpdated(IBaseDataModel node)
        {   
            ItemUpdated?.Invoke(this, new DataStoreEventArgs<IBaseDataModel> {Key = node});
        }

        private void OnItemFlushed(IBaseDataModel node)
        {
            ItemFlushed?.Invoke(this, new DataStoreEventArgs<IBaseDataModel> {Key = node});
        }
        #endregion
        /// <summary>
        /// Disposes the lock only when called through Dispose; the flag makes repeated calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    thumbnailDirLock?.Dispose();
                }

                _disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        private static readonly ILog Log = LogManager.GetLogger();
    }
}
