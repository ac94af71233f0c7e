/*
 * Runs the options dialog's buttons. OK asks subscribers to verify the entered data and closes
 * with a true dialog result only if they approve, Cancel closes with false, and one more button
 * just forwards its click to whoever listens.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.UI.Options
{
    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow
    {
        public event EventHandler UseCurrentProjectAsDefaultClicked;

        /// <summary>
        /// Handlers must set DataVerified to true for OK to close the window; all handlers share
        /// one args object, so the value left after the last handler runs decides.
        /// </summary>
        public event EventHandler<OptionsWindowEventArgs> DataVerificationRequested;

        public OptionsWindow()
        {
            InitializeComponent();
        }

        public TextBlock ResolutionWarningTextBlock
        {
            get
            {
                return resolutionWarningTextBlock;
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataVerificationRequested != null)
            {
                // Starting at false means a subscriber that leaves the flag alone keeps the dialog
                // open.
                var eventArgs = new OptionsWindowEventArgs()
                {
                    DataVerified = false
                };

                DataVerificationRequested(this, eventArgs);

                if (!eventArgs.DataVerified)
                {
                    return;
                }
            }

            // Reached when there are no subscribers or verification passed, so with no subscribers
            // OK always closes.
            DialogResult = true;
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public class OptionsWindowEventArgs : EventArgs
        {
            public bool DataVerified { get; set; }
        }

        private void UseCurrentProject_Click(object sender, RoutedEventArgs e)
        {
            if (UseCurrentProjectAsDefaultClicked != null)
            {
                UseCurrentProjectAsDefaultClicked(this, EventArgs.Empty);
            }
        }

        private void OptionsWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            GeneralTab.Focus();
        }
    }
}
