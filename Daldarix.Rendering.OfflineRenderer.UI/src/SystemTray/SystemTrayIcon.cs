/*
 * Drives a notification-area icon. Initialize either adopts the window's TaskbarIcon or creates a
 * new one. Every public setter then queues its change onto that icon's Dispatcher with
 * BeginInvoke, so callers on any thread return at once and the Handle methods run later on the
 * icon's thread. The loaded icon's resource name is cached so that repeated requests for the same
 * icon skip reloading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using Daldarix.LocalizationResources.OfflineRendererResources;
using Daldarix.Rendering.OfflineRenderer.UI.UI;
using Daldarix.Rendering.RenderExecutors.Manage;
using Hardcodet.Wpf.TaskbarNotification;


namespace Daldarix.Rendering.OfflineRenderer.UI.SystemTray
{
    public class SystemTrayIcon : ISystemTrayIcon
    {
		#region Fields
		private string currentIconResource = "";
		/// <summary>
		/// Set only when Initialize built the TaskbarIcon itself, so Shutdown disposes an icon only
		/// in that case and leaves a window-owned icon to its window.
		/// </summary>
		private bool createdLocally = false;
		#endregion


		#region Properties
		private TaskbarIcon TaskbarIcon { get; set; }
		public OfflineRendererWindow OfflineRendererWindow { get; private set; }
		public bool IsActive { get { return TaskbarIcon != null; } }
		#endregion


		#region ISystemTray Methods
		/// <summary>
		/// Must run before any other member, because every setter dereferences TaskbarIcon; it ends
		/// by queueing the default tooltip and the ProgressUnknown icon.
		/// </summary>
		public void Initialize(OfflineRendererWindow window)
        {
            OfflineRendererWindow = window;

            if (window is not null && window.TaskbarIcon is not null)
            {
                TaskbarIcon = window.TaskbarIcon;
            }
            else
            {
                TaskbarIcon = new TaskbarIcon();
                createdLocally = true;
            }

            SetTooltipText(OfflineRendererResource.SystemTrayIcon_Offline_Renderer);
            SetIconFromLocalResource("ProgressUnknown.ico");
        }

        public void SetTooltipText(String txt)
        {
            TaskbarIcon.Dispatcher.BeginInvoke(new StringDelegate(HandleSetTooltipText), txt);
        }

        public void SetBalloon(String txt)
        {
            TaskbarIcon.Dispatcher.BeginInvoke(new StringDelegate(HandleSetBalloonText), txt);
        }

        public void SetIconFromLocalResource(string resource)
        {
            TaskbarIcon.Dispatcher.BeginInvoke(new StringDelegate(HandleSetIconFromLocalResource), resource);
        }

        private void HandleSetTooltipText(String txt)
        {
            TaskbarIcon.ToolTipText = txt;
        }

        private void HandleSetBalloonText(String txt)
        {
            // While the context menu is open the balloon text is dropped, not deferred.
            if (TaskbarIcon.ContextMenu.IsOpen) return;
            {
                TaskbarIcon.ShowBalloonTip(OfflineRendererResource.SystemTrayIcon_Offline_Renderer, txt, BalloonIcon.Info);
            }
        }

        private void HandleSetIconFromLocalResource(string resource)
        {
            // Same name as the icon already loaded, so there is nothing to reload.
            if (resource == currentIconResource)
            {
                return;
            }

            // Names are namespace-qualified, so "Progress3.ico" is looked up as
            // "Daldarix.Rendering.OfflineRenderer.UI.Icons.Progress3.ico".
            using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Daldarix.Rendering.OfflineRenderer.UI.Icons." + resource))
            {
                if (iconStream == null)
                {
                    // A missing resource clears the icon and forgets the cached name, so a later
                    // request for the same name tries loading again.
                    TaskbarIcon.Icon = null;
                    currentIconResource = "";
                    return;
                }
                currentIconResource = resource;
                TaskbarIcon.Icon = new Icon(iconStream);
                iconStream.Close();
            }
        }

        public void AddCommandBindings(ArrayList bindings)
        {
            TaskbarIcon.Dispatcher.BeginInvoke(new ArrayListDelegate(HandleAddCommandBindings), bindings);
        }

        private void HandleAddCommandBindings(ArrayList bindings)
        {
            OfflineRendererWindow.CommandBindings.AddRange(bindings);
        }

        public void Shutdown()
        {
            // Afterwards IsActive is false for a locally created icon; an adopted icon stays held
            // and IsActive stays true.
            if (createdLocally && (TaskbarIcon is not null))
            {
                TaskbarIcon.Dispose();
                TaskbarIcon = null;
            }
        }

        public void SetDataContext(object context)
        {
            TaskbarIcon.Dispatcher.BeginInvoke(new SetDataCotnextDelegateSNOW(HandleSetDataContext), context);
        }

        private delegate void ArrayListDelegate(ArrayList arg);

        private void HandleSetDataContext(object context)
        {
            TaskbarIcon.DataContext = context;
        }

        private delegate void SetDataCotnextDelegateSNOW(object context);
        #endregion
    }

    public delegate void StringDelegate(String arg);
}
