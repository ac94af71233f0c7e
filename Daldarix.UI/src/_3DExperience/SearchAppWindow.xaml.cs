/*
 * A dialog that exposes three toggle states and lets the user either confirm with the open button
 * or leave through a text link. The button closes it with a true result. The link closes it with
 * false after running the import or open-default command on the main window. IsForImport picks
 * which of the two links is visible. Later changes to the button's enabled state hide or show that
 * same link.
 */
using Daldarix.Presentation.BasicControls;
using Daldarix.UI.Commands;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Daldarix.UI._3DExperience
{
    public partial class SearchAppWindow : WindowBase
    {


        /// <summary>
        /// Backing field for IsForImport; writing it directly skips the link visibility updates
        /// done in the setter.
        /// </summary>
        private bool _isForImport;

        public Grid MainGrid => BrowserGrid;
        public Button OpenButton => Open;
        public ToggleButton VizButton => Viz;
        public ToggleButton SldPrtButton => Sldprt;
        public ToggleButton SldAsmButton => Sldasm;

        public bool VizChecked
        {
            // IsChecked is a nullable bool, so Value throws if the toggle is ever in the
            // indeterminate (null) state.
            get { return Viz.IsChecked.Value; }
            set { Viz.IsChecked = value; }
        }
        public bool SldprtChecked
        {
            get { return Sldprt.IsChecked.Value; }
            set { Sldprt.IsChecked = value; }
        }
        public bool SldasmChecked
        {
            get { return Sldasm.IsChecked.Value; }
            set { Sldasm.IsChecked = value; }
        }

        public SearchAppWindow()
        {
            InitializeComponent();
            // When the button turns enabled the mode's link is hidden; when disabled it is shown
            // again, e.g. false makes ImportFromTextLink visible in import mode.
            OpenButton.IsEnabledChanged += (s, e) =>
            {
                if (IsForImport)
                {
                    ImportFromTextLink.Visibility = (bool)e.NewValue == true
                ? Visibility.Hidden
                : Visibility.Visible;
                }
                else
                {
                    OpenFromTextLink.Visibility = (bool)e.NewValue == true
                ? Visibility.Hidden
                : Visibility.Visible;
                }
            };
        }
        public bool IsForImport
        {
            get => _isForImport;
            set
            {
                _isForImport = value;
                if (_isForImport)
                {
                    OpenFromTextLink.Visibility = Visibility.Hidden;
                    ImportFromTextLink.Visibility = Visibility.Visible;
                }
                else
                {
                    OpenFromTextLink.Visibility = Visibility.Visible;
                    ImportFromTextLink.Visibility = Visibility.Hidden;
                }
            }
        }
        private void OpenButtonPressed(object sender, RoutedEventArgs e)
        {

            DialogResult = true;
            Close();
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // The false result is set before the command runs, so the caller sees a cancelled
            // dialog while the command acts on the main window.
            DialogResult = false;
            if (IsForImport)
            {
                MainCommands.Import.Execute(null, Application.Current.MainWindow);

            }
            else
            {
                MainCommands.OpenDefaultOverride.Execute(null, Application.Current.MainWindow);
            }
            Close();
        }
    }
}
