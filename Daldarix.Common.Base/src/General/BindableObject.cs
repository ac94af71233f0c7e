using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Base for objects bound to the UI: raises <see cref="PropertyChanged"/> for its subclasses.
    /// </summary>
    [Serializable]
    public abstract class BindableObject : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given property, by default the calling property.
        /// </summary>
        protected void RaiseThisPropertyChanged([CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for the property the lambda reads, e.g. () => Name.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        /// <summary>
        /// Drops every PropertyChanged subscriber, e.g. those a memberwise copy took over.
        /// </summary>
        protected void UnHookAllHandlers()
        {
            PropertyChanged = null;
        }
    }
}
