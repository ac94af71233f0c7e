/*
 * Wires the queue main window, view model, tray icon, command handlers and drag-drop manager
 * together, and runs the application's start and shutdown. The constructor creates the command
 * handlers and the drag-drop manager and passes this controller to both, so they can call back
 * into AddProjectFileToQueue and ShowRenderJobEditDialog. Start must be called after construction;
 * it attaches commands, gives the drag-drop manager its view, subscribes to exit events and shows
 * the window. Either the view model's UserExited or the window's Closing leads to Shutdown, which
 * ends by raising Exited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Daldarix.Cloud.Common;
using Daldarix.Common.AppFramework;
using Daldarix.Common.Base;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources;
using Daldarix.Presentation.BasicControls.Dialogs;
using Daldarix.Queue.ApplicationLayer.Interfaces;
using Daldarix.Queue.ApplicationLayer.SystemTray;
using Daldarix.Queue.UI;
using Daldarix.Queue.ApplicationLayer.ViewModels;
using System.Windows.Threading;

namespace Daldarix.Queue.ApplicationLayer
{
    public class QueueApplicationController : IQueueApplicationController
    {
        #region Fields

        private readonly QueueMainWindow _queueMainWindow;
        private readonly QueueViewModel queueViewModel;
        private readonly QueueDragDropManager queueDragDropManager;
        private readonly QueueSystemTrayIcon queueSystemTrayIcon;
        private readonly QueueCommandHandlers queueCommandHandlers;

        #endregion

        #region Events

        /// <summary>
        /// Raised at the end of Shutdown, after the tray icon has been shut down, with this
        /// controller as sender.
        /// </summary>
        public event EventHandler Exited;

        #endregion

        #region Events handlers

        private void QueueViewModelOnUserExited(object sender, EventArgs eventArgs)
        {
            Shutdown();
        }

        private void QueueMainWindowClosing(object sender, CancelEventArgs e)
        {
            Shutdown();
        }

        #endregion

        #region Methods

        public QueueApplicationController
        (
            QueueMainWindow queueMainWindow,
            QueueViewModel queueViewModel,
            QueueSystemTrayIcon queueSystemTrayIcon,
            IProductSettings productSettings)
        {
            _queueMainWindow = queueMainWindow;
            this.queueCommandHandlers = new QueueCommandHandlers(this);
            this.queueSystemTrayIcon = queueSystemTrayIcon;
            // The handler holds this controller, so a single dropped project file reaches
            // AddProjectFileToQueue.
            this.queueDragDropManager = new QueueDragDropManager(new ProjectDragDropHandler(this));
            this.queueViewModel = queueViewModel;
            // Settings are handed to the view model before the window's DataContext is set to it
            // further down.
            this.queueViewModel.ProductSettings = productSettings;

            queueSystemTrayIcon.AppName = "SOLIDWORKS Visualize Queue";

            // Set main window title.
            //
            queueMainWindow.Title = Resources.VISUALIZE_APP_NAME_QUEUE;

            // Set up bindings.
            //
            queueMainWindow.DataContext = queueViewModel;
        }

        

        /// <summary>
        /// Command bindings and the drag-drop view are set up before the window is shown.
        /// </summary>
        public void Start()
        {
            // Attach the command bindings.
            //
            queueCommandHandlers.AttachCommandBindings(_queueMainWindow);

            // Set reference to main window in drag and drop manager.
            //
            queueDragDropManager.SetView(_queueMainWindow);

            // Register for events.
            //
            queueViewModel.UserExited += QueueViewModelOnUserExited;
            _queueMainWindow.Closing += QueueMainWindowClosing;
            _queueMainWindow.Show();
        }

        /// <summary>
        /// Both handlers are removed first, so a window Closing that follows a UserExited shutdown
        /// does not run Shutdown a second time.
        /// </summary>
        void Shutdown()
        {
            // Unregister events.
            //
            queueViewModel.UserExited -= QueueViewModelOnUserExited;
            _queueMainWindow.Closing -= QueueMainWindowClosing;

            // Clean up all the other objects.
            //
            queueSystemTrayIcon.Shutdown();

            // Checked for null because no listener may have subscribed.
            if (Exited != null)
                Exited(this, EventArgs.Empty);
        }


        public void AddProjectFileToQueue(string filename)
        {
            queueViewModel.AddProjectFile(filename);
        }

        /// <summary>
        /// The job waits, paused for editing, while the dialog is open; saved edits go to its
        /// server before it goes on.
        /// </summary>
        public void ShowRenderJobEditDialog(JobVM jobVm)
        {
            // The job is paused before the dialog opens and unpaused after it closes. It is
            // unpaused whether the user confirms or cancels. EditJob runs only when ShowDialog
            // returns true, so a false or null result leaves the job unedited.
            QueueServiceProxy.PauseJob(jobVm.Server, jobVm.JobId);
            var renderJobEditWindow = new RenderJobEditWindow { DataContext = jobVm, Owner = _queueMainWindow };
            if (renderJobEditWindow.ShowDialog() == true)
            {
                QueueServiceProxy.EditJob(jobVm.Server, jobVm.JobInfo);
            }

            QueueServiceProxy.UnPauseJob(jobVm.Server, jobVm.JobInfo);
        }

        #endregion

    }
}
