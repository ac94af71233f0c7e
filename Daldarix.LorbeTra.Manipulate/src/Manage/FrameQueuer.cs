/*
 * Requests a new frame from the frame-queueing service whenever the manipulate or selecting mode
 * changes, any global drawing setting changes, or the UseAbsoluteManipulation user setting
 * changes. Handlers are attached only in OnBuiltUp and detached in OnTearingDown, so constructing
 * the object alone queues nothing.
 */
using System;
using System.ComponentModel;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
    public class FrameQueuer : IFrameQueuer, IBuilderAware
    {
        private readonly IFrameQueueing frameQueueing;
        private readonly IUserSettings userSettings;
        private readonly IGlobalDrawingSettings globalDrawingSettings;
        private readonly ISelectingMode selectingMode;
        private readonly IManipulateMode manipulateMode;

        public FrameQueuer(IFrameQueueing frameQueueing,
                           IManipulateMode manipulateMode,
                           ISelectingMode selectingMode,
                           IUserSettings userSettings,
                           IGlobalDrawingSettings globalDrawingSettings)
        {
            this.frameQueueing = frameQueueing;
            this.globalDrawingSettings = globalDrawingSettings;
            this.manipulateMode = manipulateMode;
            this.selectingMode = selectingMode;
            this.userSettings = userSettings;
        }

        /// <summary>
        /// Filters by exact property name, so changes to any other user setting leave the current
        /// frame as it is.
        /// </summary>
        private void UserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UseAbsoluteManipulation")
            {
                frameQueueing.QueueFrame();
            }
        }

        private void OnQueueFrame(object sender, EventArgs eventArgs)
        {
            frameQueueing.QueueFrame();
        }

        #region IBuilderAware Members

        /// <summary>
        /// Each call adds the handlers again, so building up twice without tearing down would queue
        /// two frames per event.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            manipulateMode.ModeChanged += OnQueueFrame;
            selectingMode.ModeChanged += OnQueueFrame;
            userSettings.PropertyChanged += UserSettingsPropertyChanged;
            globalDrawingSettings.PropertyChanged += globalDrawingSettings_PropertyChanged;
        }

        /// <summary>
        /// Unlike the user-settings handler, this one does not check the property name; every
        /// global drawing change queues a frame.
        /// </summary>
        private void globalDrawingSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            frameQueueing.QueueFrame();
        }

        /// <summary>
        /// Removes the same method groups that OnBuiltUp added, so each removal matches an earlier
        /// subscription.
        /// </summary>
        public void OnTearingDown()
        {
            manipulateMode.ModeChanged -= OnQueueFrame;
            selectingMode.ModeChanged -= OnQueueFrame;
            userSettings.PropertyChanged -= UserSettingsPropertyChanged;
            globalDrawingSettings.PropertyChanged -= globalDrawingSettings_PropertyChanged;
        }

        #endregion
    }
}
