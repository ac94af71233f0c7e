/*
 * Drives the licensing library through the life of one licence. AcquireLicense initialises the
 * library for a product, checks out the first working flavor and wraps the result in a
 * SylerixLicense exposed as AcquiredLicense. ReleaseLicense checks the licence in, terminates the
 * library and builds a fresh library object. Only one licence can be held at a time. When online
 * licensing is requested, a one-minute DispatcherTimer heartbeat keeps the session alive and may
 * shut the application down, while login, logoff and offline commands refresh AcquiredLicense's
 * flags through UpdateAcquiredLicense. The remaining methods pass single calls straight to the
 * library and log or return their results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.UI;
using Swl = SWLicensing;

namespace Daldarix.Common.Licensing.LicensingSolidworks
{
    public class SylerixLicenseController : ISylerixLicenseController
    {
        private const string LicensingLibSubdir = ".";

        private static readonly ILog Log = LogManager.GetLogger();

        private readonly INotifications _notifications;
        /// <summary>
        /// Replaced by CreateSwLicensingInternal on construction and at the end of each
        /// ReleaseLicense that finds a licence. A failed AcquireLicense leaves the same object in
        /// place.
        /// </summary>
        private Swl.SWLicensing swLicensing;
        /// <summary>
        /// Remembered from the last AcquireLicense call, even a failed one. Login, Logoff,
        /// TakeLicenseOffline, UpdateAcquiredLicense and the heartbeat do nothing while it is
        /// false, and ReleaseLicense uses it to know that a timer exists.
        /// </summary>
        private bool _supportOnlineLicensing;
        /// <summary>
        /// Created only on the online branch of AcquireLicense, with a new one made on each online
        /// acquire. ReleaseLicense stops it.
        /// </summary>
        private DispatcherTimer _heartBeatTimer;


        public SylerixLicenseController(INotifications notifications)
        {
            _notifications = notifications;
            CreateSwLicensingInternal();
        }

        public ILicense AcquiredLicense { get; private set; }

        public bool AcquireLicense(
            LicenseProduct product,
            IEnumerable<LicenseFlavor> productFlavors,
            bool supportOnlineLicensing,
            bool silent,
            out bool isFloating,
            string userName = "")
        {
            // Throws rather than returning false, so a caller must call ReleaseLicense before
            // acquiring again.
            if (AcquiredLicense != null)
            {
                throw new InvalidOperationException(string.Format("A license is already checked out! (Flavor={0})", AcquiredLicense.LicenseFlavor));
            }

            _supportOnlineLicensing = supportOnlineLicensing;
            // isFloating gets a value before the try block, so the out parameter is assigned on
            // every return, including the catch.
            isFloating = false;

            try
            {
                var productId = SylerixLicenseIdHelper.ToProductId(product);
                Log.DebugFormat("Initializing SYLERIX licensing for product ID {0}...", productId);

                // init
                var errorId = 0;
                // Initialize must succeed before any other library call. On failure nothing else
                // is tried and AcquiredLicense stays null.
                if (!swLicensing.Initialize(productId, ref errorId))
                {
                    Log.ErrorFormat("Could not initialize SYLERIX licensing! errorId={0}", errorId);
                    return false;
                }

                // Only null skips the override; the default empty name is still passed to
                // SetUserOverride.
                if (userName != null)
                {
                    swLicensing.SetUserOverride(userName);
                }

                // check to see if it's floating
                isFloating = swLicensing.IsNetworkLicense(ref errorId);
                // A nonzero errorId discards the answer, and the method fails before trying any
                // checkout.
                if (errorId != 0)
                {
                    Log.WarnFormat("Error trying to determine if it's a network license! errorId={0}", errorId);
                    return false;
                }

                // check out a license! let's test each of the possible flavors to see which one is valid
                var productItemIds = productFlavors.Select(SylerixLicenseIdHelper.ToItemId).ToList();

                int acquiredItemId;
                int daysBeforeExpiry;
                if (!TryCheckoutBestItem(productItemIds, silent, out acquiredItemId, out daysBeforeExpiry, out errorId))
                {
                    Log.Warn("Couldn't check out any features for the installed license!");
                    return false;
                }

                // get the serial number
                Swl.SWLicensingSerial serialInfo = null;
                // A missing serial is logged but not fatal. serialInfo may stay null, and
                // SylerixLicense then reports an empty serial number and false edition flags.
                if (!swLicensing.GetSerialNumberEx(productId, ref serialInfo))
                {
                    Log.WarnFormat("Error trying to read serial number from acquired license!");
                }

                // get 3DX package version (not present in all versions)
                var pkgVersion = string.Empty;
                // The result is ignored; pkgVersion stays empty unless the call writes a value.
                swLicensing.Get3DXPackageVersionLong(ref pkgVersion);

                // The two branches differ in only two ways: the six login, logoff, offline and
                // update flags, which are read from the library here and forced to false
                // otherwise, and the heartbeat timer.
                if (_supportOnlineLicensing)
                {
                    AcquiredLicense = new SylerixLicense(
                        product,
                        SylerixLicenseIdHelper.FromItemId(acquiredItemId),
                        serialInfo,
                        daysBeforeExpiry, isFloating, false,
                        swLicensing.IsShowActivate(),
                        swLicensing.IsShowDeactivate(),
                        swLicensing.IsShowSNLManager(),
                        swLicensing.IsShowLogin(),
                        swLicensing.IsShowLogoff(),
                        swLicensing.IsShowTakeLicenseOffline(),
                        swLicensing.OnlineIsOffline(),
                        swLicensing.IsShowCheckForUpdates(),
                        swLicensing.IsShowCheckForUpdatesEx(),
                        swLicensing.Is3DX(),
                        pkgVersion,
                        swLicensing.Get3DXIsOffline(),
                        swLicensing.Get3DXIsPlatformOffline());

                    // Application.Current must exist here. Binding the timer to its dispatcher
                    // runs HeartBeatTick on the UI thread, where ShutdownApplication and the
                    // notification calls are made. Background priority lets each tick wait behind
                    // pending UI work.
                    _heartBeatTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);
                    _heartBeatTimer.Interval = TimeSpan.FromMinutes(1);
                    _heartBeatTimer.Tick += HeartBeatTick;
                    _heartBeatTimer.Start();
                }
                else
                {
                    AcquiredLicense = new SylerixLicense(
                        product,
                        SylerixLicenseIdHelper.FromItemId(acquiredItemId),
                        serialInfo,
                        daysBeforeExpiry,
                        isFloating,
                        false,
                        swLicensing.IsShowActivate(),
                        swLicensing.IsShowDeactivate(),
                        swLicensing.IsShowSNLManager(),
                        false, false, false, false, false, false, // these are all offline
                        swLicensing.Is3DX(),
                        pkgVersion,
                        swLicensing.Get3DXIsOffline(),
                        swLicensing.Get3DXIsPlatformOffline());
                }

                return true;
            }
            catch (AccessViolationException ave)
            {
                Log.Error("Error trying to use SYLERIX licensing library!", ave);
                return false;
            }
        }

        /// <summary>
        /// Order matters here. The flavor is read from AcquiredLicense before it is cleared, the
        /// timer is stopped so no tick sees a null licence, and the library object is replaced
        /// after Terminate so the next AcquireLicense starts on a fresh one. Failures of CheckIn or
        /// Terminate are only logged, and the release still completes.
        /// </summary>
        public void ReleaseLicense()
        {
            if (AcquiredLicense == null)
            {
                Log.Warn("No license checked out; not returning anything.");
                return;
            }

            // check the license back in
            var itemId = SylerixLicenseIdHelper.ToItemId(AcquiredLicense.LicenseFlavor);
            var errorId = 0;
            if (!swLicensing.CheckIn(itemId, ref errorId))
            {
                Log.ErrorFormat("Failed to check in license for item ID {0}; errorId={1}", itemId, errorId);
            }
            else
            {
                Log.DebugFormat("Checked in license for item ID {0}", itemId);
            }

            if (_supportOnlineLicensing)
            {
                _heartBeatTimer.Stop();
            }

            AcquiredLicense = null;

            // terminate sylerix
            if (!swLicensing.Terminate(ref errorId))
            {
                Log.ErrorFormat("Failed to shut down SYLERIX licensing; errorId={0}", errorId);
            }

            // recreate the SWL object
            CreateSwLicensingInternal();
        }

        public bool RunActivationWizard()
        {
            Log.Debug("Running SYLERIX Activation wizard (activate)...");
            var result = swLicensing.RunActWiz(Swl.SWLicensing.ActWizMode.ActWizMode_Activate);
            Log.Debug("SYLERIX Activation wizard result: " + result);

            return result == Swl.SWLicensing.ActWizExitCode.ActWizExitCode_Success;
        }

        /// <summary>
        /// On success, the out list holds one line per feature in the form name; Expiration: x;
        /// MaintenanceEndDate: y. On any failure it is an empty sequence.
        /// </summary>
        public bool RunActivationSilent(string emailAddress, out IEnumerable<string> activatedFeatures)
        {
            var errorMessage = string.Empty;
            SWLicensingActivationEventLog.Feature[] features = null;
            activatedFeatures = Enumerable.Empty<string>();

            Log.Debug("Running activation wizard in silent mode (activate)...");
            var actWizResult = swLicensing.RunActWizSilent(Swl.SWLicensing.ActWizMode.ActWizMode_Activate, emailAddress, ref errorMessage, ref features);
            Log.Debug("Activation wizard reported: " + actWizResult);

            if (actWizResult == Swl.SWLicensing.ActWizExitCode.ActWizExitCode_Failure)
            {
                Log.Error("Error message: " + errorMessage);
            }

            // Only a zero exit code with a non-null feature array counts as success. A failure
            // code is logged above and also returns false here.
            if (actWizResult != 0 || features == null)
            {
                return false;
            }

            // ToList fixes the formatted strings once, so the logging loop and the caller see the
            // same list instead of re-running the projection.
            activatedFeatures = features.Select(f => string.Format("{0}; Expiration: {1}; MaintenanceEndDate: {2}", f.Name, f.Expiration, f.MainteanceEndDate)).ToList();
            foreach (var feature in activatedFeatures)
            {
                Log.Debug("Activated feature: " + feature);
            }

            return true;
        }

        public bool RunDeactivationWizard()
        {
            Log.Debug("Running SYLERIX Activation wizard (deactivate)...");
            var result = swLicensing.RunActWiz(Swl.SWLicensing.ActWizMode.ActWizMode_Transfer);
            Log.Debug("Activation Wizard reported: " + result);

            return result == Swl.SWLicensing.ActWizExitCode.ActWizExitCode_Success;
        }

        /// <summary>
        /// Runs the transfer mode with no email address. The features the library reports back are
        /// not used; only the exit code decides the result.
        /// </summary>
        public bool RunDeactivationSilent()
        {
            var errorMessage = string.Empty;
            SWLicensingActivationEventLog.Feature[] deactivatedFeatures = null;

            Log.Debug("Running SYLERIX Activation wizard in silent mode (deactivate)...");
            var result = swLicensing.RunActWizSilent(Swl.SWLicensing.ActWizMode.ActWizMode_Transfer, string.Empty, ref errorMessage, ref deactivatedFeatures);
            Log.Debug("Activation Wizard reported: " + result);
            if (result == Swl.SWLicensing.ActWizExitCode.ActWizExitCode_Failure)
            {
                Log.Error("Error message: " + errorMessage);
            }

            return result == Swl.SWLicensing.ActWizExitCode.ActWizExitCode_Success;
        }

        public bool ShowSnlManager()
        {
            Log.Debug("Running Show SolidNetWork License Manager...");
            var result = swLicensing.RunSwLmWiz();
            Log.Debug("SolidNetWork Manager returned: " + result);

            return result;
        }

        /// <summary>
        /// The three update checks differ only in the library call they make. The error code is
        /// logged but not returned, so callers see just the bool.
        /// </summary>
        public bool CheckForUpdates()
        {
            Log.Debug("Running Check For Updates...");
            var errorCode = 0;
            var result = swLicensing.CheckForUpdates(ref errorCode);
            Log.Debug("Check For Updates returned: " + result + "(error code: " + errorCode + ")");

            return result;
        }

        public bool CheckForUpdatesEx1()
        {
            Log.Debug("Running Check For Updates Ex1...");
            var errorCode = 0;
            var result = swLicensing.CheckForUpdatesEx1(ref errorCode);
            Log.Debug("Check For Updates Ex1 returned: " + result + "(error code: " + errorCode + ")");

            return result;
        }

        public bool CheckForUpdatesEx2()
        {
            Log.Debug("Running Check For Updates Ex2...");
            var errorCode = 0;
            var result = swLicensing.CheckForUpdatesEx2(ref errorCode);
            Log.Debug("Check For Updates Ex2 returned: " + result + "(error code: " + errorCode + ")");

            return result;
        }

        /// <summary>
        /// A failed login is shown to the user, but the flags are refreshed either way, so the UI
        /// reflects whatever state the library is now in.
        /// </summary>
        public void Login()
        {
            if (!_supportOnlineLicensing)
            {
                return;
            }

            var errorMessage = "";
            if (!swLicensing.OnlineLogin(ref errorMessage))
            {
                NotifyUser(errorMessage);
            }

            UpdateAcquiredLicense();
        }

        public void Logoff()
        {
            if (!_supportOnlineLicensing)
            {
                return;
            }

            var errorMessage = "";
            var isLogoffSuccesfull = swLicensing.OnlineLogoff(ref errorMessage);

            // Flags are refreshed before a possible shutdown. A successful logoff closes the whole
            // application; a failed one only shows the message.
            UpdateAcquiredLicense();

            if (isLogoffSuccesfull)
            {
                ShutdownApplication();
            }
            else
            {
                NotifyUser(errorMessage);
            }
        }

        /// <summary>
        /// Sends the day count straight to the library; SetWorkOffline makes the same call.
        /// </summary>
        public void SetOfflineDays(int days)
        {
            swLicensing.Switch3DXOffline(days);
        }

        public void TakeLicenseOffline()
        {
            if (!_supportOnlineLicensing)
            {
                return;
            }

            var errorMessage = "";
            // Toggles the offline state. The library's current state, not the cached
            // AcquiredLicense flag, decides whether to go back online or offline.
            if (swLicensing.OnlineIsOffline())
            {
                if (!swLicensing.OfflineToOnline(ref errorMessage))
                {
                    NotifyUser(errorMessage);
                }
            }
            else
            {
                if (!swLicensing.OnlineToOffline(ref errorMessage))
                {
                    NotifyUser(errorMessage);
                }
            }

            UpdateAcquiredLicense();
        }

        public void SetWorkOffline(int days)
        {
            swLicensing.Switch3DXOffline(days);
        }

        public void SetWorkOnline()
        {
            swLicensing.Switch3DXOnline();
        }

        public bool Is3DX()
        {
            return swLicensing.Is3DX();
        }

        public int Get3DXOfflineDays()
        {
            return swLicensing.Get3DXOfflineDays();
        }

        public int Get3DXOfflineDaysDefault()
        {
            return swLicensing.Get3DXOfflineDaysDefault();
        }

        public bool Is3DxWorkOffline()
        {
            return swLicensing.Get3DXIsOffline();
        }

        public bool Is3DXPlatformOffline()
        {
            return swLicensing.Get3DXIsPlatformOffline();
        }

        /// <summary>
        /// Rewrites the six flags that login, logoff, offline switches and heartbeats can change;
        /// the rest of the licence keeps its checkout values. Each assignment raises
        /// PropertyChanged on the SylerixLicense held here. Does nothing when online licensing is
        /// off or no licence is held.
        /// </summary>
        public void UpdateAcquiredLicense()
        {
            if (!_supportOnlineLicensing)
            {
                return;
            }

            if (AcquiredLicense == null)
            {
                return;
            }

            AcquiredLicense.IsShowLogin = swLicensing.IsShowLogin();
            AcquiredLicense.IsShowLogoff = swLicensing.IsShowLogoff();
            AcquiredLicense.IsShowTakeLicenseOffline = swLicensing.IsShowTakeLicenseOffline();
            AcquiredLicense.OnlineIsOffline = swLicensing.OnlineIsOffline();
            AcquiredLicense.Is3DxWorkOffline = swLicensing.Get3DXIsOffline();
            AcquiredLicense.Is3DxPlatformOffline = swLicensing.Get3DXIsPlatformOffline();
        }

        public bool StartIEFClient(LicenseProduct product)
        {
            return swLicensing.StartIEFClient(SylerixLicenseIdHelper.ToProductId(product));
        }

        public bool StartApp(LicenseProduct product, string args)
        {
            return swLicensing.StartApp(SylerixLicenseIdHelper.ToProductId(product), args);
        }

        public string GetCheckOutInfoSign(LicenseFlavor productFlavor)
        {
            var signature = string.Empty;
            // Returns whatever the library leaves in signature, which starts as an empty string;
            // the call's bool result plays no part.
            swLicensing.GetCheckOutInfoEx(SylerixLicenseIdHelper.ToItemId(productFlavor), Swl.SWLicensing.CheckOutInfo_e.CheckoutInfo_Sign, ref signature);
            return signature;
        }

        public bool SetApplicationMode(LicenseProduct product)
        {
            return swLicensing.SetApplicationMode(SylerixLicenseIdHelper.ToProductId(product));
        }

        private void CreateSwLicensingInternal()
        {
            // create the SWL thingy
            var licLibLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), LicensingLibSubdir);
            swLicensing = new Swl.SWLicensing(licLibLocation);
        }

        /// <summary>
        /// Makes up to three passes over itemIds. The first pass is a normal checkout of each item.
        /// Then, unless the licence is a network one, it runs either a second pass passing true for
        /// CheckOut's last argument when the library reports online licensing enabled, or, when not
        /// silent, the activation wizard followed by another normal pass. A silent call on a
        /// licence without online licensing gets only the first pass. acquiredItemId stays -1
        /// unless a checkout succeeds.
        /// </summary>
        private bool TryCheckoutBestItem(IEnumerable<int> itemIds, bool silent, out int acquiredItemId, out int daysBeforeExpiry, out int errorId)
        {
            daysBeforeExpiry = -1;
            acquiredItemId = -1;
            errorId = 0;

            // try normal checkout first with all of the item flavors in the list
            foreach (var itemId in itemIds)
            {
                if (TryCheckoutItem(itemId, false, ref acquiredItemId, ref daysBeforeExpiry, ref errorId))
                {
                    return true;
                }
            }

            // is a network license? stop now since we can't activate a floating license
            if (swLicensing.IsNetworkLicense(ref errorId))
            {
                return false;
            }

            // online license where we had an error?  let's try online checkout now
            if (swLicensing.OnlineIsEnabled())
            {
                foreach (var itemId in itemIds)
                {
                    if (TryCheckoutItem(itemId, true, ref acquiredItemId, ref daysBeforeExpiry, ref errorId))
                    {
                        return true;
                    }
                }
            }
            // run the activation wizard since it gave us the error code
            else if (!silent)
            {
                // A wizard that does not report success ends the search without a retry.
                if (!RunActivationWizard())
                {
                    return false;
                }

                // try again with each item flavor in the list after activation wizard was run
                foreach (var itemId in itemIds)
                {
                    if (TryCheckoutItem(itemId, false, ref acquiredItemId, ref daysBeforeExpiry, ref errorId))
                    {
                        return true;
                    }
                }
            }
            // something is fairly wrong if we're down here, which means we can't check out any licenses
            return false;
        }

        /// <summary>
        /// Wraps one CheckOut call. The locals receive the library's outputs, so the caller's
        /// errorId changes only under the rule below.
        /// </summary>
        private bool TryCheckoutItem(int itemId, bool runActivationWizard, ref int acquiredItemId, ref int daysBeforeExpiry, ref int errorId)
        {
            Log.DebugFormat("Trying to check out license for item {0}...", itemId);
            var locErrorId = 0;
            var locLicStr = string.Empty;

            if (swLicensing.CheckOut(itemId, string.Empty, ref daysBeforeExpiry, ref locLicStr, ref locErrorId, runActivationWizard))
            {
                acquiredItemId = itemId;
                errorId = locErrorId;
                Log.InfoFormat("Successfully checked out license for item {0}. Days before expiry: {1}", itemId, daysBeforeExpiry);
                return true;
            }

            // cancel isn't actually an error
            if (errorId == 0 || locErrorId != 74)
            {
                errorId = locErrorId;
            }

            Log.DebugFormat("Failed to checkout a license for item {0}. errorId={1}; errorString={2}", itemId, errorId, locLicStr);
            return false;
        }

        /// <summary>
        /// Does nothing unless online licensing was requested. For a 3DX licence it sends a
        /// heartbeat on each tick and refreshes the flags. Otherwise it sends the online heartbeat
        /// and acts only when that call returns true: it shows a warning, or for an error shows it
        /// and closes the application. The library is told which message was shown after NotifyUser
        /// returns.
        /// </summary>
        private void HeartBeatTick(object sender, EventArgs e)
        {
            if (!_supportOnlineLicensing)
            {
                return;
            }

            if (AcquiredLicense.Is3DxWorks)
            {
                // Stopping before the work and starting again afterwards restarts the one-minute
                // interval from the end of this tick, so a slow heartbeat does not shorten the gap
                // to the next one.
                _heartBeatTimer.Stop();

                var heartBeatAction = Swl.SWLicensing.HeartBeatAction_e.HeartBeatAction_None;
                if (swLicensing.HeartBeat(ref heartBeatAction) && heartBeatAction == Swl.SWLicensing.HeartBeatAction_e.HeartBeatAction_CloseApp)
                {
                    ShutdownApplication();
                }

                UpdateAcquiredLicense();

                _heartBeatTimer.Start();
            }
            else
            {
                var errorMessage = string.Empty;
                var heartBeatMessage = Swl.SWLicensing.HeartBeatMessage_e.HeartBeatMessage_None;
                if (swLicensing.OnlineHeartBeat(ref errorMessage, ref heartBeatMessage))
                {
                    _heartBeatTimer.Stop();

                    if (heartBeatMessage == Swl.SWLicensing.HeartBeatMessage_e.HeartBeatMessage_Warning)
                    {
                        NotifyUser(errorMessage);
                        swLicensing.OnlineHeartBeatWarningShown();
                    }
                    else if (heartBeatMessage == Swl.SWLicensing.HeartBeatMessage_e.HeartBeatMessage_Error)
                    {
                        NotifyUser(errorMessage);
                        swLicensing.OnlineHeartBeatErrorShown();
                        ShutdownApplication();
                    }

                    _heartBeatTimer.Start();
                }
            }
        }

        private void ShutdownApplication()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// A null notifications service is tolerated; the message is then only logged.
        /// </summary>
        private void NotifyUser(string message)
        {
            _notifications?.ShowException(ExceptionNotificationTypes.Licensing, message);
            Log.Info(message);
        }
    }
}
