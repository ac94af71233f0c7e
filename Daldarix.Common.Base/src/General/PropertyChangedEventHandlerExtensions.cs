using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Raising a PropertyChanged event from the class that declares it; a handler without
    /// subscribers is null and nothing is raised.
    /// </summary>
    public static class PropertyChangedEventHandlerExtensions
    {
        public static void RaiseThisPropertyChanged(this PropertyChangedEventHandler handler, object sender, [CallerMemberName] string propertyName = null)
        {
            handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }

        public static void RaisePropertyChanged(this PropertyChangedEventHandler handler, object sender, string propertyName)
        {
            handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// An empty property name tells bindings that every property changed.
        /// </summary>
        public static void RaiseAllPropertiesChanged(this PropertyChangedEventHandler handler, object sender)
        {
            handler?.Invoke(sender, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
