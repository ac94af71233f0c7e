using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Presentation.BasicControls.Wizard;

namespace Daldarix.UI.Physics.VehicleSetupWizard
{
    /// <summary>
    /// Sets up a model as a vehicle. Its data context is the set-up view model, whose part lists the
    /// pages show and whose commands the pages run.
    /// </summary>
    public partial class VehicleSetupWizard : WizardWindow
    {
        public VehicleSetupWizard()
        {
            InitializeComponent();
        }

        public bool DoNotShowWelcomeScreenAgain { get; set; }

        public IPhysicsVehicleSetupDataModel PhysicsVehicleSetupDataModel { get; set; }

        /// <summary>
        /// Automatic set-up: the wheel parts and the direction, then the wheels found from them,
        /// then the callipers, applied at the end. Manual set-up: the four wheels, checked on Next,
        /// then the callipers, applied at the end.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            WizardPage[] order;
            if (PhysicsVehicleSetupDataModel?.SetupType == SetupMode.Manual)
            {
                var wheels = new ManualWheelsSetupPage();
                var calipers = new ManualCalipersSetupPage();
                BindCommand(wheels, WizardPage.NextButtonCommandProperty, "ManualModeWheelSetupNextButtonCommand");
                BindCommand(calipers, WizardPage.ApplyButtonCommandProperty, "ManualSetupApplyButtonCommand");
                order = new WizardPage[] { wheels, calipers };
            }
            else
            {
                var automatic = new AutomaticSetupPage();
                automatic.DirectionLabeledComboBox.ItemsSource = Enum.GetValues(typeof(VehicleBuilderOrientation));
                var wheels = new AutoConfirmWheelsPage(PhysicsVehicleSetupDataModel);
                var calipers = new AutoConfirmCalipersPage();
                BindCommand(calipers, WizardPage.ApplyButtonCommandProperty, "AutomaticSetupApplyButtonCommand");
                order = new WizardPage[] { automatic, wheels, calipers };
            }

            for (int i = 0; i < order.Length; i++)
            {
                order[i].PreviousPage = i > 0 ? order[i - 1] : null;
                order[i].NextPage = i < order.Length - 1 ? order[i + 1] : null;
            }

            Configure(WizardPanel, new HashSet<WizardPage>(order), order[0]);
        }

        private static void BindCommand(WizardPage page, DependencyProperty property, string commandName)
        {
            page.SetBinding(property, new Binding(commandName));
        }
    }
}
