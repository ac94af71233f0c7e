/*
 * Container generated for each list entry. On a left press it skips the standard selection when
 * the item is already selected or Ctrl is held, leaving those cases to the list's own handling.
 */
using Daldarix.Presentation.BasicControls.TreeView;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Daldarix.Presentation.BasicControls.ListView
{
    public class ExtendedListViewItem : ListViewItem
    {
        public int AlternationIndex
        {
            get { return (int)GetValue(AlternationIndexProperty); }
            set { SetValue(AlternationIndexProperty, value); }
        }

        public static readonly DependencyProperty AlternationIndexProperty =
          DependencyProperty.Register("AlternationIndex", typeof(int), typeof(ExtendedListViewItem), new PropertyMetadata(0));


        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Returning without the base call keeps an existing multi-selection intact for
            // dragging or toggling.
            if (this.IsSelected || (Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                return;
            }
            e.Handled = false;
            base.OnMouseLeftButtonDown(e);
        }
    }
}
