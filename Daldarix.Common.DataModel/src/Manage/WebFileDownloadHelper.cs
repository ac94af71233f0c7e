using System;
using System.Threading;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Kept out of renaming because the class may be reached by name through reflection or binding.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class WebFileDownloadHelper
    {
        /// <summary>
        /// One lock shared by every download in the process; it only guards the write of the local
        /// result path.
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// Always true; callers that branch on it always take the progress path.
        /// </summary>
        public static bool DownloadFilesWithProgress
        {
            get 
            {
                return true;
            }
        }

        /// <summary>
        /// Download a web file, showing progress
        /// </summary>
        /// <param name="fileType">A human-readable description of the file being downloaded</param>
        /// <param name="webFile">The file to download</param>
        /// <param name="progressState">A progress display for the progress task to be initiated</param>
        /// <param name="error">A callback to be fired (on the caller's context) upon error</param>
        /// <returns>A fully-qualified path to the downloaded file, or null</returns>
        public static string DownloadWebFile(string fileType, IWebFileViewModel webFile, IProgressState progressState, Action<string> error)
        {
            // For example, fileType "model" and ParsingName "Chair" give "Downloading model
            // Chair".
            string taskName = string.Format("Downloading {0} {1}", fileType, webFile.ParsingName);
            return DownloadWebFile(fileType, webFile, progressState, taskName, error);
        }

        /// <summary>
        /// Download a web file, showing progress
        /// </summary>
        /// <param name="fileType">A human-readable description of the file being downloaded</param>
        /// <param name="webFile">The file to download</param>
        /// <param name="progressState">A progress display for the progress task to be initiated</param>
        /// <param name="taskName">A human-readable task name to display in the progress dialog.</param>
        /// <param name="errorAction">A callback to be fired (on the caller's context) upon error</param>
        /// <returns>A fully-qualified path to the downloaded file, or null</returns>
        public static string DownloadWebFile(
            string fileType,
            IWebFileViewModel webFile, 
            IProgressState progressState,
            string taskName,
            Action<string> errorAction)
        {
            string targetPath = null;
            var downloadComplete = new ManualResetEvent(false);

            // The task is disposed when the block ends, after the download has completed or failed.
            using (var downloadTask = progressState.CreateTask(1, taskName))
            {
                // The result is read once the success or error callback has run.
                webFile.DownloadFileAsync(
                    bytesDownloaded =>
                    {
                        // The callback to be fired as progress is made downloading
                        if (downloadTask != null)
                        {
                            // The ratio runs from 0 to 1, for example 512 of 2048 bytes gives
                            // 0.25. A FileSize of zero gives infinity or NaN rather than an
                            // exception.
                            float progress = (float)bytesDownloaded / (float)webFile.FileSize;
                            downloadTask.SetProgress(progress);
                        }
                    },

                    path =>
                    {
                        // Success!
                        lock (lockObj)
                        {
                            targetPath = path;
                        }
                        downloadComplete.Set();
                    },

                    error =>
                    {
                        // Error!
                        lock (lockObj)
                        {
                            targetPath = null;
                        }
                        
                        // A cancelled download still clears the path but does not report an error.
                        if (!webFile.IsCancelled)
                        {
                            errorAction(error);
                        }
                        downloadComplete.Set();
                    });
                downloadComplete.WaitOne();
            }
            downloadComplete.Close();

            return targetPath;
        }
    }
}
