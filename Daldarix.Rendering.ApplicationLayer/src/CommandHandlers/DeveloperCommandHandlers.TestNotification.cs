/*
 * Handles the developer test-notification command by showing a fixed informational notification
 * with one button through the context's notification service.
 */
using System.Windows.Input;
using Daldarix.Common.Interfaces.UI;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    partial class DeveloperCommandHandlers
    {
        private void DoTestNotification(object sender, ExecutedRoutedEventArgs e)
        {
            context.Get<INotifications>().Show("Test Notification", NotificationButtons.Ok, NotificationTypes.GenericInformation);
        }
    }
}
