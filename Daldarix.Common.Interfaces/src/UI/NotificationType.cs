/*
 * Defines an immutable notification type that pairs a title with an icon, plus a fixed set of
 * shared instances. All the shared instances use the same title string and differ at most by icon.
 */
namespace Daldarix.Common.Interfaces.UI
{
    /// <summary>
    /// Title and icon are stored at construction and never change. Equality is not overridden, so
    /// two instances with the same values are still distinct objects.
    /// </summary>
    public class NotificationTypeBase : INotificationType
    {
        public NotificationTypeBase(string title, NotificationIcon icon)
        {
            this.title = title;
            this.icon = icon;
        }

        public string Title
        {
            get
            {
                return title;
            }
        }

        public NotificationIcon Icon
        {
            get
            {
                return icon;
            }
        }

        private readonly string title;
        private readonly NotificationIcon icon;
    }

    /// <summary>
    /// Each field is created once when the class is first used and is then shared by all callers.
    /// Several entries are identical in value: GenericError, AssetLoadingError, DrawingError,
    /// RenderingError and ConfigurationError all have the same title and the Error icon, so they
    /// can be told apart only by reference, not by Title or Icon.
    /// </summary>
    public static class NotificationTypes
    {
        public readonly static INotificationType GenericError = new NotificationTypeBase("HyperDrive", NotificationIcon.Error);

        public readonly static INotificationType GenericWarning = new NotificationTypeBase("HyperDrive", NotificationIcon.Warning);

        public readonly static INotificationType GenericInformation = new NotificationTypeBase("HyperDrive", NotificationIcon.Information);

        public readonly static INotificationType GenericQuestion = new NotificationTypeBase("HyperDrive", NotificationIcon.Question);

        public readonly static INotificationType AssetLoadingError = new NotificationTypeBase("HyperDrive", NotificationIcon.Error);

        public readonly static INotificationType AssetInformation = new NotificationTypeBase("HyperDrive", NotificationIcon.Information);

        public readonly static INotificationType AssetQuestion = new NotificationTypeBase("HyperDrive", NotificationIcon.Question);

        public readonly static INotificationType DrawingError = new NotificationTypeBase("HyperDrive", NotificationIcon.Error);

        public readonly static INotificationType RenderingError = new NotificationTypeBase("HyperDrive", NotificationIcon.Error);

        public readonly static INotificationType ConfigurationError = new NotificationTypeBase("HyperDrive", NotificationIcon.Error);

        public readonly static INotificationType QueueInformation = new NotificationTypeBase("HyperDrive", NotificationIcon.Queue);
    }
}
