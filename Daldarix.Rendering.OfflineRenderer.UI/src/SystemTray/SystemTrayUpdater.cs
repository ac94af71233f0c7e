/*
 * Bridges an OfflineRenderingStatus to the tray icon and exposes the tray's menu commands. The
 * constructor subscribes to status changes and to the communication shutdown event, then makes
 * this object the tray's data context so that bindings can reach the ICommand properties. Each
 * status notification refreshes the tooltip; progress changes also swap the progress icon and show
 * a balloon at quarter steps. Save and stop commands only set flags on the shared
 * NextFrameCommandStore under a lock on it, except a stop with no save pending, which ends the
 * process at once.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Input;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.LocalizationResources.OfflineRendererResources;
using Daldarix.LocalizationResources.QueueResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.RenderExecutors.Manage;


namespace Daldarix.Rendering.OfflineRenderer.UI.SystemTray
{
    [Obfuscation(Exclude = true)]
    public class SystemTrayUpdater
    {
        private readonly OfflineRenderingStatus status;
        private readonly ISystemTrayIcon systemTrayIcon;
        private readonly NextFrameCommandStore nextFrameCommandStore;
        private readonly OfflineCommunicationManagement _offlineCommunicationManagement;

        /// <summary>
        /// Progress at the previous RenderProgress notification, used to detect when a quarter
        /// boundary is crossed.
        /// </summary>
        private float previousProgress;
        private RelayCommand saveImageCommand;
        private RelayCommand saveImageAndViewCommand;
        private RelayCommand saveImageAndStopCommand;
        private RelayCommand stopCommand;
        private RelayCommand pauseCommand;
        private RelayCommand unpauseCommand;

        public SystemTrayUpdater(OfflineRenderingStatus status,
                                 ISystemTrayIcon systemTrayIcon,
                                 NextFrameCommandStore nextFrameCommandStore, OfflineCommunicationManagement offlineCommunicationManagement)
        {
            this.status = status;
            this.systemTrayIcon = systemTrayIcon;
            this.nextFrameCommandStore = nextFrameCommandStore;
            _offlineCommunicationManagement = offlineCommunicationManagement;
            status.PropertyChanged += status_PropertyChanged;
            offlineCommunicationManagement.ShutdownInvokedDestructionImminentEvent +=
                CommunicationManagementOnShutdownInvokedDestructionImminentEvent;

            // SetDataContext is reached through the concrete class, so other ISystemTrayIcon
            // implementations get no data context here.
            if (systemTrayIcon is SystemTrayIcon)
            {
                ((SystemTrayIcon) systemTrayIcon).SetDataContext(this);
            }
        }

        private void CommunicationManagementOnShutdownInvokedDestructionImminentEvent(object sender, EventArgs eventArgs)
        {
            // Only the concrete tray icon is shut down on this event.
            if (systemTrayIcon is SystemTrayIcon)
            {
                systemTrayIcon.Shutdown();
            }
        }

        public ICommand SaveImageCommand
        {
            get
            {
                // Each command is created on first get and the same instance is returned
                // afterwards.
                return saveImageCommand ??= new RelayCommand(param => ExecuteSaveImage());
            }
        }

        public ICommand SaveImageAndViewCommand
        {
            get
            {
                return saveImageAndViewCommand ??= new RelayCommand(param => ExecuteSaveAndViewImage());
            }
        }

        public ICommand SaveImageAndStopCommand
        {
            get
            {
                return saveImageAndStopCommand ??= new RelayCommand(param => ExecuteSaveAndStopImage());
            }
        }

        public ICommand StopCommand
        {
            get
            {
                return stopCommand ??= new RelayCommand(param => ExecuteStop());
            }
        }

        public ICommand PauseCommand
        {
            get
            {
                // Enabled only while not paused, and UnPauseCommand only while paused, so exactly
                // one of the two can run at a time.
                return pauseCommand ??= new RelayCommand(DoPause, param => !status.IsPaused);
            }
        }

        private void DoPause(object ob)
        {
            // Sets both the flag read by the two can-execute checks and the state shown in the
            // tooltip.
            status.IsPaused = true;
            status.CurrentState = Cloud.Common.JobStatus.Paused;
        }

        public ICommand UnPauseCommand
        {
            get
            {
                return unpauseCommand ??=  new RelayCommand(DoUnPause, param => status.IsPaused);
            }
        }

        private void DoUnPause(object ob)
        {
            status.IsPaused = false;
            status.CurrentState = Cloud.Common.JobStatus.Rendering;
        }

        private void ExecuteSaveAndStopImage()
        {
            // Locking the store keeps both flags set together with respect to any other code that
            // locks the same object.
            lock (nextFrameCommandStore)
            {
                nextFrameCommandStore.DoSaveImage = true;
                nextFrameCommandStore.DoKillRenderer = true;
            }
        }

        private void ExecuteStop()
        {
            lock (nextFrameCommandStore)
            {
                nextFrameCommandStore.DoKillRenderer = true;
                // With a save already requested, only the kill flag is set, so the pending save
                // can still be acted on through the store; otherwise the icon is shut down and the
                // process killed immediately.
                if (!nextFrameCommandStore.DoSaveImage)
                {
                    systemTrayIcon.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }
            }
        }

        private void ExecuteSaveAndViewImage()
        {
            lock (nextFrameCommandStore)
            {
                nextFrameCommandStore.DoSaveImage = true;
                nextFrameCommandStore.DoOpenSavedImage = true;
            }
        }

        private void ExecuteSaveImage()
        {
            lock (nextFrameCommandStore)
            {
                nextFrameCommandStore.DoSaveImage = true;
            }
        }

        private void status_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Once no icon is held, for example after a locally created icon was shut down, status
            // changes are ignored.
            if (!systemTrayIcon.IsActive)
            {
                return;
            }

            // Above 2% the tooltip adds the remaining-time estimate; at 0.5 it shows the state,
            // then 50%, then the time line.
            if (status.RenderProgress > 0.02f)
            {                
                systemTrayIcon.SetTooltipText(status.CurrentState + " : " + Math.Round(status.RenderProgress*100.0, 2) + "%.\r\n" + string.Format(QueueResource.RJIT_TimeRemaining_Button, status.RemainingTimeEstimate.ToNeatString()));
            }
            else
            {
                systemTrayIcon.SetTooltipText(status.CurrentState + " : " + Math.Round(status.RenderProgress * 100.0, 2) + "%.");
            }

            if (e.PropertyName == "RenderProgress")
            {
                // A balloon appears when progress crosses a multiple of 0.25 below completion:
                // going from 0.24 to 0.26 gives floor 0 < 1 and shows one, while 1.0 or more never
                // does.
                if (!(status.RenderProgress >= 1.0f) 
                   && Math.Floor(previousProgress / 0.25) < Math.Floor(status.RenderProgress / 0.25))
                {
                    string txt = string.Format(OfflineRendererResource.OfflineRenderer_SystemTrayUpdater_TimeRemaining_Text, Math.Round(status.RenderProgress * 100.0, 0), status.RemainingTimeEstimate.ToNeatString());
                    systemTrayIcon.SetBalloon(txt);
                }

                previousProgress = status.RenderProgress;
                // Maps progress onto icons 1 to 5: 0.0 gives 0.95, which truncates to 0 and leaves
                // the icon unchanged; 0.5 gives 3.45, which becomes 3; 1.0 gives 5.95, which
                // becomes 5.
                int iconIndex = (int) ((status.RenderProgress + 0.19f) * 5f);
                if (iconIndex >= 1 && iconIndex <= 5)
                {
                    systemTrayIcon.SetIconFromLocalResource(@"Progress" + iconIndex + ".ico");
                }
            }
            else
            {
                // Only a CurrentState change shows a state balloon; other properties just refresh
                // the tooltip above.
                if (e.PropertyName == "CurrentState")
                {
                    systemTrayIcon.SetBalloon(status.CurrentState + "...");
                }
            }
        }
    }
}
