/*
 * Attaches help topic ids to WPF elements and answers the Help command for every FrameworkElement.
 * The static constructor registers a class command binding, so the binding exists once the class
 * is first used, for example through SetTopicID or TopicIDProperty. Execute walks up the visual
 * tree from the command's original source to the nearest element with a topic set. It then builds
 * a help URL from the release year, the help language and the topic number, and opens it through
 * Windows Forms help.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Help;
using Daldarix.UI.Helpers;
using System.Windows.Forms;
using System.Windows.Media;
using System.Globalization;

namespace Daldarix.UI.Help
{
    public static class Help
    {

        private static readonly ILog Log = LogManager.GetLogger();

        public static readonly DependencyProperty TopicIDProperty =
        DependencyProperty.RegisterAttached("TopicID", typeof(TopicIds), typeof(Help),
            new PropertyMetadata(TopicIds.Null));

        static Help()
        {
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(ApplicationCommands.Help, Execute, CanExecute));
        }


        public static void SetTopicID(DependencyObject element, TopicIds value)
        {
            element.SetValue(TopicIDProperty, value);
        }

        private static TopicIds GetTopicID(DependencyObject element)
        {
            return (TopicIds)element.GetValue(TopicIDProperty);
        }


        private static void CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // Any FrameworkElement enables Help, even one with no topic, because Execute always
            // falls back to a default topic.
            if (sender is FrameworkElement)
                args.CanExecute = true;
        }

        private static void Execute(object sender, ExecutedRoutedEventArgs args)
        {
            // search up the tree for the first ancestor with Help.TopicID set.
            var sourceElement = args.OriginalSource as DependencyObject;
            var topicId = GetTopicID(sourceElement);

            while(topicId == TopicIds.Null && sourceElement != null)
            {
                // VisualTreeHelper.GetParent needs a visual, so the walk stops at a non-Visual
                // element and keeps the topic it has.
                if (sourceElement is Visual == false)
                    break;

                sourceElement = VisualTreeHelper.GetParent(sourceElement);
                if(sourceElement != null)
                {
                    topicId = GetTopicID(sourceElement);
                }
            }

            // An id of 1000, for example, is sent as NoTopicSpecified, while 1001 passes through
            // unchanged.
            if((int)topicId <= 1000)
            {
                topicId = TopicIds.NoTopicSpecified;
            }
            

            System.Windows.Forms.Help.ShowHelp(null, 
                string.Format(
                    "http://help.example/Help.aspx?V={0}&L={1}&P=10&I={2}",
                    Daldarix.Common.Base.Diagnostics.ProductVersionUtil.SolidworksReleaseYear,
                    LanguageSupportInfo.GetLanguageNameForHelp(CultureInfo.CurrentUICulture), 
                    (int)topicId));
        }

    }
}
