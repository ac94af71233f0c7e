/*
 * Declares the hotkey editor view model: four window-typed RelayCommands for OK, cancel, import
 * and export, four item commands, and the selected category, key and profile.
 */
using System.Windows;
using System.Windows.Input;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Presentation.BasicControls;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    internal interface IHotKeyViewModel
    {
        /// <summary>
        /// These four commands are settable and typed on Window, so each one's parameter is a
        /// Window.
        /// </summary>
        RelayCommand<Window> OKButtonCommand { get; set; }
        RelayCommand<Window> CancelButtonCommand { get; set; }
        RelayCommand<Window> ImportButtonCommand { get; set; }
        RelayCommand<Window> ExportButtonCommand { get; set; }
        ICommand RemoveShortcutCommand { get; }
        ICommand EditItemCommand { get; }
        ICommand EnableEditItemCommand { get; }
        ICommand LockCommand { get; }
        HotKeyCategoryEnum SelectedCategory { get; set; }
        HotKeyCommandData SelectedKey { get; set; }
        HotKeyProfile SelectedHotKeyProfile { get; set; }
    }
}
