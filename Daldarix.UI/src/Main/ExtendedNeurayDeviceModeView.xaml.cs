using System.Windows;
using System.Windows.Controls;

using Daldarix.ObjectPanarchy.Panarchy;


namespace Daldarix.UI.Main
{
    public partial class ExtendedNeurayDeviceModeView : UserControl
    {
        #region Constructors

        public ExtendedNeurayDeviceModeView()
        {
            InitializeComponent();
        }
        #endregion
        #region Dependency Properties
        /// <summary>
        /// Defaults to Collapsed, so the offline checkbox stays hidden unless the host sets this;
        /// the XAML binds it through the root element's name.
        /// </summary>
        public static readonly DependencyProperty UseForOfflineVisibilityProperty = DependencyProperty.Register(
       nameof(UseForOfflineVisibility), typeof(Visibility), typeof(ExtendedNeurayDeviceModeView), new FrameworkPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// WPF bindings skip this wrapper, so add no logic beyond GetValue and SetValue.
        /// </summary>
        public Visibility UseForOfflineVisibility
        {
            get { return (Visibility)GetValue(UseForOfflineVisibilityProperty); }
            set { this.SetValue(UseForOfflineVisibilityProperty, value); }
        }
        #endregion
    }
}
