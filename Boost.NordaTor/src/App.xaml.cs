using System.Windows;
using Boost.NordaTor.Interfaces;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.LocalizationResources.LicensingResources;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Boost.NordaTor
{
    /// <summary>
    /// Starts Boost NordaTor: builds its application context, checks out the Boost licence and
    /// shows the main window. Building the controller builds the hub manager, which launches the
    /// hub as coordinator or node.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var context = ContextManager.CreateStandaloneManager().PromoteDefault<IBoostNordaTorApplicationContext>();
            var productSettings = context.BoostProductSettings;
            var licenseController = context.SylerixLicenseController;
            if (!licenseController.AcquireLicense(LicenseProduct.Boost, new[] { LicenseFlavor.Boost }, true, false, out _, ""))
            {
                MessageBox.Show(LicensingResource.MA_Failed_to_obtain_license_Message, productSettings.SkuSettings.ProductSkuFullName, MessageBoxButton.OK, MessageBoxImage.Hand);
                Shutdown();
                return;
            }

            productSettings.SetAcquiredLicense(licenseController.AcquiredLicense);
            context.BoostNordaTorController.ShowWindow();
        }
    }
}
