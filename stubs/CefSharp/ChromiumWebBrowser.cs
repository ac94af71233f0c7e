// Stand-in for CefSharp's WPF browser control (native Chromium, not served): an empty element that keeps its address and bindings; it loads and shows no page and runs no script.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CefSharp.ModelBinding;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IWebBrowser
    {
        private readonly Frame mainFrame;

        public ChromiumWebBrowser(string address)
        {
            Address = address;
            mainFrame = new Frame(this);
            JavascriptObjectRepository = new ObjectRepository();
        }

        public string Address { get; private set; }

        public IRequestHandler RequestHandler { get; set; }

        public IDownloadHandler DownloadHandler { get; set; }

        public IContextMenuHandler MenuHandler { get; set; }

        public FrameworkElement CleanupElement { get; set; }

        public IJavascriptObjectRepository JavascriptObjectRepository { get; }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        /// <summary>
        /// Only stores the address: nothing is navigated and neither event is ever raised, while
        /// CefSharp's control loads the page and raises both.
        /// </summary>
        public void Load(string url)
        {
            Address = url;
        }

        public IFrame GetMainFrame()
        {
            return mainFrame;
        }

        public void Dispose()
        {
            FrameLoadEnd = null;
            LoadingStateChanged = null;
        }

        private class Frame : IFrame
        {
            private readonly ChromiumWebBrowser owner;

            public Frame(ChromiumWebBrowser owner)
            {
                this.owner = owner;
            }

            public string Url => owner.Address;

            /// <summary>
            /// Empty, so the script is dropped, where CefSharp runs it in the frame.
            /// </summary>
            public void ExecuteJavaScriptAsync(string code)
            {
            }
        }

        private class ObjectRepository : IJavascriptObjectRepository
        {
            private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

            public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();

            public void Register(string name, object objectToBind, bool isAsync, BindingOptions options)
            {
                objects[name] = objectToBind;
            }
        }
    }
}
