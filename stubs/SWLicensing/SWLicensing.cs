// Stand-in for the CAD maker's SWLicensing library (native licensing back-end, not to be had): it holds no licence and refuses every checkout, activation and login.
using SWLicensingActivationEventLog;

namespace SWLicensing
{
    public class SWLicensing
    {
        private const int NoLicensingLibrary = -1;
        private const string NoLicensingLibraryMessage = "The licensing library is not installed on this machine.";

        public enum ActWizMode
        {
            ActWizMode_Activate,
            ActWizMode_Transfer
        }

        public enum ActWizExitCode
        {
            ActWizExitCode_Success,
            ActWizExitCode_Failure
        }

        public enum CheckOutInfo_e
        {
            CheckoutInfo_Sign
        }

        public enum HeartBeatAction_e
        {
            HeartBeatAction_None,
            HeartBeatAction_CloseApp
        }

        public enum HeartBeatMessage_e
        {
            HeartBeatMessage_None,
            HeartBeatMessage_Warning,
            HeartBeatMessage_Error
        }

        public SWLicensing(string licensingLibraryLocation)
        {
        }

        public bool Initialize(int productId, ref int errorId)
        {
            errorId = NoLicensingLibrary;
            return false;
        }

        public bool Terminate(ref int errorId)
        {
            errorId = 0;
            return true;
        }

        public void SetUserOverride(string userName)
        {
        }

        public bool IsNetworkLicense(ref int errorId)
        {
            errorId = NoLicensingLibrary;
            return false;
        }

        public bool CheckOut(int itemId, string version, ref int daysBeforeExpiry, ref string licenseString, ref int errorId, bool runActivationWizard)
        {
            errorId = NoLicensingLibrary;
            licenseString = NoLicensingLibraryMessage;
            return false;
        }

        public bool CheckIn(int itemId, ref int errorId)
        {
            errorId = NoLicensingLibrary;
            return false;
        }

        public bool GetSerialNumberEx(int productId, ref SWLicensingSerial serial)
        {
            return false;
        }

        public bool Get3DXPackageVersionLong(ref string packageVersion)
        {
            return false;
        }

        public ActWizExitCode RunActWiz(ActWizMode mode)
        {
            return ActWizExitCode.ActWizExitCode_Failure;
        }

        public ActWizExitCode RunActWizSilent(ActWizMode mode, string emailAddress, ref string errorMessage, ref Feature[] features)
        {
            errorMessage = NoLicensingLibraryMessage;
            features = null;
            return ActWizExitCode.ActWizExitCode_Failure;
        }

        public bool RunSwLmWiz()
        {
            return false;
        }

        public bool CheckForUpdates(ref int errorCode)
        {
            errorCode = NoLicensingLibrary;
            return false;
        }

        public bool CheckForUpdatesEx1(ref int errorCode)
        {
            errorCode = NoLicensingLibrary;
            return false;
        }

        public bool CheckForUpdatesEx2(ref int errorCode)
        {
            errorCode = NoLicensingLibrary;
            return false;
        }

        public bool OnlineIsEnabled()
        {
            return false;
        }

        public bool OnlineLogin(ref string errorMessage)
        {
            errorMessage = NoLicensingLibraryMessage;
            return false;
        }

        public bool OnlineLogoff(ref string errorMessage)
        {
            errorMessage = NoLicensingLibraryMessage;
            return false;
        }

        public bool OnlineIsOffline()
        {
            return false;
        }

        public bool OnlineToOffline(ref string errorMessage)
        {
            errorMessage = NoLicensingLibraryMessage;
            return false;
        }

        public bool OfflineToOnline(ref string errorMessage)
        {
            errorMessage = NoLicensingLibraryMessage;
            return false;
        }

        public bool OnlineHeartBeat(ref string errorMessage, ref HeartBeatMessage_e heartBeatMessage)
        {
            errorMessage = NoLicensingLibraryMessage;
            return false;
        }

        public void OnlineHeartBeatWarningShown()
        {
        }

        public void OnlineHeartBeatErrorShown()
        {
        }

        public bool HeartBeat(ref HeartBeatAction_e heartBeatAction)
        {
            return false;
        }

        public bool IsShowActivate()
        {
            return false;
        }

        public bool IsShowDeactivate()
        {
            return false;
        }

        public bool IsShowSNLManager()
        {
            return false;
        }

        public bool IsShowLogin()
        {
            return false;
        }

        public bool IsShowLogoff()
        {
            return false;
        }

        public bool IsShowTakeLicenseOffline()
        {
            return false;
        }

        public bool IsShowCheckForUpdates()
        {
            return false;
        }

        public bool IsShowCheckForUpdatesEx()
        {
            return false;
        }

        public bool Is3DX()
        {
            return false;
        }

        public bool Get3DXIsOffline()
        {
            return false;
        }

        public bool Get3DXIsPlatformOffline()
        {
            return false;
        }

        public int Get3DXOfflineDays()
        {
            return 0;
        }

        public int Get3DXOfflineDaysDefault()
        {
            return 0;
        }

        public void Switch3DXOffline(int days)
        {
        }

        public void Switch3DXOnline()
        {
        }

        public bool StartIEFClient(int productId)
        {
            return false;
        }

        public bool StartApp(int productId, string arguments)
        {
            return false;
        }

        public bool GetCheckOutInfoEx(int itemId, CheckOutInfo_e info, ref string value)
        {
            return false;
        }

        public bool SetApplicationMode(int productId)
        {
            return false;
        }
    }
}
