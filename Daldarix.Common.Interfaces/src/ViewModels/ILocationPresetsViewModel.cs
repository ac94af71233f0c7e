/*
 * A bindable list of location presets with the current selection and add, edit and delete
 * commands. NewName is get-only, so bound views can read it but never set it.
 */
using Daldarix.Common.DataModel.Base;
using System.ComponentModel;
using System.Windows.Input;

namespace Daldarix.Common.Interfaces.ViewModels
{
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public interface ILocationPresetsViewModel : INotifyPropertyChanged
    {
        ILocationInfoViewModel SelectedPreset { get; set; }
        IObservableEnumerable<ILocationInfoViewModel> Presets { get; set; }
        string NewName { get; }
        ICommand AddCommand { get; }
        ICommand EditCommand { get; }
        ICommand DeleteCommand { get; }
    }
}
