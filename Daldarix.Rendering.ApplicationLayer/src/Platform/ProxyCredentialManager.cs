/*
 * Finds the proxy between this machine and the passport server and gets a user name and password
 * for it, from the Windows Credential Manager or from the Windows credential dialog. The passport
 * address is read from a per-user registry value and resolved through the system proxy settings.
 * InitializeProxyCredential records the resulting proxy in ProxyUri and loads any generic
 * credential stored under the proxy host name. GetProxyUsername and GetProxyPassword run this
 * lookup lazily and cache the result in two static fields shared by all callers.
 * PromptForWindowsCredentials refills that cache, writeCredToCredManager stores a credential, and
 * Reset deletes it and clears the cache.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using Daldarix.Common.Base.Diagnostics;
using Microsoft.Win32;

namespace Daldarix.Rendering.ApplicationLayer.Platform
{
    public class ProxyCredentialManager
    {
        /// <summary>
        /// Marshalled to the native credential dialog's info structure, so the field order must
        /// match it, and cbSize has to be set to the marshalled size before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] 
        public struct CREDUI_INFO 
        { 
            public int cbSize; 
            public IntPtr hwndParent;
            public string pszMessageText; 
            public string pszCaptionText; 
            public IntPtr hbmBanner;
        };

        /// <summary>
        /// The sequential layout mirrors the native credential record that CredRead returns and
        /// CredWrite accepts, so fields must not be reordered or removed. credentialBlob points to
        /// credentialBlobSize bytes of secret, which this class treats as UTF-16 text.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CREDENTIAL
        {
            public int flags;
            public int type;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string targetName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME lastWritten;
            public int credentialBlobSize;
            public IntPtr credentialBlob;
            public int persist;
            public int attributeCount;
            public IntPtr credAttribute;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string targetAlias;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string userName;
        }

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "CredReadW", CharSet = CharSet.Unicode)]
        private static extern bool CredRead(string target, CRED_TYPE type, int reservedFlag, out IntPtr credentialPtr);

        /// <summary>
        /// Set only by InitializeProxyCredential and never cleared. PlatformWSCalls.SendRequest
        /// reads it, and PromptForWindowsCredentials uses its Host, so it must be set before
        /// prompting.
        /// </summary>
        public static Uri ProxyUri { get; private set; }

        [DllImport("Advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredWrite([In] ref CREDENTIAL userCredential, [In] UInt32 flags);

        [DllImport("Advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredDelete(string target, CRED_TYPE type, int reservedFlag);

        [DllImport("ole32.dll")]
        public static extern void CoTaskMemFree(IntPtr ptr);

        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        private static extern CredUIReturnCodes CredUIPromptForWindowsCredentials(ref CREDUI_INFO pUiInfo, int dwAuthError, ref UInt32 pulAuthPackage, IntPtr pvInAuthBuffer, UInt32 ulInAuthBufferSize, out IntPtr ppvOutAuthBuffer, out UInt32 pulOutAuthBufferSize, ref bool pfSave, PromptForWindowsCredentialsFlags dwFlags);

        /// <summary>
        /// Win32 error codes the prompt can return. Only NO_ERROR counts as success below, so
        /// cancelling (1223) leaves the cache unchanged.
        /// </summary>
        public enum CredUIReturnCodes
        {
            NO_ERROR = 0,
            ERROR_CANCELLED = 1223,
            ERROR_NO_SUCH_LOGON_SESSION = 1312,
            ERROR_NOT_FOUND = 1168,
            ERROR_INVALID_ACCOUNT_NAME = 1315,
            ERROR_INSUFFICIENT_BUFFER = 122,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_INVALID_FLAGS = 1004,
        }

        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        private static extern bool CredUnPackAuthenticationBuffer(Int32 dwFlags, IntPtr pAuthBuffer, UInt32 cbAuthBuffer, StringBuilder pszUserName, ref Int32 pcchMaxUserName, StringBuilder pszDomainName, ref Int32 pcchMaxDomainame, StringBuilder pszPassword, ref Int32 pcchMaxPassword);

        private enum CREDUI_FLAGS
        {
            INCORRECT_PASSWORD = 0x1,
            DO_NOT_PERSIST = 0x2,
            REQUEST_ADMINISTRATOR = 0x4,
            EXCLUDE_CERTIFICATES = 0x8,
            REQUIRE_CERTIFICATE = 0x10,
            SHOW_SAVE_CHECK_BOX = 0x40,
            ALWAYS_SHOW_UI = 0x80,
            REQUIRE_SMARTCARD = 0x100,
            PASSWORD_ONLY_OK = 0x200,
            VALIDATE_USERNAME = 0x400,
            COMPLETE_USERNAME = 0x800,
            PERSIST = 0x1000,
            SERVER_CREDENTIAL = 0x4000,
            EXPECT_CONFIRMATION = 0x20000,
            GENERIC_CREDENTIALS = 0x40000,
            USERNAME_TARGET_CREDENTIALS = 0x80000,
            KEEP_USERNAME = 0x100000,
        }

        enum PromptForWindowsCredentialsFlags
        {
            CREDUIWIN_GENERIC				= 0x00000001,	// Show "generic credentials" text above username/password in UI
            CREDUIWIN_CHECKBOX				= 0x00000002,	// Show checkbox that if enabled results in CREDUIWIN_SAVE being returned
            CREDUIWIN_AUTHPACKAGE_ONLY		= 0x00000010,	// take into effect authError code, package pointed to by authPackage
            CREDUIWIN_IN_CRED_ONLY			= 0x00000020,	// only use credentials passed in via InAuthBuffer
            CREDUIWIN_ENUMERATE_ADMINS		= 0x00000100,	// populate combobox with admin users (outlook profile creation)
            CREDUIWIN_ENUMERATE_CURRENT_USER= 0x00000200,	// preselect current process user, only valid with CREDUIWIN_GENERIC
            CREDUIWIN_SECURE_PROMPT			= 0x00001000,	// use a credman secure prompt dialog	
            CREDUIWIN_PACK_32_WOW			= 0x10000000	// internal
        }
        private enum CRED_PERSIST : uint
        {
            PERSIST_SESSION = 1,
            PERSIST_LOCAL_MACHINE = 2,
            PERSIST_ENTERPRISE = 3
        }

        public enum CRED_TYPE : int
        {
            GENERIC = 1,
            DOMAIN_PASSWORD = 2,
            DOMAIN_CERTIFICATE = 3,
            DOMAIN_VISIBLE_PASSWORD = 4,
            MAXIMUM = 5
        }
        
        /// <summary>
        /// Shared cache for the current proxy credential. Null means it has never been loaded and
        /// Reset sets empty strings, and either state makes the getters run the lookup again.
        /// </summary>
        private static string _proxyUserName;
        private static string _proxyPassword;

        /// <summary>
        /// Shows the dialog with the proxy host in its message, using the generic-credential layout
        /// with a save check box. It returns true, and updates both outputs and the cache, only
        /// when the dialog succeeds and its buffer unpacks; otherwise both outputs stay null. The
        /// state of the save box and the domain part are both discarded, so storing the answer
        /// needs a separate call to writeCredToCredManager.
        /// </summary>
        public static bool PromptForWindowsCredentials(string exeName, out string user, out string password)
        {
            user = null;
            password = null;
            CREDUI_INFO proxyCreditUIInfo = new CREDUI_INFO();
            proxyCreditUIInfo.pszCaptionText = exeName + ".exe";
            proxyCreditUIInfo.pszMessageText = @"The server " + ProxyUri.Host + " is asking for your user name and password.";
            proxyCreditUIInfo.cbSize = Marshal.SizeOf(proxyCreditUIInfo);
            uint pulAuthPackage = 0;
            IntPtr outCredBuffer = new IntPtr();
            uint outCredSize = 0;
            bool outSaved = false;

            CredUIReturnCodes returnCode = CredUIPromptForWindowsCredentials(ref proxyCreditUIInfo,
                                                         0,
                                                         ref pulAuthPackage,
                                                         IntPtr.Zero,
                                                         0,
                                                         out outCredBuffer,
                                                         out outCredSize,
                                                         ref outSaved,
                                                         PromptForWindowsCredentialsFlags.CREDUIWIN_GENERIC | PromptForWindowsCredentialsFlags.CREDUIWIN_CHECKBOX);

            // Each buffer holds 100 characters, and the matching max counts pass that capacity to
            // the unpack call. Longer values make the unpack fail, and the method then returns
            // false.
            var usernameBuf = new StringBuilder(100);
            var passwordBuf = new StringBuilder(100);
            var domainBuf = new StringBuilder(100);

            int maxUserName = 100;
            int maxDomain = 100;
            int maxPassword = 100;
            if (returnCode == CredUIReturnCodes.NO_ERROR && CredUnPackAuthenticationBuffer(0, outCredBuffer, outCredSize, usernameBuf, ref maxUserName, domainBuf, ref maxDomain, passwordBuf, ref maxPassword))
            {
                CoTaskMemFree(outCredBuffer);
                _proxyUserName = user = usernameBuf.ToString();
                _proxyPassword = password = passwordBuf.ToString();
                return true;                                                 
            }

            return false;
        }

        /// <summary>
        /// Stores a generic credential, persisted on the local machine under target, which replaces
        /// any credential with the same target. InitializeProxyCredential reads credentials back by
        /// proxy host name, so target must be that host for later lookups to find it. The blob size
        /// is the UTF-16 byte count of the password, for example 6 for a three-character password,
        /// and it excludes the terminating null that StringToCoTaskMemUni writes. A failed write
        /// throws Win32Exception with the last error.
        /// </summary>
        public static void writeCredToCredManager(string target, string userName, string password)
        {
            CREDENTIAL cred = new CREDENTIAL();
            cred.targetName = target;
            cred.type = (int) CRED_TYPE.GENERIC;
            cred.userName = userName;
            cred.attributeCount = 0;
            cred.persist = (int) CRED_PERSIST.PERSIST_LOCAL_MACHINE;
            byte[] bpassword = Encoding.Unicode.GetBytes(password);
            cred.credentialBlobSize = bpassword.Length;
            cred.credentialBlob = Marshal.StringToCoTaskMemUni(password);

            if (! CredWrite(ref cred, 0))
            {
                Exception ex = new Win32Exception(Marshal.GetLastWin32Error());
                throw ex;
            }
        }

        /// <summary>
        /// Asks the system proxy settings which proxy HttpWebRequest would use for the passport
        /// URL. If the returned address text contains the passport URL itself, the request goes
        /// direct and null is returned. Otherwise the proxy address is returned.
        /// </summary>
        public static Uri GetProxyUri(string iPassportUrl)
        {
            Uri proxyUri = null;

            HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(iPassportUrl);
            Uri proxyInUse = myHttpWebRequest.Proxy.GetProxy(myHttpWebRequest.RequestUri);

            if (proxyInUse.ToString().IndexOf(iPassportUrl) < 0) {
                proxyUri = proxyInUse;
            }

            return proxyUri;
        }

        /// <summary>
        /// Runs the lookup only while the cached name is null or empty, and ignores a proxy with an
        /// empty host. If nothing is stored for the proxy host, the name stays null and every call
        /// repeats the registry and proxy lookup.
        /// </summary>
        public static string GetProxyUsername()
        {
            if (string.IsNullOrEmpty(_proxyUserName))
            {
                string passportUrl = GetPassportUrl();
                Uri proxyUri = string.IsNullOrEmpty(passportUrl) ? null : GetProxyUri(passportUrl);
                if (proxyUri!=null && proxyUri.Host.Length>0)
                    InitializeProxyCredential(proxyUri);
            }
            return _proxyUserName;
        }

        /// <summary>
        /// Same lazy lookup as GetProxyUsername but keyed on the password cache, so calling one of
        /// the two may also fill the other.
        /// </summary>
        public static string GetProxyPassword()
        {
            if (string.IsNullOrEmpty(_proxyPassword))
            {
                string passportUrl = GetPassportUrl();
                Uri proxyUri = string.IsNullOrEmpty(passportUrl) ? null : GetProxyUri(passportUrl);
                if (proxyUri!=null && proxyUri.Host.Length>0)
                    InitializeProxyCredential(proxyUri);
            }
            return _proxyPassword;
        }

        /// <summary>
        /// Records the proxy even when no stored credential exists, so ProxyUri can be set while
        /// the cache stays empty, and a null argument does nothing. The stored blob is decoded as
        /// UTF-16, which matches how writeCredToCredManager encodes it.
        /// </summary>
        public static void InitializeProxyCredential(Uri iProxyUri)
        {
            if (iProxyUri!=null)
            {
                ProxyUri = iProxyUri;
                IntPtr pCred;
                if (CredRead(iProxyUri.Host, CRED_TYPE.GENERIC, 0, out pCred))
                {
                    CREDENTIAL cred = (CREDENTIAL)Marshal.PtrToStructure(pCred, typeof(CREDENTIAL));
                    byte[] password = new byte[cred.credentialBlobSize];
                    Marshal.Copy(cred.credentialBlob, password, 0, cred.credentialBlobSize);
                    _proxyPassword = Encoding.Unicode.GetString(password);
                    _proxyUserName = cred.userName;
                }

                if (!pCred.Equals(IntPtr.Zero))
                {
                    Marshal.DestroyStructure(pCred, typeof(IntPtr));
                    pCred = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Deletes the stored credential for the current proxy host and empties the cache, so the
        /// next getter call looks it up again, and ProxyUri is kept. Without a recorded proxy
        /// nothing happens, and a failed delete is ignored.
        /// </summary>
        public static void Reset()
        {
            if (ProxyUri != null)
            {
                CredDelete(ProxyUri.Host, CRED_TYPE.GENERIC, 0);
                _proxyUserName = string.Empty;
                _proxyPassword = string.Empty;
            }
        }

        /// <summary>
        /// Returns true only for a 200 status. Other success codes such as 204 return false, and so
        /// does any WebException, which covers connection failures and error statuses. Setting the
        /// proxy credentials calls the getters, which may trigger the lazy proxy lookup.
        /// </summary>
        public static Boolean isWebSiteIsAvailable(string url) {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            if (httpWebRequest.Proxy!=null) {
                httpWebRequest.Proxy.Credentials = new NetworkCredential(GetProxyUsername(), GetProxyPassword());
            }

            try
            {
                using (HttpWebResponse resp = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    return resp.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing value yields an empty string, which makes the getters skip proxy detection.
        /// </summary>
        private static string GetPassportUrl() {
            var value = getValueFromHKCU("Software\\Dassault Systemes\\SolidWorksPDM\\Servers\\3DEXPERIENCE", "PassportURL");
            return (value != null) ? (string)value : string.Empty;
        }

        /// <summary>
        /// Returns null when the key is absent or has no values, or when reading throws; exceptions
        /// of every type are swallowed.
        /// </summary>
        private static object getValueFromHKCU(string subKey, string keyName) {
            object value = null;
            try
            {
                using (RegistryKey objKeys = Registry.CurrentUser.OpenSubKey(subKey))
                {
                    if (objKeys != null && objKeys.ValueCount > 0)
                    {
                        value = objKeys.GetValue(keyName);
                    }
                }
            }
            catch
            {
                // ignore if no key found.
            }
            return value;
        }
    }
}
