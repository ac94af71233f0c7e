using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.DrawingResources;
using Daldarix.LorbeTra.Drawing.Events;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Manage
{
    /// <summary>
    /// Asks the user before the load pass gives up drawing quality to fit the video memory, and
    /// tells the user when nothing more can be given up.
    /// </summary>
    public class OutOfVideoMemoryPrompter
    {
        private readonly INotifications notifications;

        public OutOfVideoMemoryPrompter(ILoadPass loadPass, INotifications notifications)
        {
            this.notifications = notifications;
            loadPass.OutOfVideoMemoryEvent += LoadPass_OutOfVideoMemoryEvent;
        }

        private void LoadPass_OutOfVideoMemoryEvent(object sender, OutOfVideoMemoryEventArgs eventArgs)
        {
            if (eventArgs.CompletelyOutOfVram)
            {
                notifications.Show(DrawingResource.OutOfVideoMemoryPrompter_Unable_to_reduce_video_memory_NotificationText,
                    NotificationButtons.OK, NotificationTypes.DrawingError);
            }
            else if (eventArgs.LastAttemptBeforeVramConstraints)
            {
                NotificationResult result = notifications.Show(DrawingResource.OutOfVideoMemoryPrompter_Reduce_Video_Memory_Usage_NotificationText,
                    NotificationButtons.YesNo, NotificationTypes.GenericQuestion);
                eventArgs.AllowAttemptToFlushVram = result == NotificationResult.Yes;
            }
        }
    }
}
