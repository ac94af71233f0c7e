/*
 * Wizard page for setting up wheels by hand. It recomputes its buttons and the wizard's navigation
 * state whenever the wheel setup control raises CollectionChanged. Apply and moving to the next
 * page are allowed only while that control reports enough items.
 */
using Daldarix.Presentation.BasicControls.ListView;
using Daldarix.Presentation.BasicControls.Wizard;
using System;
using System.Windows;

namespace Daldarix.UI.Physics.VehicleSetupWizard
{
    /// <summary>
    /// Interaction logic for ManualWheelsSetupPage.xaml
    /// </summary>
    public partial class ManualWheelsSetupPage : WizardPage
    {
        public ManualWheelsSetupPage()
        {
            InitializeComponent();

            // Attached after InitializeComponent, since the control is created there. Dispose
            // removes it again.
            this.WheelsSetupGenericSetupUserControl.CollectionChanged += HandleChanged;
        }

        public override void UpdateButtons()
        {
            SetButtonStates(WizardButton.Back, true);
            // Apply stays visible, but it is enabled only while the setup control reports enough
            // items.
            SetButtonStates(WizardButton.Apply, true, IsNextAllowed());
            SetButtonStates(WizardButton.Cancel, false);
            SetButtonStates(WizardButton.Finish, true);
        }

        public override bool CanGoNext => IsNextAllowed();


        public void Dispose()
        {
            this.WheelsSetupGenericSetupUserControl.CollectionChanged -= HandleChanged;
        }

        private void HandleChanged(object sender, EventArgs e)
        {
            // Updates arriving while the page is not shown are skipped, because UpdateButtons runs
            // again once it becomes visible.
            if (!IsVisible)
            {
                return;
            }
            UpdateButtons();
            ParentControl?.UpdateNavigationEnabledStates();
        }

        /// <summary>
        ///  Checks that all wheel lists have items
        ///  before enabling the next button
        /// </summary>
        private bool IsNextAllowed()
        {
            return this.WheelsSetupGenericSetupUserControl.HasSufficientItems;
        }
    }
}
