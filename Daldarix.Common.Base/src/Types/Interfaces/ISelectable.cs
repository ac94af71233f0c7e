using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Base.Types.Interfaces
{
    /// <summary>
    /// A simple interface to handle UI selection.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ISelectable : INotifyPropertyChanged
    {
        /// <summary>
        /// Setters raise PropertyChanged through INotifyPropertyChanged so bound UI follows the
        /// selection.
        /// </summary>
        bool IsSelected { get; set; }
    }
}
