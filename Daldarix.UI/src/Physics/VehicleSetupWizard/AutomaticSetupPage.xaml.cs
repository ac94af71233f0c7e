/*
 * Wizard page where the user picks a direction and a set of wheels for automatic setup. Changes to
 * the wheel list or to the direction selection re-run the button logic and ask the parent wizard
 * to refresh its navigation. Apply is enabled only when both inputs are filled and the next-step
 * command can execute. Dispose removes the handlers added in the constructor.
 */
using Daldarix.Presentation.BasicControls.Wizard;
using System;
using System.Collections.Specialized;

namespace Daldarix.UI.Physics.VehicleSetupWizard
{
    /// <summary>
    /// Interaction logic for AutomaticSetupPage.xaml
    /// </summary>
    public partial class AutomaticSetupPage : WizardPage
    {
        public AutomaticSetupPage()
        {
            // The handlers are attached only after InitializeComponent, because the named list
            // view and combo box exist only from that point.
            InitializeComponent();

            ((INotifyCollectionChanged)this.WheelsPartSelectionListView.PART_ExtendedListView.Items).CollectionChanged += HandleChanged;
            this.DirectionLabeledComboBox.SelectionChanged += HandleChanged;
        }

        public override void UpdateButtons()
        {
            SetButtonStates(WizardButton.Back, true);
            // Apply is always visible but enabled only by IsNextAllowed, and the override below
            // can disable it further.
            SetButtonStates(WizardButton.Apply, true, IsNextAllowed());
            SetButtonStates(WizardButton.Cancel, false);
            SetButtonStates(WizardButton.Finish, true);
        }

        public override bool CanGoNext => IsNextAllowed();

        /// <summary>
        /// Detaches both handlers attached in the constructor, so the controls no longer call back
        /// into this page.
        /// </summary>
        public void Dispose()
        {
            ((INotifyCollectionChanged)this.WheelsPartSelectionListView.PART_ExtendedListView.Items).CollectionChanged -= HandleChanged;
            this.DirectionLabeledComboBox.SelectionChanged -= HandleChanged;
        }

        private void HandleChanged(object sender, EventArgs e)
        {
            // Changes made while the page is hidden are ignored. The buttons are recomputed anyway
            // when the page is shown through UpdateButtons.
            if (!IsVisible)
            {
                return;
            }
            UpdateButtons();
            ParentControl?.UpdateNavigationEnabledStates();
        }

        /// <summary>
        /// Checks that a direction is selected in the direction combo box
        /// and the wheels list has items before enabling the next button
        /// </summary>
        private bool IsNextAllowed()
        {
            return DirectionLabeledComboBox.SelectedItem != null && !WheelsPartSelectionListView.PART_ExtendedListView.Items.IsEmpty;
        }

        /// <summary>
        /// For Apply, the base result is narrowed by NextButtonCommand. With a direction and wheels
        /// chosen but CanExecute false, the button ends up disabled. If no command is set, the base
        /// state stands.
        /// </summary>
        protected override void SetButtonStates(WizardButton button, bool isVisible, bool isEnabled = true, string contentOverride = "")
        {
            base.SetButtonStates(button, isVisible, isEnabled);
            var buttonEntry = ParentControl?.GetButton(button);
            if (button.Equals(WizardButton.Apply))
            {
                if (NextButtonCommand == null) return;

                // Disabling first means the button stays off unless the command explicitly allows
                // execution.
                buttonEntry.IsEnabled = false;

                if (NextButtonCommand.CanExecute(null))
                {
                    buttonEntry.IsEnabled = isEnabled;
                }
            }
        }
    }
}
