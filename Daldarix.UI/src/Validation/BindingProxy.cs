using System.Windows;

namespace Daldarix.UI.Validation
{
    // This gets around the validation errors of binding using a DataContext above/outside a grid that has a data context.
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// A Freezable must produce a new instance of its own type here. Being a Freezable, a proxy
        /// declared as a resource inherits the DataContext, so inner bindings can reach the outer
        /// context through Data.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof (object), typeof (BindingProxy), new PropertyMetadata(null));

    }
}
