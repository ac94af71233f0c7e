/*
 * Code-behind for a modal options dialog where every button sets DialogResult and then closes, so
 * the caller reads the outcome from ShowDialog's return. Two flags tell a true result apart:
 * SaveAndClose is set only by the save-and-close button, and IsForQueuedRender only by the
 * send-to-queue button. Checking a tab's option points the window's help topic at that tab.
 */
using System.Windows;
using System.Windows.Input;
using Daldarix.UI.Help;
using Daldarix.Presentation.BasicControls;

namespace Daldarix.UI.Rendering
{
    public partial class RenderingOptionsWindow : WindowBase
    {
        /// <summary>
        /// Starts false and is set true only by the save-and-close handler, never reset, so callers
        /// should read it after ShowDialog returns true.
        /// </summary>
        private bool saveAndClose;
        public bool SaveAndClose { get { return saveAndClose; } }
        /// <summary>
        /// True only if sending the output directly to the queue.
        /// </summary>
        public bool IsForQueuedRender { get; set; }

        public RenderingOptionsWindow()
        {
            saveAndClose = false;
            InitializeComponent();
        }

        private void RenderButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        private void SaveAndCloseButton_Click(object sender, RoutedEventArgs e)
        {
            saveAndClose = true;
            DialogResult = true;
            Close();
        }
        private void RenderingOptionsWindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A mouse press anywhere gives keyboard focus to the sender, drawing it away from
            // whichever field was being edited.
            Keyboard.Focus(sender as IInputElement);
        }

        private void SnapshotChecked(object sender, RoutedEventArgs e)
        {
            Help.Help.SetTopicID(this, TopicIds.IDH_Output_Tools_Snapshot_Tab);
        }
        private void RenderChecked(object sender, RoutedEventArgs e)
        {
            Help.Help.SetTopicID(this, TopicIds.IDH_Output_Tools_Render_Tab);
        }
        private void AnimationChecked(object sender, RoutedEventArgs e)
        {
            Help.Help.SetTopicID(this, TopicIds.IDH_Output_Tools_Animation_Tab);
        }
        private void TurntableChecked(object sender, RoutedEventArgs e)
        {
            Help.Help.SetTopicID(this, TopicIds.IDH_Output_Tools_Turntable_Tab);
        }
        private void SunStudyChecked(object sender, RoutedEventArgs e)
        {
            Help.Help.SetTopicID(this, TopicIds.IDH_Output_Tools_SunStudy_Tab);
        }

        private void SendToQueue_Click(object sender, RoutedEventArgs e)
        {
            // Unlike SaveAndClose, this property has a public setter, so a caller may preset it.
            // This path forces it true before closing with a true result.
            IsForQueuedRender = true;
            DialogResult = true;
            Close();
        }
    }
}
