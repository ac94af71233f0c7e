/*
 * Holds a process-wide touch-mode switch on a shared instance. Its initial value comes from the
 * command line, and a lazily created command flips it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Daldarix.Presentation.BasicControls
{
    [Obfuscation(Exclude = true)]
    public class Touch : DependencyObject
    {
        #region Members

        /// <summary>
        /// The shared instance whose IsEnabled the toggle command flips, no matter which Touch
        /// object created the command.
        /// </summary>
        public static readonly Touch Instance = new Touch();

        /// <summary>
        /// Defaults to true only when one of the process command-line arguments equals "-touch"
        /// exactly. The value is read once, when the property is registered.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled",
                                        typeof(Boolean),
                                        typeof(Touch),
                                        new PropertyMetadata(Environment.GetCommandLineArgs().Contains("-touch")));
        #endregion

        /// <summary>
        /// Created on the first read of ToggleTouchScreen, after which the same command object is
        /// returned.
        /// </summary>
        private RelayCommand toggleTouchScreen;

        #region Properties

        public bool IsEnabled
        {
            get { return (Boolean)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }
        
        #endregion

        #region Interface

        public ICommand ToggleTouchScreen
        {
            get
            {
                return toggleTouchScreen ?? (toggleTouchScreen = new RelayCommand(param=> { Instance.IsEnabled = !Instance.IsEnabled ; } ));
            }
        }

        #endregion
    }
}
