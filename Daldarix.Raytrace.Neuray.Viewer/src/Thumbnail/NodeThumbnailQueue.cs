/*
 * Collects data models that need thumbnails and builds them one at a time, storing the results in
 * the project's thumbnail store. Each model is reduced to its document version and queued only
 * once. While work is pending the queue registers as a background idle observer. Each idle
 * callback then either builds items inline for about 25 ms, or starts a one-shot timer that builds
 * a single item on a timer thread. Results are marshalled to the dispatcher, where the store is
 * updated and the completion or failure event is raised. The queue object itself serves as the
 * lock for all queue access.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Events;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Manipulate;
using Daldarix.Presentation.BasicControls;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Daldarix.Common.DataModel.DataProvider;

namespace Daldarix.Raytrace.Neuray.Viewer.Thumbnail
{
    public class NodeThumbnailQueue : IThumbnailQueue<IBaseDataModel>, IIdleObserver
    {
        private static readonly ILog log = LogManager.GetLogger();

        private readonly IThumbnailBuilder<IBaseDataModel> nodeThumbnailBuilder;
        private readonly IProjectPackageDataStoreProvider projectDataStoreProvider;
        private readonly IProgressManager progressManager;
        private readonly IIdleManager idleManager;
        private readonly IAnimationDataProvider animationDataProvider;
        /// <summary>
        /// Holds document versions of the models. Access is guarded by locking this queue.
        /// </summary>
        private readonly Queue<IBaseDataModel> queue = new Queue<IBaseDataModel>();
        /// <summary>
        /// Non-null exactly while background rendering is enabled.
        /// </summary>
        private Timer timer;

        public NodeThumbnailQueue(
            IProgressManager progressManager,
            IIdleManager idleManager,
            IProjectPackageDataStoreProvider projectDataStoreProvider,
            IThumbnailBuilder<IBaseDataModel> nodeThumbnailBuilder,
            IAnimationDataProvider animationDataProvider)
        {
            this.idleManager = idleManager;
            this.animationDataProvider = animationDataProvider;
            this.projectDataStoreProvider = projectDataStoreProvider;
            this.nodeThumbnailBuilder = nodeThumbnailBuilder;
            this.progressManager = progressManager;
        }

        public event EventHandler<ItemEventArgs<IBaseDataModel>> ThumbnailBuildComplete;
        public event EventHandler<ItemEventArgs<IBaseDataModel>> ThumbnailBuildFailed;

        /// <summary>
        /// Indicates if the passed in dataModel is queued
        /// </summary>
        /// <param name="baseDataModel"></param>
        /// <returns></returns>
        public bool IsQueued(IBaseDataModel baseDataModel)
        {
            // Mapping here makes an animation copy and its document model count as the same entry.
            var docBaseDataModel = animationDataProvider.GetMappedDataModelAnimationToDocument(baseDataModel);

            if(docBaseDataModel == null)
            {
                docBaseDataModel = baseDataModel;
            }

            lock (queue)
            {
                return queue.Contains(docBaseDataModel);
            }
        }

        public bool QueueThumbnail(IBaseDataModel baseDataModel)
        {
            var docBaseDataModel = animationDataProvider.GetMappedDataModelAnimationToDocument(baseDataModel);

            if (docBaseDataModel == null)
            {
                docBaseDataModel = baseDataModel;
            }

            lock (queue)
            {
                // This calls IsQueued while already holding the lock, which works because Monitor
                // locks are reentrant on the same thread.
                if (IsQueued(docBaseDataModel))
                {
                    return false;
                }
                queue.Enqueue(docBaseDataModel);

                // The idle observer is registered only on the empty-to-one transition. Later items
                // rely on that registration, which DoNextThumbnail or Flush removes.
                if (queue.Count == 1)
                {
                    idleManager.RegisterIdleObserver(this, DispatcherPriority.Background);
                }

                return true;
            }
        }

        private void DoNextThumbnail()
        {
            // While a drag is in progress nothing is dequeued, so the item waits for a later idle
            // or timer call.
            if(DragDropController.Instance.DragDropInProgress)
            {
                return;
            }

            IBaseDataModel baseDataModel = null;
            lock (queue)
            {
                if (queue.Count > 0)
                {
                    baseDataModel = queue.Dequeue();

                    if (queue.Count == 0)
                    {
                        idleManager.UnregisterIdleObserver(this, DispatcherPriority.Background);
                    }
                }
            }
            // The lock is released before building, so other threads can queue models during a
            // slow build.
            if (baseDataModel == null)
            {
                // Nothing to do.
                return;
            }

            try
            {
                BitmapSource result = BuildThumbnail(baseDataModel);
                if (result == null)
                {
                    // A null result and an exception are both reported as failures. Both outcomes
                    // go through the dispatcher because this method may run on the timer thread.
                    Application.Current.Dispatcher.BeginInvoke(new Action<IBaseDataModel>(DoThumbnailFail), new object[] { baseDataModel });
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action<IBaseDataModel, BitmapSource>(DoThumbnailComplete), new object[] { baseDataModel, result });
                }
            }
            catch (Exception)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action<IBaseDataModel>(DoThumbnailFail), new object[] { baseDataModel });
            }
        }

        public bool UseBackgroundRender
        {
            get { return timer != null; }
            set
            {
                if (value)
                {
                    if (timer != null)
                    {
                        // Already doing it.
                        return;
                    }

                    // A new timer starts stopped. With AutoReset false it fires once per Start
                    // after about 1 ms, and OnIdle restarts it while items remain.
                    timer = new Timer();
                    timer.Elapsed += OnTimer;
                    timer.AutoReset = false;
                    timer.Interval = 1;
                }
                else
                {
                    if (timer == null)
                    {
                        return;
                    }

                    timer.Stop();
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        private void OnTimer(object sender, EventArgs e)
        {
            // Runs on a timer thread and builds at most one item per firing.
            log.DebugFormat("Generating thumbnail...");
            DoNextThumbnail();
            if (queue.Count == 0)
            {
                timer.Stop();
            }
        }

        public void OnIdle()
        {
            if (queue.Count == 0)
            {
                return;
            }

            if (UseBackgroundRender)
            {
                if (!timer.Enabled)
                {
                    log.DebugFormat("Beginning background thread");
                    timer.Interval = 1;
                    timer.Start();
                }
            }
            else
            {
                // Foreground mode builds items until 25 ms have passed, always finishing the item
                // in progress. Builds of 10 ms each give three per idle call, started at 0, 10 and
                // 20 ms.
                DateTime time = DateTime.Now;
                while ((DateTime.Now - time).TotalMilliseconds < 25 && queue.Count > 0)
                {
                    DoNextThumbnail();
                }
            }
        }

        /// <summary>
        /// Unregisters only if items were pending, matching the registration made when the queue
        /// became non-empty. An item already dequeued still finishes and reports.
        /// </summary>
        public void Flush()
        {
            lock (queue)
            {
                if (queue.Count > 0)
                {
                    idleManager.UnregisterIdleObserver(this, DispatcherPriority.Background);
                }
                queue.Clear();
            }
        }

        private BitmapSource BuildThumbnail(IBaseDataModel dataModel)
        {
            // Each build gets its own progress job, which is disposed once the builder returns.
            using (var js = progressManager.CreateJob("Thumbnail"))
            {
                return nodeThumbnailBuilder.BuildThumbnail(dataModel, js);
            }
        }

        public void DoThumbnailComplete(IBaseDataModel baseDataModel, BitmapSource result)
        {
            // With no thumbnail store the result is dropped and no completion event is raised.
            if (projectDataStoreProvider.ProjectDataStore.ThumbnailStore == null)
            {
                return;
            }

            projectDataStoreProvider.ProjectDataStore.ThumbnailStore.UpdateValue(baseDataModel, result);

            if(ThumbnailBuildComplete != null)
            {
                ThumbnailBuildComplete(this, new ItemEventArgs<IBaseDataModel> { Item = baseDataModel });
            }
        }

        public void DoThumbnailFail(IBaseDataModel baseDataModel)
        {
            if(ThumbnailBuildFailed != null)
            {
                ThumbnailBuildFailed(this, new ItemEventArgs<IBaseDataModel> { Item = baseDataModel });
            }
        }
    }
}
