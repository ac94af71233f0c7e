/*
 * Lists render profiles in a sortable grid view and forwards selection and render requests to a
 * view model reached only by reflection. The data context must expose an EasyModeViewModel
 * property whose object has a settable SelectedRenderProfile property and a parameterless Render
 * method. Selection changes write the selected item into that property, and a button click or a
 * click on a row calls Render. Clicking a column header sorts by that column's bound property, and
 * clicking the same header again flips the direction.
 */
using Daldarix.Presentation.BasicControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Data;

namespace Daldarix.UI.Palette.EasyMode
{
    public partial class RenderProfiles : PaletteBase
    {
        /// <summary>
        /// Kept between header clicks so a repeat click on the same header can reverse the order
        /// and the previous header's arrow can be cleared.
        /// </summary>
        GridViewColumnHeader lastHeaderClicked = null;
        ListSortDirection lastDirection = ListSortDirection.Ascending;
        public RenderProfiles()
        {
            InitializeComponent();
            Construct(MyGrid, string.Empty, "EasyModeRenderWindow");
            VisibilityPropertyName = "ShowRenderProfiles";
        }

        void Sort(string sortBy, ListSortDirection direction, ListView listView)
        {
            ICollectionView dataView =
              CollectionViewSource.GetDefaultView(listView.ItemsSource);

            // Clearing first keeps exactly one sort key, so the newest column replaces earlier
            // ones instead of adding to them.
            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);

            dataView.Refresh();
        }

        private void RenderClicked(object sender, RoutedEventArgs e)
        {
            if (listView.SelectedItem != null)
            {
                Render();
            }
        }

        private void OnGridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {

            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

            // Padding-role headers fill the space to the right of the last column and have no
            // column to sort.
            if (listView == null || headerClicked == null || headerClicked.Role == GridViewColumnHeaderRole.Padding)
            {
                return;
            }

            // Only columns that show a property through a Binding can be sorted, because the
            // binding's path names the sort property; template-only columns are ignored.
            if (!(headerClicked.Column.DisplayMemberBinding is Binding binding))
            {
                return;
            }

            ListSortDirection direction;
            // For example, clicking a new header sorts ascending, clicking it again gives
            // descending, and a third click returns to ascending.
            if (headerClicked != lastHeaderClicked)
            {
                direction = ListSortDirection.Ascending;
            }
            else
            {
                if (lastDirection == ListSortDirection.Ascending)
                {
                    direction = ListSortDirection.Descending;
                }
                else
                {
                    direction = ListSortDirection.Ascending;
                }
            }

            string sortBy = binding.Path.Path;
            Sort(sortBy, direction, listView);

            // Picks the arrow header template for the new direction; if the resource isn't found,
            // the header keeps its current template.
            string header = direction == ListSortDirection.Ascending ? "GridViewHeaderTemplateUp" : "GridViewHeaderTemplateDown";
            if (TryFindResource(header) is DataTemplate arrow)
            {
                headerClicked.Column.HeaderTemplate = arrow;
            }

            if (lastHeaderClicked != null && lastHeaderClicked != headerClicked)
            {
                lastHeaderClicked.Column.HeaderTemplate = null;
            }

            lastHeaderClicked = headerClicked;
            lastDirection = direction;
        }

        private void OnListViewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = listView.SelectedItem;
        }

        private void ListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var easymode = GetEasyMode();
            if (easymode != null)
            {
                Type easymodeType = easymode.GetType();
                System.Reflection.PropertyInfo prop = easymodeType.GetProperty("SelectedRenderProfile");
                // Pushes the selected item into the view model's SelectedRenderProfile property,
                // or null when the selection is cleared.
                prop.GetSetMethod().Invoke(easymode, new object[] { listView.SelectedItem });
            }
        }

        object GetEasyMode()
        {
            // Returns null when there is no data context, which lets the selection handler skip
            // the view model.
            Type dataContextType = DataContext?.GetType();
            if (dataContextType == null)
            {
                return null;
            }
            System.Reflection.PropertyInfo prop = dataContextType.GetProperty("EasyModeViewModel");
            System.Reflection.MethodInfo method = prop.GetGetMethod();
            return method.Invoke(DataContext, null);
        }


        private void RenderItem(object sender, MouseButtonEventArgs e)
        {
            DependencyObject originalSource = (DependencyObject)e.OriginalSource;
            DependencyObject parent = VisualTreeHelper.GetParent(originalSource);
            // A click counts as a click on a row only when the clicked element's immediate visual
            // parent is a row container or row presenter; clicks elsewhere in the list do nothing.
            if (parent.GetType() == typeof(ListViewItem) || parent.GetType() == typeof(GridViewRowPresenter))
            {
                if (listView.SelectedItem != null)
                {
                    Render();
                }
            }
        }

        private void Render()
        {
            var easymode = GetEasyMode();
            var method = easymode.GetType().GetMethod("Render");
            method.Invoke(easymode, null);
        }
    }
}
