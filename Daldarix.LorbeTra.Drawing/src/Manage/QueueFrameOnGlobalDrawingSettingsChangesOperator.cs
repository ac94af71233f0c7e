/*
 * Requests a new frame whenever any global drawing setting changes: the constructor subscribes to
 * the settings' PropertyChanged event, and each notification is forwarded to the frame queue.
 */
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Manage
{
    public class QueueFrameOnGlobalDrawingSettingsChangesOperator
    {
        private readonly IGlobalDrawingSettings globalDrawingSettings;
        private readonly IFrameQueueing frameQueueing;

        public QueueFrameOnGlobalDrawingSettingsChangesOperator(IGlobalDrawingSettings globalDrawingSettings,
            IFrameQueueing frameQueueing)
        {
            this.globalDrawingSettings = globalDrawingSettings;
            this.frameQueueing = frameQueueing;
            this.globalDrawingSettings.PropertyChanged += globalDrawingSettings_PropertyChanged;
        }

        private void globalDrawingSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The changed property's name in e is ignored, so every change queues exactly one
            // frame.
            frameQueueing.QueueFrame();
        }
    }
}
