/*
 * Wizard page that shows the automatic-mode preview for wheels before the user confirms it. Each
 * time the buttons are refreshed, it asks the setup model for the preview if the model says one
 * can be made. Any failure in that step shows a generic error notification and closes the window.
 * Moving on is allowed only when the page's user control reports enough items.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Presentation.BasicControls.ListView;
using Daldarix.Presentation.BasicControls.Wizard;
using System.Windows;

namespace Daldarix.UI.Physics.VehicleSetupWizard
{
    /// <summary>
    /// Interaction logic for AutoConfirmWheelsPage.xaml
    /// </summary>
    public partial class AutoConfirmWheelsPage : WizardPage
    {
        private readonly IPhysicsVehicleSetupDataModel _vehicleSetupDataModel;
        private INotifications _notifications;

        public AutoConfirmWheelsPage(IPhysicsVehicleSetupDataModel vehicleSetupDataModel)
        {
            _vehicleSetupDataModel = vehicleSetupDataModel;
            // The model must be the concrete PhysicsVehicleSetupDataModel, because the
            // notification service is read from it. With any other implementation the cast gives
            // null and the next line throws.
            PhysicsVehicleSetupDataModel physicsVehicleSetupDataModel = this._vehicleSetupDataModel as PhysicsVehicleSetupDataModel;
            _notifications = physicsVehicleSetupDataModel.Notifications;
            InitializeComponent();
        }

        public override void UpdateButtons()
        {
            try
            {
                // The preview is fetched only when the model allows it, so the page can still show
                // its buttons when no preview is possible.
                if (_vehicleSetupDataModel.CanGetAutomaticModePreview())
                {
                    _vehicleSetupDataModel.GetAutomaticModePreview();
                }

                SetButtonStates(WizardButton.Back, true);
                SetButtonStates(WizardButton.Apply, true);
                SetButtonStates(WizardButton.Cancel, false);
                SetButtonStates(WizardButton.Finish, true);
            }
            catch (System.Exception)
            {
                // Any exception above, whether from the preview or from setting the buttons, is
                // reported through the notification service. The wizard window is then closed
                // instead of leaving a half-built page.
                _notifications.Show(ApplicationLayerResource.VehicleWizard_AutoConfirm_Fail_Message, NotificationButtons.OK, NotificationTypes.GenericError);
                GetWindow(this).Close();
            }
        }

        public override bool CanGoNext => IsNextAllowed();

        private bool IsNextAllowed()
        {
            // Delegates entirely to the user control's own item check, so the rules for
            // "sufficient" live there.
            return AutoConfirmWheelsPageUserControl.HasSufficientItems;
        }
    }
}
