using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using Daldarix.Common.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Holds the application's main window once the main window controller has created it, for
    /// the services that open dialogs over it.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class MainWindowProvider : IMainWindowProvider
    {
        private Window mainWindow;

        public event PropertyChangedEventHandler PropertyChanged;

        public Window MainWindow
        {
            get { return mainWindow; }
            set
            {
                if (mainWindow == value)
                {
                    return;
                }

                mainWindow = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MainWindow"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Win32Window"));
            }
        }

        /// <summary>
        /// The main window's handle; zero while there is no main window or it has not been shown.
        /// </summary>
        public IWin32Window Win32Window
        {
            get { return new Win32WindowHandle(mainWindow == null ? IntPtr.Zero : new WindowInteropHelper(mainWindow).Handle); }
        }

        private class Win32WindowHandle : IWin32Window
        {
            public Win32WindowHandle(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
