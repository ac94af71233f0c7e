/*
 * Holds one checked-out licence as a snapshot: product, flavor, days to expiry, network and trial
 * state, and the flags that decide which licensing commands a UI should offer. Values fixed at
 * checkout have private setters, and only the constructor sets them. The online, update and 3DX
 * values have public setters that raise PropertyChanged, so SylerixLicenseController can refresh
 * them in place after a login, logoff, offline switch or heartbeat, and bound views update. Serial
 * number and edition flags are not copied; they are read from the held serial object on each
 * access.
 */
using System.ComponentModel;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.Licensing;
using Swl = SWLicensing;

namespace Daldarix.Common.Licensing.LicensingSolidworks
{
    public class SylerixLicense : ILicense, INotifyPropertyChanged
    {
        /// <summary>
        /// Serial details from the licensing library. It may be null, so every property that reads
        /// it falls back to an empty string or false.
        /// </summary>
        private readonly Swl.SWLicensingSerial LicenseSerial;

        /// <summary>
        /// Backing fields for the properties whose setters raise PropertyChanged; nothing else in
        /// the class writes them.
        /// </summary>
        private bool _isShowLogin;
        private bool _isShowLogoff;
        private bool _isShowTakeLicenseOffline;
        private bool _onlineIsOffline;
        private bool _isShowCheckForUpdates;
        private bool _isShowCheckForUpdatesEx;
        private bool _is3DxWorks;
        private bool _is3DxWorkOffline;
        private bool _is3DxPlatformOffline;
        private string _packageVersion3DxWorks;

        public event PropertyChangedEventHandler PropertyChanged;



        /// <summary>
        /// Only stores its arguments. Each one goes through its property, so the notifying setters
        /// raise PropertyChanged during construction, before any handler can be attached.
        /// </summary>
        public SylerixLicense(
            LicenseProduct licenseProduct,
            LicenseFlavor licenseFlavor,
            Swl.SWLicensingSerial licenseSerial,
            int daysBeforeExpiry,
            bool isNetworkLicense,
            bool isTrialLicense,
            bool isShowActivate,
            bool isShowDeactivate,
            bool isShowSnlManager,
            bool isShowLogin,
            bool isShowLogoff,
            bool isShowTakeLicenseOffline,
            bool onlineIsOffline,
            bool isShowCheckForUpdates,
            bool isShowCheckForUpdatesEx,
            bool is3DxWorks,
            string packageVersion3DxWorks,
            bool is3DxWorkOffline,
            bool is3DxPlatformOffline)
        {
            LicenseProduct = licenseProduct;
            LicenseFlavor = licenseFlavor;
            LicenseSerial = licenseSerial;
            DaysBeforeExpiry = daysBeforeExpiry;
            IsNetworkLicense = isNetworkLicense;
            // SylerixLicenseController passes false here in both of its branches.
            IsTrialLicense = isTrialLicense;
            IsShowActivate = isShowActivate;
            IsShowDeactivate = isShowDeactivate;
            IsShowSnlManager = isShowSnlManager;
            IsShowLogin = isShowLogin;
            IsShowLogoff = isShowLogoff;
            IsShowTakeLicenseOffline = isShowTakeLicenseOffline;
            OnlineIsOffline = onlineIsOffline;
            IsShowCheckForUpdates = isShowCheckForUpdates;
            IsShowCheckForUpdatesEx = isShowCheckForUpdatesEx;
            Is3DxWorks = is3DxWorks;
            PackageVersion3DxWorks = packageVersion3DxWorks;
            Is3DxWorkOffline = is3DxWorkOffline;
            Is3DxPlatformOffline = is3DxPlatformOffline;
        }

        public LicenseProduct LicenseProduct { get; private set; }
        public LicenseFlavor LicenseFlavor { get; private set; }

        public int DaysBeforeExpiry { get; private set; }

        public bool IsNetworkLicense { get; private set; }

        public string SerialNumber
        {
            // A missing serial object yields an empty string rather than null, so callers need no
            // null check.
            get { return LicenseSerial?.SerialNumber ?? string.Empty; }
        }

        public bool IsStudentEdition
        {
            get { return LicenseSerial?.StudentEdition ?? false; }
        }

        public bool IsEduEdition
        {
            get
            {
                return LicenseSerial?.EducationEdition ?? false;
            }
        }

        public bool IsTrialLicense { get; private set; }

        public bool IsShowActivate { get; private set; }
        public bool IsShowDeactivate { get; private set; }
        public bool IsShowSnlManager { get; private set; }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// UpdateAcquiredLicense sets this one and five others on each call, and the heartbeat
        /// makes that call on every tick for 3DX licences, so listeners get those notifications
        /// each time.
        /// </summary>
        public bool IsShowLogin
        {
            get
            {
                return _isShowLogin;
            }
            set
            {
                _isShowLogin = value;
                PropertyChanged.RaisePropertyChanged(this, nameof(IsShowLogin));
            }
        }
            
        public bool IsShowLogoff
        {
            get
            {
                return _isShowLogoff;
            }
            set
            {
                _isShowLogoff = value;
                PropertyChanged.RaisePropertyChanged(this, nameof(IsShowLogoff));
            }
        }

        public bool IsShowTakeLicenseOffline
        {
            get
            {
                return _isShowTakeLicenseOffline;
            }
            set
            {
                _isShowTakeLicenseOffline = value;
                PropertyChanged.RaisePropertyChanged(this, nameof(IsShowTakeLicenseOffline));
            }
        }
            
        /// <summary>
        /// True while an online licence has been taken offline. TakeLicenseOffline in the
        /// controller reads the library's own state, not this copy, to choose the switch direction.
        /// </summary>
        public bool OnlineIsOffline
        {
            get
            {
                return _onlineIsOffline;
            }
            set
            {
                _onlineIsOffline = value;
                PropertyChanged.RaisePropertyChanged(this, nameof(OnlineIsOffline));
            }
        }

        /// <summary>
        /// Unlike the login and offline flags, UpdateAcquiredLicense never rewrites this or
        /// IsShowCheckForUpdatesEx. They keep the value passed at checkout, which is false whenever
        /// online licensing was not requested.
        /// </summary>
        public bool IsShowCheckForUpdates
        {
            get
            {
                return _isShowCheckForUpdates;
            }
            set
            {
                _isShowCheckForUpdates = value;
                PropertyChanged.RaisePropertyChanged(this, nameof(IsShowCheckForUpdates));
            }

        }

        public bool IsShowCheckForUpdatesEx
        {
            get
            {
                return _isShowCheckForUpdatesEx;
            }
            set
            {
                _isShowCheckForUpdatesEx = value;
                PropertyChanged.RaisePropertyChanged(this, nameof(IsShowCheckForUpdatesEx));
            }
        }

        /// <summary>
        /// Decides which branch the controller's heartbeat takes. It is set at checkout, and the
        /// controller does not refresh it afterwards.
        /// </summary>
        public bool Is3DxWorks
        {
            get
            {
                return _is3DxWorks;
            }
            set
            {
                _is3DxWorks = value;
                PropertyChanged.RaisePropertyChanged(this, nameof(Is3DxWorks));
            }
        }

        public bool Is3DxWorkOffline
        {
            get
            {
                return _is3DxWorkOffline;
            }
            set
            {
                _is3DxWorkOffline = value;
                PropertyChanged.RaisePropertyChanged(this, nameof(Is3DxWorkOffline));
            }
        }

        public bool Is3DxPlatformOffline
        {
            get
            {
                return _is3DxPlatformOffline;
            }
            set
            {
                _is3DxPlatformOffline = value;
                PropertyChanged.RaisePropertyChanged(this, nameof(Is3DxPlatformOffline));
            }
        }


        /// <summary>
        /// The controller starts this as an empty string and keeps it that way unless the library
        /// call writes a value.
        /// </summary>
        public string PackageVersion3DxWorks
        {
            get
            {
                return _packageVersion3DxWorks;
            }
            set
            {
                _packageVersion3DxWorks = value;
                PropertyChanged.RaisePropertyChanged(this, nameof(PackageVersion3DxWorks));
            }
        }
    }
}
