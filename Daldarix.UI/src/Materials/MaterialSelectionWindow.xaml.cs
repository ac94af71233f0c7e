/*
 * Backs a dialog that offers a list of materials and reports which ones the user picked. Materials
 * and SelectedMaterials are dependency properties, and ListSelectionMode passes straight through
 * to the SelectionWindowList control, so one window serves both single and multiple choice. Every
 * selection change replaces SelectedMaterials with a fresh copy of the selected items. OK, Cancel
 * and a double-click on an item each set DialogResult and close the window, so callers read
 * SelectedMaterials once ShowDialog returns true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Daldarix.Presentation.BasicControls;

namespace Daldarix.UI.Materials
{
    /// <summary>
    /// Interaction logic for MaterialSelectionWindow.xaml
    /// </summary>
    public partial class MaterialSelectionWindow : WindowBase
    {
        public static readonly DependencyProperty MaterialsProperty =
                    DependencyProperty.Register("Materials", typeof(IList<object>), typeof(MaterialSelectionWindow), null);

        public static readonly DependencyProperty SelectedMaterialsProperty =
                    DependencyProperty.Register("SelectedMaterials", typeof(IList<object>), typeof(MaterialSelectionWindow), null);

        public IList<object> Materials
        {
            get { return (IList<object>)GetValue(MaterialsProperty); }
            set { SetValue(MaterialsProperty, value); }
        }

        public SelectionMode ListSelectionMode
        {
            get
            {
                return SelectionWindowList.SelectionMode;
            }
            set
            {
                SelectionWindowList.SelectionMode = value;
            }
        }

        public IList<object> SelectedMaterials
        {
            get { return (IList<object>)GetValue(SelectedMaterialsProperty); }
            set { SetValue(SelectedMaterialsProperty, value); }
        }

        public MaterialSelectionWindow()
        {
            InitializeComponent();
        }

        void OkButtonClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Acts only when the click's Source is the ListView itself rather than one of its items,
        /// which is a click on blank list space; it then empties the selection, through
        /// SelectedItem in single mode and SelectedItems.Clear otherwise.
        /// </summary>
        private void OnListViewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var lvi = sender as ListView;
            if (lvi != null && Equals(e.Source, lvi))
            {
                if (ListSelectionMode == SelectionMode.Single)
                {
                    lvi.SelectedItem = null;
                }
                else
                {
                    lvi.SelectedItems.Clear();
                }
            }
        }

        /// <summary>
        /// Builds a new list rather than keeping a reference to SelectedItems, so later list
        /// changes don't alter a list a caller already holds; an empty selection yields an empty
        /// list, not null.
        /// </summary>
        private void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lvi = sender as ListView;
            if (lvi != null)
                SelectedMaterials = new List<object>(lvi.SelectedItems.OfType<object>());
        }

        /// <summary>
        /// Double-click works as a shortcut for OK: the current SelectedMaterials list is emptied
        /// in place and refilled with just this item's DataContext, replacing any earlier
        /// multi-selection, then the dialog closes with DialogResult true.
        /// </summary>
        private void ListViewItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ListViewItem;

            if (item == null)
            {
                return;
            }

            SelectedMaterials.Clear();
            SelectedMaterials.Add(item.DataContext);

            DialogResult = true;
            Close();
        }

    }
}
