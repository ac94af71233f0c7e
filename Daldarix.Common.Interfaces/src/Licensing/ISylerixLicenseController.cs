/*
 * Acquires a license for one product from a set of acceptable flavors, reporting success and
 * whether it is floating, then exposes it as AcquiredLicense until ReleaseLicense. Wizard and
 * silent methods handle activation and deactivation. The remaining calls cover login, logoff,
 * offline periods in days, update checks and 3DX state queries.
 */
namespace Daldarix.Common.Interfaces.Licensing
{
    using global::System.Collections.Generic;

    public interface ISylerixLicenseController
    {
        ILicense AcquiredLicense { get; }

        bool AcquireLicense(LicenseProduct product, IEnumerable<LicenseFlavor> productFlavors,
            bool supportOnlineLicensing, bool silent, out bool isFloating, string userName = "");

        void ReleaseLicense();
        
        bool RunActivationWizard();

        bool RunActivationSilent(string emailAddress, out IEnumerable<string> activatedFeatures);

        bool RunDeactivationWizard();

        bool RunDeactivationSilent();

        bool ShowSnlManager();

        void Login();

        void Logoff();

        void TakeLicenseOffline();

        bool CheckForUpdates();

        // used for an online license whose status has changed post activation.
        void UpdateAcquiredLicense();

        void SetWorkOffline(int days);

        void SetWorkOnline();

        bool Is3DX();

        bool Is3DxWorkOffline();

        int Get3DXOfflineDays();

        bool StartIEFClient(LicenseProduct product);

        int Get3DXOfflineDaysDefault();

        bool Is3DXPlatformOffline();
    }
}
