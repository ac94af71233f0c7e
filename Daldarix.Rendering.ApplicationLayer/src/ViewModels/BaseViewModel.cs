/*
 * Supplies the property-change notification that the other view models inherit. The single-name
 * overloads all end in RaisePropertyChanged(string), whether they get a plain string, the caller's
 * member name or a lambda. That method hands the event and this sender to a RaisePropertyChanged
 * extension on the handler. RaiseAllPropertiesChanged goes to a separate extension instead. The
 * class also offers a WPF design-time check.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
	using System;
	using System.ComponentModel;
	using System.Linq.Expressions;
	using System.Runtime.CompilerServices;
	using System.Windows;

	using Daldarix.Common.Base.General;

	[System.Reflection.Obfuscation(Exclude = true)]
    public class BaseViewModel : INotifyPropertyChanged
    {
        public static bool IsInDesignMode
        {
            get
            {
                // Reads the default of the IsInDesignMode metadata registered for
                // DependencyObject. The WPF designer overrides that default to true, so a running
                // application reads false.
                DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject));
                return (bool)descriptor.Metadata.DefaultValue;
            }
        }

        public bool IsDebugBuild
        {
            get
            {
				// Returns a constant false; no build configuration is consulted.
				return false;
            }
        }

	    public void RaisePropertyChanged(string propertyName)
	    {
		    PropertyChanged.RaisePropertyChanged(this, propertyName);
	    }

		public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no argument, the compiler passes the calling member's name. Called bare from a
        /// setter named Foo, it raises PropertyChanged for "Foo".
        /// </summary>
        protected void RaiseThisPropertyChanged([CallerMemberName]string propertyName = "")
        {
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Raises PropertyChanged for the property the lambda names, e.g. () => Name.
        /// </summary>
        protected void RaiseThisPropertyChanged<T>(Expression<Func<T>> property)
        {
            // The lambda body must be a plain member access such as () => Name. Any other
            // expression shape makes the cast throw InvalidCastException.
            this.RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            // Public twin of the protected lambda overload, so code outside the class can raise a
            // notification by member name; the cast has the same member-access requirement.
            this.RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected void RaiseAllPropertiesChanged()
        {
			// Signals a change of every property at once, through the handler extension rather
			// than a per-name event.
			PropertyChanged.RaiseAllPropertiesChanged(this);
		}
    }
}
