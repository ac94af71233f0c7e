/*
 * Mutable options for a notification: whether a don't-ask-again choice is offered and its value,
 * custom yes and no texts, and an image with its credit. Only ShowDontAskAgain is set by the
 * constructor.
 */
using System.Windows.Media;

namespace Daldarix.Common.Interfaces.UI
{
    public class NotificationOptions
    {
        public NotificationOptions(bool showDontAskAgain)
        {
            ShowDontAskAgain = showDontAskAgain;
        }

        public bool ShowDontAskAgain { get; set; }

        public bool DontAskAgainValue { get; set; }

        public string YesText { get; set; }

        public string NoText { get; set; }

        public ImageSource NotificationImage { get; set; }

        public string NotificationImageCredit { get; set; }
    }
}
