/*
 * Backs a modal list dialog whose content is defined in XAML. The dialog closes with a true
 * DialogResult when the load button is clicked or an item is double-clicked. Clicking a column
 * header sorts the list's default collection view by that column's binding path and swaps in an
 * arrow header template. The lastHeaderClicked and lastDirection fields carry sort state between
 * clicks, so a repeat click reverses the order and a new column starts ascending.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Daldarix.Presentation.BasicControls;

namespace Daldarix.UI.Rendering
{
    public partial class RenderProfilesWindow : WindowBase
    {
        /// <summary>
        /// Header of the current sort column. It is null until the first sortable header click.
        /// </summary>
        private GridViewColumnHeader lastHeaderClicked;
        private ListSortDirection lastDirection;

        public RenderProfilesWindow()
        {
            this.InitializeComponent();
            // ListView raises MouseDoubleClick for a double-click anywhere inside it, including
            // headers and empty space. HandleListViewItemDoubleClick filters these by source.
            this.Loaded += OnWindowLoaded;
        }

        private void OnWindowLoaded(Object sender, RoutedEventArgs e)
        {
            this.listView.AddHandler(
                Control.MouseDoubleClickEvent, new RoutedEventHandler(HandleListViewItemDoubleClick));
        }

        #region GridView Event Handlers

        private void ListViewMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            this.listView.SelectedItem = null;
        }

        private void OnLoadButtonClick(Object sender, RoutedEventArgs e)
        {
            // Gives the caller of ShowDialog a true result.
            DialogResult = true;
            Close();
        }

        #endregion

        #region GridView Headers Clicks

        private void GridViewColumnHeaderClickedHandler(Object sender, RoutedEventArgs e)
        {
            // The Padding header fills the space past the last column and has no Column, so it
            // must be skipped before Column is read.
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (this.listView == null ||
                headerClicked == null ||
                headerClicked.Role == GridViewColumnHeaderRole.Padding)
            {
                return;
            }

            // Columns without a Binding-type DisplayMemberBinding, such as template columns,
            // ignore header clicks.
            Binding binding = headerClicked.Column.DisplayMemberBinding as Binding;

            if (binding == null)
            {
                return;
            }

            ListSortDirection direction;
            // For example, clicking column A gives ascending, clicking A again gives descending,
            // and then clicking B gives ascending.
            if (headerClicked != this.lastHeaderClicked)
            {
                direction = ListSortDirection.Ascending;
            }
            else
            {
                direction = this.lastDirection == ListSortDirection.Ascending
                    ? ListSortDirection.Descending
                    : ListSortDirection.Ascending;
            }

            Sort(binding.Path.Path, direction, this.listView);
            string resourceName = direction == ListSortDirection.Ascending ? "GridViewHeaderTemplateUp" : "GridViewHeaderTemplateDown";
            // If the resource is not found, the header keeps its current template.
            DataTemplate template = this.TryFindResource(resourceName) as DataTemplate;
            if (template != null)
            {
                headerClicked.Column.HeaderTemplate = template;
            }

            // Removes the arrow from the previously sorted column so only one header shows a
            // direction.
            if (this.lastHeaderClicked != null && this.lastHeaderClicked != headerClicked)
            {
                this.lastHeaderClicked.Column.HeaderTemplate = null;
            }

            this.lastHeaderClicked = headerClicked;
            this.lastDirection = direction;
        }

        private static void Sort(String sortBy, ListSortDirection direction, ListView listView)
        {
            // The default view is shared by every binding to the same source collection, so this
            // sort also applies there.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(listView.ItemsSource);

            // Clearing first keeps a single sort key rather than stacking keys from earlier
            // clicks.
            dataView.SortDescriptions.Clear();
            dataView.SortDescriptions.Add(new SortDescription(sortBy, direction));
            dataView.Refresh();
        }

        #endregion

        #region ListView Events

        /// <summary>
        /// Handler for double click on a ListViewItem.
        /// </summary>
        private void HandleListViewItemDoubleClick(Object sender, RoutedEventArgs e)
        {
            DependencyObject originalSource = e.OriginalSource as DependencyObject;
            if (originalSource == null)
            {
                return;
            }

            // A double-click outside any item, such as on a header or blank area, leaves the
            // dialog open.
            ListViewItem listViewItem = originalSource.GetVisualAncestor<ListViewItem>();
            if (listViewItem == null)
            {
                return;
            }

            DialogResult = true;
            Close();
        }

        #endregion
    }
}
