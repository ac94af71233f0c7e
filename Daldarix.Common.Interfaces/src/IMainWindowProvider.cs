using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;

namespace Daldarix.Common.Interfaces
{
    /// <summary>
    /// An interface used to get the main window and how shares with an IWin32Window.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IMainWindowProvider : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the main window.
        /// </summary>
        /// <value>The main window.</value>
        Window MainWindow { get; set; }

        /// <summary>
        /// Gets the main window wrapper arround a win32 Window.
        /// </summary>
        IWin32Window Win32Window { get; }
    }
}
