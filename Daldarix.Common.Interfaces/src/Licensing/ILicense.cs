/*
 * Describes an acquired license: its product and flavor, trial, network, student and education
 * status, the days left before expiry and the serial number. It also holds flags that decide which
 * activation, deactivation, online, update and 3DX commands are shown. The two enums name the
 * products and flavors that ISylerixLicenseController asks for when acquiring a license.
 */
namespace Daldarix.Common.Interfaces.Licensing
{
    using global::System.ComponentModel;

    public enum LicenseFlavor
    {
        VizStandard,
        VizProfessional,
        Boost,
        Elite,
        Generic
    }

    public enum LicenseProduct
    {
        Visualize,
        Boost,
        BimShare
    }

    /// <summary>
    /// The online and 3DX flags are settable, while the license facts are read-only; as an
    /// INotifyPropertyChanged it can announce changes to any of them.
    /// </summary>
    public interface ILicense : INotifyPropertyChanged
    {
        LicenseProduct LicenseProduct { get; }

        LicenseFlavor LicenseFlavor { get; }

        bool IsTrialLicense { get; }

        int DaysBeforeExpiry { get; }

        bool IsNetworkLicense { get; }

        string SerialNumber { get; }

        bool IsStudentEdition { get; }

        bool IsEduEdition { get; }

        //For Deactivation
        bool IsShowActivate { get; }

        //For Deactivation
        bool IsShowDeactivate { get; }

        // For SNL Manager and Online/offline
        bool IsShowSnlManager { get; }
        // For Online
        bool IsShowLogin{ get; set; }
        // For Online
        bool IsShowLogoff { get; set; }
        // For Online
        bool IsShowTakeLicenseOffline{ get; set; }
        // For Online
        bool OnlineIsOffline { get; set; }
        // For Online
        bool IsShowCheckForUpdates{ get; set; }
        bool Is3DxWorks { get; set; }
        // 3DX specific property
        bool Is3DxWorkOffline { get; set; }
        bool Is3DxPlatformOffline { get; set; }
        string PackageVersion3DxWorks { get; set; }
    } 
}
