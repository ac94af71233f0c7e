using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Watches files for changes on disk. The first change after the events were (re)activated
    /// runs the action, on the thread that made the watcher where that thread has a
    /// synchronization context; later changes are only collected until ReactivateEvents is called.
    /// PopChangedFiles hands over the files collected so far.
    /// </summary>
    public sealed class FileWatcher : IDisposable
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, FileSystemWatcher> watchers = new Dictionary<string, FileSystemWatcher>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> changedFiles = new List<string>();
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private Action action;
        private bool eventsActive = true;

        /// <summary>
        /// The action run when a watched file changes.
        /// </summary>
        public void SetAction(Action changedAction)
        {
            action = changedAction;
        }

        public void Watch(IEnumerable<string> files)
        {
            foreach (var file in files)
            {
                Watch(file);
            }
        }

        /// <summary>
        /// Starts watching the file; a file in a folder that does not exist is not watched.
        /// </summary>
        public void Watch(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            string fullPath = Path.GetFullPath(file);
            string directory = Path.GetDirectoryName(fullPath);
            lock (sync)
            {
                if (watchers.ContainsKey(fullPath) || !Directory.Exists(directory))
                {
                    return;
                }

                var watcher = new FileSystemWatcher(directory, Path.GetFileName(fullPath))
                {
                    NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size
                };
                watcher.Changed += (sender, e) => OnChanged(fullPath);
                watcher.Created += (sender, e) => OnChanged(fullPath);
                watcher.Renamed += (sender, e) => OnChanged(fullPath);
                watcher.EnableRaisingEvents = true;
                watchers.Add(fullPath, watcher);
            }
        }

        /// <summary>
        /// The files changed since the last call, each once.
        /// </summary>
        public List<string> PopChangedFiles()
        {
            lock (sync)
            {
                var files = new List<string>(changedFiles);
                changedFiles.Clear();
                return files;
            }
        }

        /// <summary>
        /// Lets the next change run the action again.
        /// </summary>
        public void ReactivateEvents()
        {
            lock (sync)
            {
                eventsActive = true;
            }
        }

        /// <summary>
        /// Stops watching every file; files watched afterwards are watched anew.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                foreach (var watcher in watchers.Values)
                {
                    watcher.EnableRaisingEvents = false;
                    watcher.Dispose();
                }
                watchers.Clear();
            }
        }

        private void OnChanged(string fullPath)
        {
            Action changedAction;
            lock (sync)
            {
                if (!changedFiles.Contains(fullPath))
                {
                    changedFiles.Add(fullPath);
                }

                if (!eventsActive || action == null)
                {
                    return;
                }

                eventsActive = false;
                changedAction = action;
            }

            if (context != null)
            {
                context.Post(state => changedAction(), null);
            }
            else
            {
                changedAction();
            }
        }
    }
}
