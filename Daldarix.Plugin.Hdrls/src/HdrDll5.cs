/*
 * Bridges a native light-studio library found through HDRLS_HOME_V5, using the same message and
 * callback protocol as the v4 wrapper. The static constructor loads the DLL and binds the message
 * function once per process, and every instance shares them. Each instance registers its own
 * callback, shows the window and names the host renderer. Visibility, licensing and the project
 * XML are cached in nullable fields rather than polled; a null means the value must be re-read.
 * The callback and setters keep those caches current. SetBackgroundImage tries to edit the cached
 * project XML before falling back to a direct background message.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Xml;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;

namespace Daldarix.Plugin.Hdrls
{
    internal class HdrDll5 : DispatcherObject, IHdrDll
    {
        private delegate eDllReturn HDRLS_DLLFunc(eDllMsg msg, long param1, long param2);

        private delegate eDllReturn HDRLS_NotificationFunc(eDllNotification msg, long param1, long param2);

        private static readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// Static and never passed to FreeLibrary here, so the module stays loaded for the life of
        /// the process.
        /// </summary>
        private static IntPtr hModule;

        /// <summary>
        /// Null when the DLL or its export is missing; Message invokes it without a check.
        /// </summary>
        private static HDRLS_DLLFunc messageFunction;

        /// <summary>
        /// Per-instance callback, kept in a field so native code's pointer to it stays valid.
        /// </summary>
        private HDRLS_NotificationFunc callbackFunction;

        private static string hostName = "SOLIDWORKSVisualize";

        private static readonly string envVariableHome = "HDRLS_HOME_V5";

        private readonly IntPtr byteBuffer;

        private bool disposed;

        /// <summary>
        /// Null until the first show runs the license probe in the IsVisible setter.
        /// </summary>
        private bool? _isLicensed;

        /// <summary>
        /// Null means unknown; the getter then asks the library.
        /// </summary>
        private bool? _isVisible;

        /// <summary>
        /// Cached project XML; null forces the next State read to fetch from the library.
        /// </summary>
        private string _state;

        /// <summary>
        /// Runs once before the first instance; if it bails early, messageFunction stays null.
        /// </summary>
        static HdrDll5()
        {
            // Get HDRLS path from environment variable
            var hdrlsPath = Environment.GetEnvironmentVariable(envVariableHome);
            if (hdrlsPath != null)
            {
                // Load the HDRLS DLL if the environment variable was found
                hModule = NativeMethods.LoadLibrary(System.IO.Path.Combine(hdrlsPath, "HDRLightStudio5Connection.dll"));
            }

            // Bail if the DLL failed to load
            if (hModule == IntPtr.Zero)
                return;

            // Get the address of the HDRLS message function
            var lpfnHDRLS_DLLFunc = NativeMethods.GetProcAddress(hModule, "HDRLS_DLLFunc");

            // Bail if the message function is not found
            if (lpfnHDRLS_DLLFunc == IntPtr.Zero)
                return;

            // Binds the export once; every instance then calls through this shared delegate.
            messageFunction =
                Marshal.GetDelegateForFunctionPointer(lpfnHDRLS_DLLFunc, typeof(HDRLS_DLLFunc)) as HDRLS_DLLFunc;
        }

        public HdrDll5()
        {
            // Create a reusable unmanaged byte buffer
            byteBuffer = Marshal.AllocHGlobal(65536);

            // Create the callback function
            callbackFunction = Callback;

            // Get the function pointer address for the callback
            var callbackFunctionPointer = Marshal.GetFunctionPointerForDelegate(callbackFunction);

            // Initialize HDRLS
            var result = Message(eDllMsg.HDRLS_MSG_INIT, 11, (long) callbackFunctionPointer);

            // Bail if we can't talk to HDRLS
            if (result != eDllReturn.HDRLS_OK)
                throw new Exception("Failed to initialize HDR Light Studio: " + result.ToString());

            // The cache is null, so this always sends show and then runs the license probe,
            // leaving IsLicensed known after construction.
            IsVisible = true;

            // The host renderer is set once here, not after every project load.
            var hostRenderer = Marshal.StringToHGlobalAnsi(@"SOLIDWORKS");
            var hostRenderEngine = Marshal.StringToHGlobalAnsi(@"Visualize");
            Message(eDllMsg.HDRLS_MSG_SET_HOSTRENDERER, (long) hostRenderer, (long) hostRenderEngine);
            Marshal.FreeHGlobal(hostRenderer);
            Marshal.FreeHGlobal(hostRenderEngine);
        }

        ~HdrDll5()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposed is set before the exit message, so any callback the library makes during exit
        /// is ignored. Exit is sent on both the dispose and finalizer paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            disposed = true;

            if (messageFunction != null)
                Message(eDllMsg.HDRLS_MSG_EXIT, 0, 0);

            if (byteBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(byteBuffer);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public eDllReturn Message(eDllMsg msg, long param1, long param2)
        {
            var result = messageFunction(msg, param1, param2);

            // Each result is logged at debug level.
            log.DebugFormat(@"^ Returned: {0}", result);

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private eDllReturn Callback(eDllNotification msg, long param1, long param2)
        {
            // Refuses to touch byteBuffer or raise events once disposal has begun, while still
            // replying OK.
            if (disposed)
            {
                log.WarnFormat(@"^ Ignoring callback (disposing)");
                return eDllReturn.HDRLS_OK;
            }

            switch (msg)
            {
                case eDllNotification.HDRLS_REQ_INFO_HOST:
                    var ch = (hostName + "\0").ToArray();
                    Marshal.Copy(ch, 0, (IntPtr) param1, ch.Count());
                    break;

                case eDllNotification.HDRLS_REQ_INFO_VERSION:
                    Marshal.WriteInt32((IntPtr) param1, 11);
                    break;

                case eDllNotification.HDRLS_NOTIF_CURRENT_NODE_MOVED:
                    if (OnCurrentNodeMoved != null)
                    {
                        var pos = new float[2];
                        Marshal.WriteInt64(byteBuffer, param1);
                        Marshal.Copy(byteBuffer, pos, 0, 2);
                        return OnCurrentNodeMoved(pos[0], pos[1]);
                    }

                    break;

                case eDllNotification.HDRLS_NOTIF_ENVMAP_UPDATE:
                    if (OnEnvMapUpdate != null)
                        return OnEnvMapUpdate(Marshal.PtrToStringUni((IntPtr) param1));
                    break;

                case eDllNotification.HDRLS_NOTIF_LIVEUPDATE_FILE:
                    // A live-update file means the project changed natively, so the cached XML is
                    // dropped.
                    _state = null;
                    if (OnLiveUpdateFile != null)
                        return OnLiveUpdateFile(Marshal.PtrToStringUni((IntPtr) param1));
                    break;

                case eDllNotification.HDRLS_NOTIF_HIDE_CLOSE:
                    // The library reports hide or close, so the cache is updated without polling.
                    _isVisible = false;
                    if (OnVisibilityChanged != null)
                        return OnVisibilityChanged(false);
                    break;

                default:
                    return eDllReturn.HDRLS_UNKNOWN_MESSAGE;
            }

            return eDllReturn.HDRLS_OK;
        }

        /// <summary>
        /// Stays false until a show has triggered the probe.
        /// </summary>
        public bool IsLicensed => _isLicensed ?? false;

        public bool IsVisible
        {
            get
            {
                if (_isVisible == null)
                {
                    // Zeroed so a reply that leaves the flag untouched reads as hidden.
                    Marshal.WriteInt32(byteBuffer, 0);

                    _isVisible = Message(eDllMsg.HDRLS_MSG_IS_VISIBLE, (long) byteBuffer, 0) == eDllReturn.HDRLS_OK
                                 && Marshal.ReadInt32(byteBuffer) != 0;
                }

                return _isVisible ?? false;
            }
            set
            {
                // The lifted comparison treats null as different from both true and false, so the
                // first assignment always sends a message.
                if (_isVisible != value)
                {
                    Message(value ? eDllMsg.HDRLS_MSG_INIT_SHOW : eDllMsg.HDRLS_MSG_INIT_HIDE, 0, 0);
                }

                _isVisible = value;

                // Check if HDRLS is licensed
                if (!_isLicensed.HasValue && value)
                    _isLicensed = !(Message(eDllMsg.HDRLS_MSG_SAVE_PROJECT,
                                              (long) byteBuffer, (long) byteBuffer + 16) ==
                                    eDllReturn.HDRLS_UNLICENSED);
            }
        }

        public string State
        {
            get
            {
                // Fetches only when nothing is cached and licensing is confirmed; otherwise it
                // returns the cache, which may be null.
                if (_state == null && (_isLicensed ?? false))
                {
                    Marshal.WriteIntPtr(byteBuffer, IntPtr.Zero);

                    if (Message(eDllMsg.HDRLS_MSG_SAVE_PROJECT, (long) byteBuffer, (long) byteBuffer + 16) ==
                        eDllReturn.HDRLS_OK)
                    {
                        var pString = Marshal.ReadIntPtr(byteBuffer);
                        if (pString != IntPtr.Zero)
                        {
                            _state = Marshal.PtrToStringAnsi(pString);
                            Message(eDllMsg.HDRLS_MSG_FREE_HDRLS_ALLOCATED_MEMORY, (long) pString, 0);
                        }
                    }
                }

                return _state;
            }
            set
            {
                // Unlike the v4 wrapper, an empty string is treated like null and clears the
                // project.
                if (string.IsNullOrEmpty(value))
                {
                    Message(eDllMsg.HDRLS_MSG_LOAD_PROJECT, 0, 0);
                    _state = null;
                }
                else
                {
                    var pState = Marshal.StringToHGlobalAnsi(value);
                    // The length includes the ANSI terminator.
                    Message(eDllMsg.HDRLS_MSG_LOAD_PROJECT, (long) pState, value.Length + 1);
                    Marshal.FreeHGlobal(pState);
                    // The loaded text becomes the cache without reading it back from the library.
                    _state = value;
                }
            }
        }

        public bool LightPaintingDisabled
        {
            set
            {
                int intValue = value ? 1 : 0;
                Message(eDllMsg.HDRLS_MSG_TOGGLE_LIGHTPAINT, intValue, 0);
            }
        }

        /// <summary>
        /// Forces the window visible, which may run the license probe, then parses State. If a
        /// TextureFilename element with text exists, it rewrites that element, reloads the project
        /// and returns true without the background message. Otherwise it calls DeleteAll on node
        /// elements and, when the count is positive, zeroes nodecount and reloads. Any exception in
        /// that block is swallowed, so a null value or unparsable state falls through to the direct
        /// message.
        /// </summary>
        public bool SetBackgroundImage(string value)
        {
            var success = false;

            //Check for XML
            var hdrDoc = new XmlDocument();
            IsVisible = true;
            try
            {
                var hdrXml = State;
                hdrDoc.LoadXml(hdrXml);
                //if the project has a texture filename, replace it with the new path
                var textureNode = hdrDoc.SelectSingleNode("//TextureFilename[text()]");
                if (textureNode != null)
                {
                    // Backslashes become forward slashes, for example "maps\sky.hdr" becomes
                    // "maps/sky.hdr".
                    value = value.Replace(@"\", "/");
                    textureNode.InnerText = value;
                    State = hdrDoc.OuterXml;
                    return true;
                }

                //delete all nodes       
                var deletecount = hdrDoc.DeleteAll(@"//node");
                if (deletecount > 0)
                {
                    hdrDoc.SetInnerText(@"//nodecount", "0");
                    State = hdrDoc.OuterXml;
                }
            }
            catch (Exception)
            {
            }

            if (value == null)
                success = Message(eDllMsg.HDRLS_MSG_UPDATE_BACKGROUND, 0, 0) == eDllReturn.HDRLS_OK;
            else
            {
                var texture = Marshal.StringToHGlobalAnsi(value);
                success = Message(eDllMsg.HDRLS_MSG_UPDATE_BACKGROUND, (long) texture, value.Length + 1) ==
                          eDllReturn.HDRLS_OK;
                Marshal.FreeHGlobal(texture);
            }

            // The background change alters the native project, so the cache is dropped for the
            // next read.
            _state = null;
            return success;
        }

        public bool ForceRender()
        {
            // Sends nothing and always reports failure.
            return false;
        }

        /// <summary>
        /// Same u flip and float-pair packing as in the v4 wrapper, without a lock around the
        /// buffer.
        /// </summary>
        public bool PositionLight(double u, double v)
        {
            // Flip u coordinate to account for uv/xz differences
            u = 1 - u;

            var uv = new[] {(float) u, (float) v};
            Marshal.Copy(uv, 0, byteBuffer, 2);

            return Message(eDllMsg.HDRLS_MSG_POSITION_NODE, Marshal.ReadInt64(byteBuffer), 0) == eDllReturn.HDRLS_OK;
        }

        /// <summary>
        /// Mirrors PositionLight but sends the select message.
        /// </summary>
        public bool SelectLight(double u, double v)
        {
            // Flip u coordinate to account for uv/xz differences
            u = 1 - u;

            var uv = new[] { (float)u, (float)v };
            Marshal.Copy(uv, 0, byteBuffer, 2);

            return Message(eDllMsg.HDRLS_MSG_SELECT_NODE, Marshal.ReadInt64(byteBuffer), 0) == eDllReturn.HDRLS_OK;
        }

        public event CurrentNodeMovedEvent OnCurrentNodeMoved;

        public event EnvMapUpdateEvent OnEnvMapUpdate;

        public event OnLiveUpdateFileEvent OnLiveUpdateFile;

        public event OnVisibilityChangedEvent OnVisibilityChanged;
    }
}
