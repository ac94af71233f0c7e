using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// Text box of a library search; IsChecked follows the search button that shows it.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(SearchTextBox), new PropertyMetadata(false));

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
    }
}
