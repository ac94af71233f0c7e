/*
 * Exposes the Web API endpoints behind the configuration web page: reading, saving and resetting
 * settings, licence activation and release, status, help and localized texts, culture choice, and
 * the static pages and files the page loads. Host code must set the static IrayAdapter,
 * LicenseController, SharedAppSettings and RunningAsService fields before requests arrive; every
 * endpoint reads these shared fields, and most answer 500 while either adapter or controller is
 * still null. Settings go through VizBoostSettingsBridge and Settings.Default. After a change, the
 * static RefreshConfigTriggered or RefreshLicenseTriggered event tells subscribers to reload. File
 * requests end in ReadFile, which only opens paths that resolve inside the assembly's folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Diagnostics;
using System.Resources;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.VizBoost.Common.Config;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.EULAResources;
using Daldarix.LocalizationResources.BoostResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.OptionsResources;
using Daldarix.LocalizationResources.GettingStartedWelcomeResources;
using Daldarix.LocalizationResources.LicensingResources;
using Daldarix.LocalizationResources.MainResources;
using Daldarix.LocalizationResources.UICommandResources;
using Daldarix.VizBoost.Common.Interfaces;

namespace Daldarix.VizBoost.WebUi
{
    /// <summary>
    /// Web API controller whose instances are created per request, so all state that must outlive a
    /// request lives in static fields and events shared by every instance.
    /// </summary>
    public class ConfigurationController : ApiController
    {
        private static readonly ILog Log = LogManager.GetLogger();
        /// <summary>
        /// Shared lock that serializes PostConfiguration and ResetConfiguration, so two writers
        /// cannot interleave pushes, saves and refresh events on Settings.Default.
        /// </summary>
        private static readonly object syncObj = new object();

        /// <summary>
        /// Set by the hosting code; most endpoints answer 500 while it is null, and its status
        /// supplies the bridge port and the rendering state checked during saves.
        /// </summary>
        public static IBoostIrayAdapter IrayAdapter;

        /// <summary>
        /// Set by the hosting code; its AcquiredLicense being null or not decides whether endpoints
        /// answer 403, 409 or serve the licensing page.
        /// </summary>
        public static ISylerixLicenseController LicenseController = null;

        public static ISharedApplicationSettings SharedAppSettings;
        /// <summary>
        /// Chooses how PostConfiguration recovers from an initialization that never finishes:
        /// restart the service when true, end the process when false.
        /// </summary>
        public static bool RunningAsService;

        /// <summary>
        /// When false, settings changes are applied in memory but not persisted with
        /// Settings.Default.Save; culture changes in PostCultureChange are saved either way.
        /// </summary>
        public bool EnableSavingSettings { get; set; }

        /// <summary>
        /// Raised with a null sender and empty args after settings change, so subscribers must
        /// re-read settings themselves rather than expect data in the event.
        /// </summary>
        public static event EventHandler RefreshConfigTriggered;

        public static event EventHandler RefreshLicenseTriggered;
        /// <summary>
        /// Null-conditional invoke, so raising with no subscribers does nothing instead of
        /// throwing.
        /// </summary>
        protected static void OnRefreshConfigTriggered()
        {
            RefreshConfigTriggered?.Invoke(null, EventArgs.Empty);
        }

        protected static void OnRefreshLicenseTriggered()
        {
            RefreshLicenseTriggered?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Runs once per request before the action, so each new controller instance starts with
        /// saving enabled.
        /// </summary>
        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            EnableSavingSettings = true;

            base.Initialize(controllerContext);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }



        [HttpGet()]
        [Route("config")]
        public VizBoostSettingsSerializable GetConfiguration()
        {
            // Host setup is incomplete, so the request cannot be served and answers 500.
            if (LicenseController == null || IrayAdapter == null)
            {
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }

            // Settings are only handed out once a licence has been acquired; otherwise 403.
            if (LicenseController.AcquiredLicense == null)
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }

            try
            {
                // Builds a fresh serializable snapshot from the current settings on every call, so
                // the caller gets no reference to live state.
                var currentSettings = VizBoostSettingsBridge.InitializeFromVizBoostSettings();

                if (IrayAdapter != null)
                {
                    // The port comes from the running adapter's live status rather than from
                    // stored settings.
                    currentSettings.BridgePort = IrayAdapter.GetCurrentStatus().ListeningPort;
                }

                return currentSettings;
            }
            catch (Exception e)
            {
                Log.Error(e);
                // Logs the full exception and returns 500 with only the exception message as the
                // response body.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
            }
        }

        [HttpPost()]
        [Route("config")]
        public VizBoostSettingsSerializable PostConfiguration([FromBody]VizBoostSettingsSerializable set)
        {
            // Whole save runs under syncObj, including the possible 15 second wait below, so a
            // concurrent save or reset blocks for that long.
            lock (syncObj)
            {
                if (LicenseController == null || IrayAdapter == null)
                {
                    throw new HttpResponseException(HttpStatusCode.InternalServerError);
                }

                if (LicenseController.AcquiredLicense == null)
                {
                    throw new HttpResponseException(HttpStatusCode.Forbidden);
                }

                try
                {
                    // A false result from the bridge makes the action return null without saving
                    // or raising the refresh event.
                    if (VizBoostSettingsBridge.PushToVizBoostSettings(set) == false)
                    {
                        return null;
                    }

                    if (EnableSavingSettings)
                    {
                        Settings.Default.Save();
                    }

                    // normally the changes in preferences will naturally reset Iray, but in the case of the
                    // service being Initializing, we also need to forcefully restart iray to get to that point
                    if (IrayAdapter.GetCurrentStatus().RenderingState == "Initializing Service")
                    {
                        Log.Error("The User has requested a configuration change while the service is Initializing. Waiting 15 seconds...");
                        // Blocks this request thread for 15000 ms, then checks the state once
                        // more.
                        System.Threading.Thread.Sleep(15000);
                        if (IrayAdapter.GetCurrentStatus().RenderingState == "Initializing Service")
                        {
                            if (RunningAsService == true)
                            {
                                Log.Error("After 15 seconds, service is still Initializing. Assuming initialization is failing indefinitely. Forcefully restarting now.");
                                // Runs cmd.exe with net stop followed by net start for the named
                                // Windows service, and does not wait for it to finish before
                                // answering 503.
                                Process.Start("CMD.exe", "/C net stop \"SWVisualize.BoostService\"&net start \"SWVisualize.BoostService\"");
                            }
                            else
                            {
                                Log.Error("After 15 seconds, service is still Initializing. Assuming initialization is failing indefinitely. Since we are not running as service, exitting immediately.");
                                // Ends the process with exit code 1, so the 503 below is reached
                                // only on the service branch.
                                Environment.Exit(1);
                            }

                            throw new HttpResponseException(HttpStatusCode.ServiceUnavailable);
                        }
                        else
                        {
                            Log.Warn("After 15 seconds, service appears to have completed initialization. Continuing as if nothing ever happened.");
                        }

                    }

                    // Raised only after the push and save succeed, so subscribers always see the
                    // new values.
                    OnRefreshConfigTriggered();

                    // Reads the settings back after the push, so the reply shows the values
                    // actually stored, not simply the values posted.
                    return VizBoostSettingsBridge.InitializeFromVizBoostSettings();
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
                }
            }
        }

        [HttpPost()]
        [Route("reset")]
        public VizBoostSettingsSerializable ResetConfiguration()
        {
            // Unlike get and save, reset has no licence check, so it also works before a licence
            // has been acquired.
            lock (syncObj)
            {
                if (LicenseController == null || IrayAdapter == null)
                {
                    throw new HttpResponseException(HttpStatusCode.InternalServerError);
                }

                try
                {
                    // Reset restores defaults in memory; they are written to disk only when saving
                    // is enabled.
                    Settings.Default.Reset();
                    if (EnableSavingSettings)
                    {
                        Settings.Default.Save();
                    }

                    OnRefreshConfigTriggered();

                    return VizBoostSettingsBridge.InitializeFromVizBoostSettings();
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
                }
            }
        }

        [HttpPost()]
        [Route("license")]
        public async Task<HttpResponseMessage> PostLicenseEmail()
        {
            // Mirrors the other guards but returns the response object instead of throwing, since
            // the action returns an HttpResponseMessage.
            if (LicenseController == null || IrayAdapter == null)
            {
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }

            // A licence is already held, so activation is refused with 409 rather than repeated.
            if (LicenseController.AcquiredLicense != null)
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }

            try
            {
                LicenseProduct product = LicenseProduct.Boost;
                LicenseFlavor[] flavors = new LicenseFlavor[] { LicenseFlavor.Boost };
                bool keepServerRunning = true;

                // The raw request body is passed to silent activation; the && short-circuits, so
                // AcquireLicense runs only after activation succeeds, and both must be true for
                // 202.
                if (LicenseController.RunActivationSilent(await Request.Content.ReadAsStringAsync(), out _) && LicenseController.AcquireLicense(product, flavors, false, true, out keepServerRunning, "") == true)
                {
                    // Tells subscribers the licence changed, so they can switch away from the
                    // licensing view.
                    OnRefreshLicenseTriggered();

                    return new HttpResponseMessage(HttpStatusCode.Accepted);
                }
                
                // Either activation or acquisition returned false; that is reported as 403, not as
                // a server error.
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
            catch (Exception e)
            {
                Log.Error(e);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
            }
        }

        [HttpDelete()]
        [Route("license")]
        public async Task<HttpResponseMessage> DeleteLicense()
        {
            // Only the licence controller is needed here, so a missing IrayAdapter does not block
            // release.
            if (LicenseController == null )
            {
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }

            // With nothing to release the request is answered 400.
            if (LicenseController.AcquiredLicense == null)
            {
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

            try
            {
                // Deactivation must succeed first; the local licence is released only afterwards,
                // so a failed deactivation leaves the licence in place and answers 403.
                bool released = LicenseController.RunDeactivationSilent();

                if (released == true)
                {
                    LicenseController.ReleaseLicense();

                    //refresh Ui
                    OnRefreshLicenseTriggered();

                    return new HttpResponseMessage(HttpStatusCode.Accepted);
                }
                
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
            catch (Exception e)
            {
                Log.Error(e);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
            }
        }
        

        [HttpGet()]
        [Route("status")]
        public BoostIrayStatus GetStatus()
        {
            if (LicenseController == null || IrayAdapter == null)
            {
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }

            if (LicenseController.AcquiredLicense == null)
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }

            if (IrayAdapter == null)
            {
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }

            try
            {
                // Returns the adapter's status object as is, serialized by Web API.
                return IrayAdapter.GetCurrentStatus();
            }
            catch (Exception e)
            {
                Log.Error(e);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
            }
        }

        [HttpGet()]
        [Route("help")]
        public HelpInfo GetHelpInfo()
        {
            if (LicenseController == null || IrayAdapter == null)
            {
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }

            try
            {
                // Sets this thread's UI culture from the saved setting so the resource lookups
                // below return that language's text.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Default.UICulture);

                var helpInfo = new HelpInfo
                {
                    VersionString = ProductVersionUtil.ProductVersionDescription,
                    BuildNumber = ProductVersionUtil.ProductVersionDescription,
                    CopyRight = MainResource.ABT_Full_Copyright,
                    LicenseExpiration = LicenseController.AcquiredLicense.DaysBeforeExpiry != -1 ? DateTime.Now.AddDays(LicenseController.AcquiredLicense.DaysBeforeExpiry).ToString("D", Thread.CurrentThread.CurrentUICulture) : UICommandResource.AboutWindowController_Never_Expires_Text,
                    ProductName = "SOLIDWORKSⓇ Visualize Boost " + ProductVersionUtil.SolidworksReleaseYear + " " + ProductVersionUtil.ProductReleaseType,
                    EulaLink = "./eula.htm",
                    SerialNumber = LicenseController.AcquiredLicense.SerialNumber,
                    IsDeactivateLicenseVisible = LicenseController.AcquiredLicense.IsShowDeactivate
                };

                // Student edition wins when both edition flags are true, so at most one suffix is
                // appended.
                if (LicenseController.AcquiredLicense.IsStudentEdition)
                {
                    helpInfo.ProductName += " - Student Software";
                }
                else if (LicenseController.AcquiredLicense.IsEduEdition)
                {
                    helpInfo.ProductName += " - EDU Edition";
                }

                helpInfo.ProductWebSite = CommonResource.C_LandingPage;
                // Cultures missing from WebUrlLanguagesDict leave webLanguage null, which
                // string.Format writes as an empty string in the documentation link.
                WebUrlLanguagesDict.TryGetValue(new CultureInfo(Settings.Default.UICulture), out var webLanguage);
                helpInfo.OnlineDocumentationLink = string.Format("http://help.product.example/Help.aspx?V={0}&L={1}&P=10&I=1001", ProductVersionUtil.SolidworksReleaseYear, webLanguage);

                return helpInfo;
            }
            catch (Exception e)
            {
                Log.Error(e);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
            }
        }

        [HttpGet()]
        [Route("texts")]
        public ScreenLabels GetTexts()
        {
            // Labels are resolved in the saved UI culture, and this endpoint has no licence or
            // adapter guard, so it works before licensing.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Default.UICulture);
            // The privacy text holds a {0} placeholder where the hyperlink goes; splitting on it
            // gives the front text in index 0 and the back text in index 1, so the resource must
            // contain {0} exactly once.
            string[] splitText = BoostResource.BL_Privacy_Policy_Text.Split(new string[] { "{0}" }, StringSplitOptions.None);

            return new ScreenLabels
            {
                MenuItemStatus = BoostResource.MW_Status_TabHeader,
                MenuItemSetup = BoostResource.MW_Setup_TabHeader,
                MenuItemHelp = BoostResource.MW_Help_TabHeader,
                SaveConfiguration = BoostResource.MW_SaveConfiguration,
                ResetConfiguration = BoostResource.MW_ResetConfiguration,
                StatusRendering = BoostResource.MW_Rendering_Label,
                StatusConnection = BoostResource.MW_Connection_Label,
                StatusMode = BoostResource.MW_Mode_Label,
                StatusConnectedMachines = BoostResource.MW_ConnectionMachines_Label,
                ClusterAddressPort = BoostResource.MW_ClusterRemoteAddressPort_Label,
                ClusterName = BoostResource.MW_ClusterName_Label,
                NetworkingMode = BoostResource.MW_NetworkingMode_Label,
                NetworkingOptionNoNetworking = BoostResource.MW_NoNetworkingMode_Label,
                NetworkingOptionUdpMode = BoostResource.MW_UdpMode_Label_AsNonDefault,
                NetworkingOptionTcpMode = BoostResource.MW_TcpMode_Label,
                NetworkingOptionTcpModeWithDiscovery = BoostResource.MW_TcpModeWithDiscovery_Label_AsDefault,
                ClusterLocalInterfacePortLabel = BoostResource.MW_ClusterLocalInterfacePort_Label,
                LicensingButtonLabel = BoostResource.BL_SetLicenseEmailLabel_V3,
                LicensingButtonText = BoostResource.BL_SetLicenseEmailButton,
                LicensingStatusChecking = BoostResource.BL_SetLicenseStatusChecking,
                LicensingCheckFailed = BoostResource.BL_SetLicenseStatusFailed,
                LicensingStatusAlreadyLicensed = BoostResource.BL_SetLicenseStatusAlreadyLicensed,
                LicensingStatusUnexpectedResult = BoostResource.BL_SetLicenseStatusUnexpectedResult,
                LicensingSuccess = BoostResource.BL_SetLicenseSuccess,
                PrivacyPolicyFrontText = splitText[0],
                PrivacyPolicyHrefText = BoostResource.BL_Privacy_Policy_Hyper_Link,
                PrivacyPolicyHrefUrl = eula.BL_Privacy_Policy_Url,
                PrivacyPolicyBackText = splitText[1],
                LanguageLabel = OptionsResource.OW_Language_Label,
                NetworkModeDescriptionNone = BoostResource.MW_NetworkModeDescription_None,
                NetworkModeDescriptionUdp = BoostResource.MW_NetworkModeDescription_Udp_V2,
                NetworkModeDescriptionTcpWithDiscovery = BoostResource.MW_NetworkModeDescription_TcpWithDiscovery_V2,
                NetworkModeDescriptionTcpExplicit = BoostResource.MW_NetworkModeDescription_TcpExplicit_V2,
                ClusterDiscoveryAddress = BoostResource.MW_ClusterDiscoveryAddress,
                TcpExplicitHosts = BoostResource.MW_TcpExplicitHosts,
                TcpExplicitHostsLine2 = BoostResource.MW_TcpExplicitHosts_2,
                InvalidClusterRemoteAddress = BoostResource.MW_Toast_InvalidClusterRemoteAddress,
                IsInvalidHostAddress = BoostResource.MW_Toast_IsInvalidHostAddress,
                IsInvalidPortNumber = BoostResource.MW_Toast_IsInvalidPortNumber,
                ConfigurationSaved = BoostResource.MW_Toast_ConfigurationSaved_BoostWillReinitialize,
                ConfigurationSaveFailed = BoostResource.MW_Toast_ConfigurationSaveFailed,
                ConfigurationReset = BoostResource.MW_Toast_ConfigurationReset_BoostWillReinitialize,
                ConfigurationResetFailed = BoostResource.MW_Toast_ConfigurationResetFailed,
                VersionTextLabel = MainResource.ABT_Version,
                BuildNumberLabel = MainResource.ABT_Build_Number,
                SessionsLabel = BoostResource.MW_Sessions,
                ReleaseLicenseButton = BoostResource.BL_ReleaseLicenseButton,
                ReleasingLicense = BoostResource.BL_ReleasingLicense,
                ReleasingLicenseFailed = BoostResource.BL_ReleasingLicenseFailed,
                ReleasingLicenseSuccess = BoostResource.BL_ReleasingLicenseSuccess,
                LicenseExpirationLabel = BoostResource.MW_Expiration_Date_MenuItem.Replace("{0}", ""),
                SerialNumberLabel = LicensingResource.LAW_SerialNumber_Content,
                OnlineDocumentationLabel = GettingStartedWelcomeResource.WV_Online_Help,
                EULALabel = MainResource.ABT_Eula_Ellipsis,
                ProductWebsiteLabel = MainResource.ABT_Connect_Ellipsis,
                ConfigurationSaveWaitForReady = BoostResource.MW_PleaseWaitForReady,
                Connected = BoostResource.MW_SessionStatus_Connected,
                Closed = BoostResource.MW_SessionStatus_Closed,
                Pending = BoostResource.MW_SessionStatus_Pending,
                Connecting = BoostResource.MW_SessionStatus_Connecting
            };
        }

        #region language

        /// <summary>
        /// Maps each supported UI culture to the language name placed in the online documentation
        /// link; its keys are also the culture list offered by GetCulturesInfo.
        /// </summary>
        private Dictionary<CultureInfo, string> WebUrlLanguagesDict = new Dictionary<CultureInfo, string>()
        {
            { new CultureInfo("en-US"), "English" },
            { new CultureInfo("cs-CZ"), "Czech" },
            { new CultureInfo("es-ES"), "Spanish" },
            { new CultureInfo("fr-FR"), "French" },
            { new CultureInfo("it-IT"), "Italian" },
            { new CultureInfo("ja-JP"), "Japanese" },
            { new CultureInfo("ko-KR"), "Korean" },
            { new CultureInfo("pl-PL"), "Polish" },
            { new CultureInfo("ru-RU"), "Russian" },
            { new CultureInfo("tr-TR"), "Turkish" },
            { new CultureInfo("de-DE"), "German" },
            { new CultureInfo("zh-CN"), "Chinese-simplified" },
            { new CultureInfo("zh-TW"), "Chinese" },
            { new CultureInfo("pt-BR"), "Portuguese-brazilian" }
        };


        [HttpGet()]
        [Route("culture")]
        public CulturesInfo GetCulturesInfo()
        {

            // Cultures are sorted by name, for example cs-CZ before de-DE before en-US, and each
            // is sent with its native display name.
            CulturesInfo cultureInfo = new CulturesInfo()
            {
                AvailableCultures = WebUrlLanguagesDict.Keys
                                                        .ToList()
                                                        .OrderBy(x => x.Name)
                                                        .Select(x => new CulturesInfo.CultureEntry()
                                                        {
                                                            Name = x.Name,
                                                            NativeName = x.NativeName
                                                        }).ToArray(),

                CurrentCulture = Settings.Default.UICulture
            };

            return cultureInfo;
        }

        [HttpPost()]
        [Route("culture")]
        public async Task<HttpResponseMessage> PostCultureChange()
        {
            // The body is read as a raw culture name such as de-DE, not as JSON.
            string set = await Request.Content.ReadAsStringAsync();
            try
            {
                // Built only to check the name; an unknown name throws CultureNotFoundException
                // and answers 400, while any name the runtime recognizes is accepted, not only the
                // dictionary keys.
                new CultureInfo(set);
            }
            catch (CultureNotFoundException)
            {
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

            Settings.Default.UICulture = set;
            // Saved immediately, without checking EnableSavingSettings, and the new culture
            // applies to texts read on later requests.
            Settings.Default.Save();

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        #endregion

        [HttpGet()]
        [Route("config.html")]
        public HttpResponseMessage GetMainConfigHtml()
        {
            if (LicenseController == null || IrayAdapter == null)
            {
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }

            try
            {
                // Without a licence the same route serves the licensing page, so the page shown
                // follows licence state.
                if (LicenseController.AcquiredLicense == null)
                {
                    return ReadFile("licensing.html");
                }
                return ReadFile("config.html");
            }
            catch (Exception e)
            {
                Log.Error(e);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
            }
        }

        [HttpGet()]
        [Route("eula.htm")]
        public HttpResponseMessage GetEula()
        {
            Assembly localizationResourceAssembly = typeof(CommonResource).Assembly;
            // Looks up a culture-specific EULA file name from the eula resources in the
            // localization assembly.
            ResourceManager eulaResourceManager = new ResourceManager(typeof(eula).FullName, localizationResourceAssembly);
            string eulaFileName = eulaResourceManager.GetString("ReleaseEulaHtm", new CultureInfo(GetCulturesInfo().CurrentCulture));

            if (eulaFileName == null)
            {
                // Falls back to the default file name when the resources have no entry for this
                // culture.
                eulaFileName = "eula.htm";
            }

            string directory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (!string.IsNullOrEmpty(directory))
            {
                // Relative names resolve against the executing assembly's folder, not the process
                // working directory.
                eulaFileName = Path.Combine(directory, eulaFileName);
            }

            // Reads the file as text and re-encodes it as UTF-8 bytes before sending it as
            // text/html.
            var data = Encoding.UTF8.GetBytes(File.ReadAllText(eulaFileName));
            var result = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new ByteArrayContent(data)
            };

            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/html");
            return result;
        }

        [HttpGet()]
        [Route("{file}")]
        public HttpResponseMessage GetResourceFile(string file)
        {
            try
            {
                // Embedded resources are named with the assembly namespace prefix, so app.js is
                // looked up as Daldarix.VizBoost.WebUi.app.js.
                System.IO.Stream contentStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Daldarix.VizBoost.WebUi." + file);

                if (contentStream == null)
                {
                    // With no such embedded resource the licensing page is served; the requested
                    // file is read from disk only when that attempt returns 404.
                    var response = ReadFile("licensing.html");
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        response = ReadFile(file);
                    }

                    return response;
                }

                var result = new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StreamContent(contentStream)
                };
                // The content type is text/ plus the extension without its dot, so style.css gives
                // text/css; a name without an extension makes Substring throw, which is caught and
                // returned as 500.
                result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/" + Path.GetExtension(file).Substring(1));
                return result;
            }
            catch (Exception e)
            {
                Log.Error(e);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
            }
        }

        
        [HttpGet()]
        [Route("{dir}/{file}")]
        public HttpResponseMessage GetContent(string dir, string file)
        {
            // Two-segment route; the segments are joined and passed to ReadFile, which applies the
            // folder check.
            return ReadFile(Path.Combine(dir, file));
        }

        [HttpGet()]
        [Route("content/{dir}/{file}")]
        public HttpResponseMessage GetSubContent(string dir, string file)
        {
            // Three-segment route for files under the content folder, also checked by ReadFile.
            return ReadFile(Path.Combine("content", dir, file));
        }

        private HttpResponseMessage ReadFile(string file)
        {
            try
            {
                // Full path of the assembly's folder, used both to resolve the request and as the
                // required prefix.
                string baseDir = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                string file2 = Path.GetFullPath(Path.Combine(baseDir, file));
                // The trailing separator stops a sibling folder such as C:\app2 from passing a
                // plain C:\app prefix test.
                string basePrefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())
                    ? baseDir
                    : baseDir + Path.DirectorySeparatorChar;

                // Case-insensitive ordinal comparison, since Windows paths ignore case; anything
                // outside the folder is logged and answered 404.
                if (!file2.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Warn("Rejected http-requested file outside the application folder: '" + file + "'");
                    return new HttpResponseMessage(HttpStatusCode.NotFound);
                }

                var result = new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StreamContent(new FileStream(file2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                };
                result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/" + Path.GetExtension(file).Substring(1));
                return result;
            }
            catch (Exception e)
            {
                // Missing files, access errors and names without an extension all land here, are
                // logged as warnings and answered 500, not 404.
                Log.Warn("Failed to load http-requested file '" + file + "': " + e.ToString());
            }
            
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }
    }
}
