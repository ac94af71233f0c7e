using System.ComponentModel;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// A delegate for the INotifyPropertyChanged functionality.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e"><see cref="PropertyChangedEventArgs"/> with the args.</param>
    public delegate void PropertyChangedDelegate(object sender, PropertyChangedEventArgs e);
}
