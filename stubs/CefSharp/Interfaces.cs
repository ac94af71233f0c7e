// Stand-in for CefSharp's browser interfaces (native, not served): the handler, frame and callback interfaces that the application implements or calls.
using System;
using CefSharp.ModelBinding;

namespace CefSharp
{
    public interface IWebBrowser : IDisposable
    {
        string Address { get; }

        IRequestHandler RequestHandler { get; set; }

        IDownloadHandler DownloadHandler { get; set; }

        IContextMenuHandler MenuHandler { get; set; }

        IJavascriptObjectRepository JavascriptObjectRepository { get; }

        event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        void Load(string url);

        IFrame GetMainFrame();
    }

    public interface IBrowser
    {
    }

    public interface IFrame
    {
        string Url { get; }

        void ExecuteJavaScriptAsync(string code);
    }

    public interface IRequest
    {
        string Url { get; }
    }

    public interface IRequestHandler
    {
        bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);
    }

    public interface IJavascriptObjectRepository
    {
        JavascriptBindingSettings Settings { get; }

        void Register(string name, object objectToBind, bool isAsync, BindingOptions options);
    }

    public class JavascriptBindingSettings
    {
        public bool LegacyBindingEnabled { get; set; }
    }

    public interface IContextMenuParams
    {
    }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IRunContextMenuCallback : IDisposable
    {
    }

    /// <summary>
    /// Only NotFound is declared in this stub; CefSharp's enum also names the built-in menu
    /// commands.
    /// </summary>
    public enum CefMenuCommand
    {
        NotFound = -1
    }

    /// <summary>
    /// Only None is declared in this stub; CefSharp's flags also name modifier keys and mouse
    /// buttons.
    /// </summary>
    [Flags]
    public enum CefEventFlags
    {
        None = 0
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);

        bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);

        void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);

        bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public class DownloadItem
    {
        public string SuggestedFileName { get; set; }
    }

    public interface IBeforeDownloadCallback : IDisposable
    {
        bool IsDisposed { get; }

        void Continue(string downloadPath, bool showDialog);
    }

    public interface IDownloadItemCallback : IDisposable
    {
    }

    public interface IDownloadHandler
    {
        void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);

        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IFrame frame)
        {
            Frame = frame;
        }

        public IFrame Frame { get; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; }
    }

    public static class WebBrowserExtensions
    {
        public static void ExecuteScriptAsync(this IWebBrowser browser, string script)
        {
            browser.GetMainFrame().ExecuteJavaScriptAsync(script);
        }
    }
}
