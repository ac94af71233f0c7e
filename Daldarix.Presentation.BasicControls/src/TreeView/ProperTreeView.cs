using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls.TreeView
{
    /// <summary>
    /// TreeView that mirrors its selected item into BindableSelectedItem on every selection change.
    /// </summary>
    public class ProperTreeView : System.Windows.Controls.TreeView
    {
        private int maxDepth;
        private ProperTreeViewItem pendingRoot;
        private WeakReference rootItem = new WeakReference(null);

        public ProperTreeView()
        {
            RequestBringIntoView += TreeView_RequestBringIntoView;
            SelectedItemChanged += TreeView_SelectedItemChanged;
        }

        /// <summary>
        /// Marking every request handled stops the ScrollViewer from scrolling to items as they are
        /// selected or focused.
        /// </summary>
        void TreeView_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// NewValue is null when the selection is cleared or the selected item is removed.
        /// </summary>
        void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            BindableSelectedItem = e.NewValue;
        }

        #region BindableSelectedItem
        /// <summary>
        /// Not registered with BindsTwoWayByDefault, so a two-way binding must set Mode explicitly.
        /// </summary>
        public static readonly DependencyProperty BindableSelectedItemProperty =
    DependencyProperty.Register("BindableSelectedItem", typeof(object), typeof(ProperTreeView),
            new UIPropertyMetadata(null, OnBindableSelectedItemChanged));

        public object BindableSelectedItem
        {
            get { return GetValue(BindableSelectedItemProperty); }
            set { SetValue(BindableSelectedItemProperty, value); }
        }

        static void OnBindableSelectedItemChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            ((ProperTreeView)d).OnBindableSelectedItemChanged(e);
        }
        #endregion

        public int MaxDepth
        {
            get { return maxDepth; }
        }

        /// <summary>
        /// Same rule as in ExtendedTreeView: only the newest top-level container is measured, and
        /// maxDepth reads 0 until Loaded fires.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            if (pendingRoot != null)
            {
                pendingRoot.Loaded -= OnRootLoaded;
                pendingRoot = null;
            }

            pendingRoot = new ProperTreeViewItem(new WeakReference(this));
            pendingRoot.Loaded += OnRootLoaded;

            maxDepth = 0;
            rootItem.Target = null;

            return pendingRoot;
        }

        /// <summary>
        /// Same estimate: maxDepth = (240 - treeAncestors) / stride. Example: stride 12 and 60
        /// ancestors give 180 / 12 = 15.
        /// </summary>
        private void OnRootLoaded(object sender, RoutedEventArgs e)
        {
            ProperTreeViewItem root = pendingRoot;
            pendingRoot = null;
            root.Loaded -= OnRootLoaded;

            // Find the ItemsPresenter in our template
            ItemsPresenter itemsPresenter = null;
            VisualTreeHelper2.EnumerateTree(root, null, (visual, misc) =>
            {
                itemsPresenter = visual as ItemsPresenter;
                if (itemsPresenter != null && itemsPresenter.TemplatedParent == root)
                    return HitTestResultBehavior.Stop;

                itemsPresenter = null;
                return HitTestResultBehavior.Continue;
            }, null);

            if (itemsPresenter != null)
            {
                // The Border inside our template
                int stride = 2;
                DependencyObject item = itemsPresenter;
                while (item != root)
                {
                    // Count the number of elements in the "stride"
                    ++stride;
                    item = VisualTreeHelper.GetParent(item);
                }

                // Count how many ancestors we have in the overall TreeView
                int treeAncestors = 0;
                while (item != null)
                {
                    // Count the ancestors for this root
                    ++treeAncestors;
                    item = VisualTreeHelper.GetParent(item);
                }

                // Approximate our max depth
                // (A TreeViewItem actually has about 18-25 visuals in its hierarchy,
                // but then there's a bunch of "chrome" shared across all of them,
                // so we reduce our accuracy a tad).
                maxDepth = (240 - treeAncestors) / stride;

                rootItem = new WeakReference(root.DataContext);
            }
        }

        // <!> BUG: Using WPF implementation TreeView keeps the whole branch of the selected item expanded (not reflecting chagend isExpanded Values) 
        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (SelectedItem != null && SelectedItem != BindableSelectedItem)
            {
                SetValue(BindableSelectedItemProperty, SelectedItem);

                // Set the IsSelected property to force the TreeViewItem to update its Style.
                ProperTreeViewItem item = ItemContainerGenerator.ContainerFromItem(SelectedItem) as ProperTreeViewItem;
                if (item != null)
                    item.IsSelected = true;
            }
        }

        private void OnBindableSelectedItemChanged(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
