/*
 * Disposable browser contract exposed to COM. It hosts content in a given window handle, is sized
 * through two ResizeBrowser overloads and navigated through Url and Refresh. It is scripted
 * through two JavaScript entry points and reports relayed messages through RelayMessage.
 */
using System;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Events;

namespace Daldarix.Common.Interfaces.PelbeTecWrapper
{
    /// <summary>
    /// InterfaceIsDual exposes the interface to COM clients through both IDispatch late binding and
    /// early-bound vtable calls.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICefBrowser : IDisposable
    {
        event EventHandler<RelayedMessageEventArgs> RelayMessage;

        long WindowHandle { get; }

        void sendString(string arg1, string arg2);

        string Url { get; set; }

        void ExecuteJavaScript(string script);

        //used for internal communication within the embedded browser
        void ExecutePelbeTecJavaScript(string script);

        void Start(IntPtr handle);

        void ResizeBrowser(double width, double height);
        /// <summary>
        /// This overload sets position as well as size; the one above takes size only.
        /// </summary>
        void ResizeBrowser(double x, double y, double width, double height);

        bool PopupUserBrowser { get; set; }

        void Refresh(bool ignoreCache);
    }
}
