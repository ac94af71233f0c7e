/*
 * Folder picker: Description and SelectedPath are settable, ShowDialog runs modally over a WPF
 * Window, and the outcome comes back as a NotificationResult.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using Daldarix.Common.Interfaces.UI;

namespace Daldarix.Common.Interfaces.Forms
{
    [Obfuscation(Exclude = true)]
    public interface IFolderBrowser
    {
        NotificationResult ShowDialog(Window owner);
        string Description { get; set; }
        string SelectedPath { get; set; }        
    }
}
