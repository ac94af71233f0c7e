/*
 * Collects warning texts grouped by category, ignoring repeats within a category, and shows them
 * all in one notification. DisplayWarnings builds a text in which each category name is followed
 * by its warnings, indented by a tab, and then a blank line. It then clears the store and passes
 * the text as details to INotifications. WarningsCount counts categories, not individual warnings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.UI;

namespace Daldarix.Presentation.BasicControls.UserWarnings
{
    public class UserWarningsManager : IUserWarnings
    {
        private readonly INotifications notifications;
        
        private readonly Dictionary<string, HashSet<string>> categoryToWarningsDictionary = new Dictionary<string, HashSet<string>>();

        public int WarningsCount
        {
            get
            {
                return categoryToWarningsDictionary.Count;
            }
        }
        
        public bool ContainsWarnings
        {
            get
            {
                return categoryToWarningsDictionary.Any();
            }
        }

        public UserWarningsManager(INotifications notifications)
        {
            this.notifications = notifications;
        }
        
        public void AddWarning(string categoryName, string warning)
        {
            if (!categoryToWarningsDictionary.ContainsKey(categoryName))
            {
                categoryToWarningsDictionary.Add(categoryName, new HashSet<string>());
            }

            if (!categoryToWarningsDictionary[categoryName].Contains(warning))
            {
                categoryToWarningsDictionary[categoryName].Add(warning);
            }
        }

        public IList<string> GetWarnings(string categoryName)
        {
            var warnings = new List<string>();

            if (categoryToWarningsDictionary.ContainsKey(categoryName))
            {
                // Copies into a new list, so callers cannot change the stored set; an unknown
                // category gives an empty list.
                warnings.AddRange(categoryToWarningsDictionary[categoryName]);
            }

            return warnings;
        }

        public void DisplayWarnings(string initialMessage)
        {
            var messageToDisplay = new StringBuilder();
            // Category order and warning order follow Dictionary and HashSet enumeration, which is
            // not guaranteed to match insertion order.
            foreach (string categoryName in categoryToWarningsDictionary.Keys)
            {
                messageToDisplay.AppendLine($"{categoryName}:");
                foreach (string warning in categoryToWarningsDictionary[categoryName])
                {
                    messageToDisplay.AppendLine("\t" + warning);
                }
                messageToDisplay.AppendLine();
            }

            // The text is already built, so the store can be emptied first; the next
            // DisplayWarnings reports only warnings added after this call.
            Reset();
            notifications.ShowWithDetails(initialMessage, messageToDisplay.ToString(), NotificationButtons.OK, NotificationTypes.GenericWarning);
        }

        public void Reset()
        {
            categoryToWarningsDictionary.Clear();
        }
    }
}
