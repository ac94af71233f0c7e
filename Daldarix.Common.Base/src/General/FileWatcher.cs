using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Watches files for changes on disk. The first change runs the action, on the thread that
    /// made the watcher where it has a synchronization context; further changes are only
    /// collected until ReactivateEvents, so one save that touches a file several times is
    /// reported once.
    /// </summary>
    public class FileWatcher : IDisposable
    {
        private readonly object lockObject = new object();
        private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;
        private readonly Dictionary<string, FileSystemWatcher> watchers = new Dictionary<string, FileSystemWatcher>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> watchedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> changedFiles = new List<string>();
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
        /// Starts watching a file; a file watched already is not watched twice.
        /// </summary>
        public void Watch(string file)
        {
            var fullPath = Path.GetFullPath(file);
            var directory = Path.GetDirectoryName(fullPath);
            lock (lockObject)
            {
                if (!watchedFiles.Add(fullPath) || watchers.ContainsKey(directory))
                {
                    return;
                }

                var watcher = new FileSystemWatcher(directory)
                {
                    NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.FileName
                };
                watcher.Changed += OnChanged;
                watcher.Created += OnChanged;
                watcher.Renamed += (sender, e) => OnChanged(sender, new FileSystemEventArgs(WatcherChangeTypes.Changed, directory, e.Name));
                watcher.EnableRaisingEvents = true;
                watchers.Add(directory, watcher);
            }
        }

        /// <summary>
        /// The files changed since the last call, each once.
        /// </summary>
        public List<string> PopChangedFiles()
        {
            lock (lockObject)
            {
                var files = changedFiles.ToList();
                changedFiles.Clear();
                return files;
            }
        }

        /// <summary>
        /// Lets the next change run the action again.
        /// </summary>
        public void ReactivateEvents()
        {
            lock (lockObject)
            {
                eventsActive = true;
            }
        }

        /// <summary>
        /// Stops watching every file; the watcher can be given files to watch again.
        /// </summary>
        public void Dispose()
        {
            lock (lockObject)
            {
                foreach (var watcher in watchers.Values)
                {
                    watcher.EnableRaisingEvents = false;
                    watcher.Dispose();
                }

                watchers.Clear();
                watchedFiles.Clear();
                changedFiles.Clear();
                eventsActive = true;
            }
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            Action toRun = null;
            lock (lockObject)
            {
                var fullPath = Path.GetFullPath(e.FullPath);
                if (!watchedFiles.Contains(fullPath))
                {
                    return;
                }

                if (!changedFiles.Contains(fullPath, StringComparer.OrdinalIgnoreCase))
                {
                    changedFiles.Add(fullPath);
                }

                if (eventsActive && action != null)
                {
                    eventsActive = false;
                    toRun = action;
                }
            }

            if (toRun == null)
            {
                return;
            }

            if (synchronizationContext != null)
            {
                synchronizationContext.Post(state => toRun(), null);
            }
            else
            {
                toRun();
            }
        }
    }
}
