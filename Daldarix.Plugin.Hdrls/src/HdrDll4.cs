/*
 * Wraps a native light-studio library, found through the HDRLS_HOME_V4 environment variable,
 * behind IHdrDll. The constructor loads the DLL, binds its one exported message function and
 * registers a managed callback. Through that callback the library asks for host info and reports
 * node moves, environment-map updates and live-update files. Requests go through Message, and data
 * exchanges share one 64 KB unmanaged buffer guarded by syncRoot. A one-shot 250 ms timer polls
 * visibility and re-arms itself after each tick. Dispose stops the timer, sends exit, unloads the
 * DLL and frees the buffer, in that order.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using Daldarix.Common.Base.Diagnostics;

using Daldarix.Common.Base.General;

namespace Daldarix.Plugin.Hdrls
{
    internal class HdrDll4 : DispatcherObject, IHdrDll
    {
        /// <summary>
        /// Exported entry point: a message code plus two 64-bit parameters that carry either plain
        /// values or native addresses, depending on the message.
        /// </summary>
        private delegate eDllReturn HDRLS_DLLFunc(eDllMsg msg, long param1, long param2);

        /// <summary>
        /// Signature the library uses to call back into this class; the eDllReturn it gets back is
        /// the reply to the notification.
        /// </summary>
        private delegate eDllReturn HDRLS_NotificationFunc(eDllNotification msg, long param1, long param2);

        private static readonly ILog log = LogManager.GetLogger();

        private static string hostName = "SOLIDWORKSVisualize";

        private static readonly string envVariableHome = "HDRLS_HOME_V4";

        /// <summary>
        /// Stays zero when the environment variable is unset or LoadLibrary fails; when non-zero it
        /// is released in Dispose.
        /// </summary>
        private IntPtr hModule;

        private HDRLS_DLLFunc messageFunction;

        /// <summary>
        /// Kept in a field so the delegate stays reachable while native code holds its function
        /// pointer; GetFunctionPointerForDelegate does not root the delegate by itself.
        /// </summary>
        private HDRLS_NotificationFunc callbackFunction;

        private Timer timer;

        /// <summary>
        /// Allocated once per instance and reused for every exchange that needs native memory,
        /// including the node-move unpacking in Callback.
        /// </summary>
        private readonly IntPtr byteBuffer;

        /// <summary>
        /// Last visibility seen by the timer; reported to subscribers on every tick.
        /// </summary>
        private bool _isVisible;

        private bool disposed;

        /// <summary>
        /// Serializes use of byteBuffer, timer teardown and disposal.
        /// </summary>
        private readonly object syncRoot = new object();

        public HdrDll4()
        {
            // Create a reusable unmanaged byte buffer
            byteBuffer = Marshal.AllocHGlobal(65536);

            // A new instance always has a zero handle here, so the load is always attempted.
            if (hModule == IntPtr.Zero)
            {
                // Get HDRLS path from environment variable
                var hdrlsPath = Environment.GetEnvironmentVariable(envVariableHome);
                if (hdrlsPath != null)
                {
                    // Load the HDRLS DLL if the environment variable was found
                    hModule = NativeMethods.LoadLibrary(System.IO.Path.Combine(hdrlsPath, "HDRLightStudioLive.dll"));
                }
            }

            // Bail if the DLL failed to load
            if (hModule == IntPtr.Zero)
                return;

            // Get the address of the HDRLS message function
            var fnPtr = NativeMethods.GetProcAddress(hModule, "HDRLS_DLLFunc");

            // Bail if the message function is not found
            if (fnPtr == IntPtr.Zero)
                return;

            // Turns the raw export into a callable delegate. The init message that follows passes
            // 11 as param1 and the callback's address as param2; a non-OK reply throws.
            messageFunction = Marshal.GetDelegateForFunctionPointer(fnPtr, typeof(HDRLS_DLLFunc)) as HDRLS_DLLFunc;

            // Create the callback function
            callbackFunction = Callback;

            // Get the function pointer address for the callback            
            var callbackFunctionPointer = Marshal.GetFunctionPointerForDelegate(callbackFunction);

            // Initialize HDRLS
            var result = Message(eDllMsg.HDRLS_MSG_INIT, 11, (long) callbackFunctionPointer);

            // Bail if we can't talk to HDRLS
            if (result != eDllReturn.HDRLS_OK)
                throw new Exception("Failed to initialize HDR Light Studio: " + result.ToString());

            // Due time 250 ms with period -1 makes a single tick; OnTimer re-arms it only after
            // its work finishes, so ticks never overlap.
            timer = new Timer(OnTimer, null, 250, -1);
        }

        ~HdrDll4()
        {
            // Finalizer path: disposing is false, so the timer, a managed object, is left alone,
            // but native resources are still released.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs under syncRoot so a timer tick cannot query the library while it is being unloaded;
        /// the disposed flag turns repeat calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (syncRoot)
            {
                if (disposed)
                    return;

                if (disposing)
                {
                    timer?.Dispose();
                    // Nulling the field is what tells a pending OnTimer to stop and not re-arm.
                    timer = null;
                }

                if (hModule != IntPtr.Zero)
                {
                    // Exit must precede FreeLibrary, because the function pointer is invalid once
                    // the module is unloaded.
                    messageFunction?.Invoke(eDllMsg.HDRLS_MSG_EXIT, 0, 0);
                    NativeMethods.FreeLibrary(hModule);
                }

                if (byteBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(byteBuffer);
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Calls the native function directly; callers compare the result to HDRLS_OK or
        /// HDRLS_UNLICENSED.
        /// </summary>
        public eDllReturn Message(eDllMsg msg, long param1, long param2)
        {
            return messageFunction(msg, param1, param2);
        }

        /// <summary>
        /// Dispatches native requests and notifications. Handled cases without a subscriber reply
        /// HDRLS_OK. A subscriber's return value becomes the reply, and unknown codes get
        /// HDRLS_UNKNOWN_MESSAGE.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private eDllReturn Callback(eDllNotification msg, long param1, long param2)
        {
            switch (msg)
            {
                case eDllNotification.HDRLS_REQ_INFO_HOST:
                    // Marshal.Copy from a char array writes 2-byte UTF-16 units, so the library
                    // receives the name plus a NUL terminator at the address in param1.
                    var ch = (hostName + "\0").ToArray();
                    Marshal.Copy(ch, 0, (IntPtr) param1, ch.Count());
                    break;

                case eDllNotification.HDRLS_REQ_INFO_VERSION:
                    // Reports the same version number, 11, that was passed with the init message.
                    Marshal.WriteInt32((IntPtr) param1, 11);
                    break;

                case eDllNotification.HDRLS_NOTIF_CURRENT_NODE_MOVED:
                    if (OnCurrentNodeMoved != null)
                    {
                        var pos = new float[2];
                        // param1 holds two packed floats; writing it as 8 bytes and reading back
                        // two floats reverses the packing used by PositionLight.
                        Marshal.WriteInt64(byteBuffer, param1);
                        Marshal.Copy(byteBuffer, pos, 0, 2);
                        return OnCurrentNodeMoved(pos[0], pos[1]);
                    }

                    break;

                case eDllNotification.HDRLS_NOTIF_ENVMAP_UPDATE:
                    // param1 points at a UTF-16 string, read up to its NUL.
                    if (OnEnvMapUpdate != null)
                        return OnEnvMapUpdate(Marshal.PtrToStringUni((IntPtr) param1));
                    break;

                case eDllNotification.HDRLS_NOTIF_LIVEUPDATE_FILE:
                    if (OnLiveUpdateFile != null)
                        return OnLiveUpdateFile(Marshal.PtrToStringUni((IntPtr) param1));
                    break;

                default:
                    // Unhandled notification codes are refused rather than acknowledged.
                    return eDllReturn.HDRLS_UNKNOWN_MESSAGE;
            }

            return eDllReturn.HDRLS_OK;
        }

        /// <summary>
        /// Probes licensing with a save request, with the result slot at byteBuffer and the second
        /// parameter 16 bytes in. Only HDRLS_UNLICENSED counts as unlicensed; any other code,
        /// including failures, reads as licensed.
        /// </summary>
        public bool IsLicensed => !(Message(eDllMsg.HDRLS_MSG_SAVE_PROJECT,
                                          (long)byteBuffer, (long)byteBuffer + 16) ==
                                    eDllReturn.HDRLS_UNLICENSED);

        public bool IsVisible
        {
            get
            {
                lock (syncRoot)
                {
                    // Zeroing the flag first means a reply that never writes it reads as hidden.
                    Marshal.WriteInt32(byteBuffer, 0);

                    return Message(eDllMsg.HDRLS_MSG_IS_VISIBLE, (long) byteBuffer, 0) == eDllReturn.HDRLS_OK
                           && Marshal.ReadInt32(byteBuffer) != 0;
                }
            }
            set
            {
                // Queries the library each time and sends show or hide only when the state
                // differs.
                if (IsVisible != value)
                {
                    Message(value ? eDllMsg.HDRLS_MSG_INIT_SHOW : eDllMsg.HDRLS_MSG_INIT_HIDE, 0, 0);
                }
            }
        }

        public string State
        {
            get
            {
                string xml = null;

                lock (syncRoot)
                {
                    // Clears the result slot so an OK reply without a pointer yields null instead
                    // of stale bytes.
                    Marshal.WriteIntPtr(byteBuffer, IntPtr.Zero);

                    if (Message(eDllMsg.HDRLS_MSG_SAVE_PROJECT, (long)byteBuffer, (long)byteBuffer + 16) ==
                        eDllReturn.HDRLS_OK)
                    {
                        var pString = Marshal.ReadIntPtr(byteBuffer);
                        if (pString != IntPtr.Zero)
                        {
                            // The text is copied into a managed string before the memory is handed
                            // back to the library to free; the pointer is invalid after that.
                            xml = Marshal.PtrToStringAnsi(pString);
                            Message(eDllMsg.HDRLS_MSG_FREE_HDRLS_ALLOCATED_MEMORY, (long)pString, 0);
                        }
                    }
                }


                return xml;
            }
            set
            {
                // Null loads with a zero pointer and zero length.
                if (value == null)
                    Message(eDllMsg.HDRLS_MSG_LOAD_PROJECT, 0, 0);
                else
                {
                    var pState = Marshal.StringToHGlobalAnsi(value);
                    // Length counts the ANSI terminator; for example "<a/>" sends 5.
                    Message(eDllMsg.HDRLS_MSG_LOAD_PROJECT, (long) pState, value.Length + 1);
                    Marshal.FreeHGlobal(pState);
                }

                // The host renderer names are set after every load, whatever was loaded.
                var host = Marshal.StringToHGlobalAnsi("Daldarix");
                var hostPath = Marshal.StringToHGlobalAnsi("Shot");
                Message(eDllMsg.HDRLS_MSG_SET_HOSTRENDERER, (long) host, (long) hostPath);

                Marshal.FreeHGlobal(host);
                Marshal.FreeHGlobal(hostPath);
            }
        }

        public bool LightPaintingDisabled
        {
            set
            {
                int intValue = value ? 1 : 0;
                // The flag travels as 1 or 0 in param1.
                Message(eDllMsg.HDRLS_MSG_TOGGLE_LIGHTPAINT, intValue, 0);
            }
        }

        public bool SetBackgroundImage(string value)
        {
            var success = false;

            // Null sends a zero pointer and length; otherwise the path goes as an ANSI string
            // whose length includes the NUL.
            if (value == null)
                success = Message(eDllMsg.HDRLS_MSG_UPDATE_BACKGROUND, 0, 0) == eDllReturn.HDRLS_OK;
            else
            {
                var texture = Marshal.StringToHGlobalAnsi(value);
                success = Message(eDllMsg.HDRLS_MSG_UPDATE_BACKGROUND, (long)texture, value.Length + 1) ==
                          eDllReturn.HDRLS_OK;
                Marshal.FreeHGlobal(texture);
            }

            return success;
        }


        /// <summary>
        /// Both floats travel in param1: they are written as 8 bytes to the buffer and read back as
        /// one Int64. For example, u = 0.25 and v = 0.5 send floats 0.75 and 0.5.
        /// </summary>
        public bool PositionLight(double u, double v)
        {
            // Flip u coordinate to account for uv/xz differences
            u = 1 - u;

            var uv = new[] {(float) u, (float) v};
            lock (syncRoot)
            {
                Marshal.Copy(uv, 0, byteBuffer, 2);

                return Message(eDllMsg.HDRLS_MSG_POSITION_NODE, Marshal.ReadInt64(byteBuffer), 0) == eDllReturn.HDRLS_OK;
            }
        }

        /// <summary>
        /// Same packing and u flip as PositionLight, but it selects the node at that point.
        /// </summary>
        public bool SelectLight(double u, double v)
        {
            // Flip u coordinate to account for uv/xz differences
            u = 1 - u;

            var uv = new[] { (float)u, (float)v };
            lock (syncRoot)
            {
                Marshal.Copy(uv, 0, byteBuffer, 2);

                return Message(eDllMsg.HDRLS_MSG_SELECT_NODE, Marshal.ReadInt64(byteBuffer), 0) == eDllReturn.HDRLS_OK;
            }
        }

        /// <summary>
        /// Returns without re-arming once Dispose has nulled the timer. It raises
        /// OnVisibilityChanged on every tick, not only when visibility changes.
        /// </summary>
        private void OnTimer(object sender)
        {
            bool visible;
            lock (syncRoot)
            {
                // Check for change
                if (timer == null)
                    return;

                visible = IsVisible;
            }

            // With two bools, toggling on difference leaves _isVisible equal to visible.
            if (visible != _isVisible)
            {
                _isVisible = !_isVisible;
            }

            // Notify of visibility
            if (OnVisibilityChanged != null)
                OnVisibilityChanged(_isVisible);

            lock (syncRoot)
            {
                if (timer != null)
                {
                    // Re-arms only under the lock and only while the timer exists, so no tick is
                    // scheduled after Dispose.
                    timer.Change(250, -1);
                }
            }
        }

        /// <summary>
        /// Raised from Callback on whatever thread the library calls it on; the handler's result
        /// becomes the reply.
        /// </summary>
        public event CurrentNodeMovedEvent OnCurrentNodeMoved;

        public event EnvMapUpdateEvent OnEnvMapUpdate;

        public event OnLiveUpdateFileEvent OnLiveUpdateFile;

        /// <summary>
        /// Raised from the timer thread every 250 ms; its return value is ignored here.
        /// </summary>
        public event OnVisibilityChangedEvent OnVisibilityChanged;
    }
}
