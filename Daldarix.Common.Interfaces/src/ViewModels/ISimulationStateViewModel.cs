/*
 * A thumbnail item with selection and pin flags and change notification. IsDummy and the untyped
 * Data object are read-only to callers.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Daldarix.Common.Interfaces.ViewModels
{
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public interface ISimulationStateViewModel : INotifyPropertyChanged
    {
        ImageSource Thumbnail { get; set; }
        bool IsSelected { get; set; }
        bool IsPinned { get; set; }
        bool IsDummy { get; }

        object Data { get; }
    }
}
