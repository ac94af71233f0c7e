/*
 * A WPF TreeView that adds multi-selection, row stripes numbered across the whole flattened tree,
 * right-click and reorder routed events, and an estimate of how deep the tree can nest. Mouse
 * handlers build a fresh selection list and assign it to SelectedItemsList. Its change callback
 * then walks every realized container and sets IsSelected from list membership, while a flag stops
 * the callback from re-entering. Container preparation, loading and generator status changes
 * re-run the alternation indexing. That indexing flattens visible realized containers depth-first
 * and hooks each one's generator, so children that appear on expansion are indexed too. Lookups
 * recurse through each container's own GetContainerForItem, so items without a realized container
 * are not seen by selection or indexing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Presentation.BasicControls.ListView;

namespace Daldarix.Presentation.BasicControls.TreeView
{
    public class ExtendedTreeView : System.Windows.Controls.TreeView
    {
        #region Members

        /// <summary>
        /// Container hit by the latest left-button press or release; null when the hit missed an
        /// item or found a TreeViewItem of another type.
        /// </summary>
        private ExtendedTreeViewItem itemUnderMouseAtMouseDown;
        /// <summary>
        /// Newest container handed out by GetContainerForItemOverride whose Loaded event has not
        /// fired yet; OnRootLoaded consumes it to measure MaxDepth.
        /// </summary>
        private ExtendedTreeViewItem pendingRoot;
        /// <summary>
        /// Non-public instance property looked up by reflection on the runtime type;
        /// SetIsSelectionChangeActive writes through it and relies on the lookup having found it.
        /// </summary>
        private readonly System.Reflection.PropertyInfo IsSelectionChangeActiveProperty;
        /// <summary>
        /// True while SelectedItemsListPropertyChanged pushes a list into the containers, so a
        /// nested change of the property during that push is ignored.
        /// </summary>
        private bool internalSelectionChange;

        /// <summary>
        /// Estimated deepest nesting. It is reset to 0 whenever a container is generated and stays
        /// 0 until the pending container loads and is measured.
        /// </summary>
        public int MaxDepth { get; private set; }

        /// <summary>
        /// Maps each data item to the container last prepared for it; a re-prepared item's entry is
        /// replaced rather than added twice.
        /// </summary>
        private readonly Dictionary<object, DependencyObject> itemToContainerMap = new Dictionary<object, DependencyObject>();
        /// <summary>
        /// Holds the last measured root container's DataContext weakly, so the tree does not keep
        /// that data alive.
        /// </summary>
        private WeakReference rootItem = new WeakReference(null);

        #endregion


        #region Constructors

        public ExtendedTreeView()
        {
            ClipToBounds = true;
            AllowDrop = true;

            // Recycling reuses containers for other items, which is why
            // PrepareContainerForItemOverride replaces map entries and re-runs indexing on every
            // preparation.
            SetValue(VirtualizingPanel.IsVirtualizingProperty, true);
            SetValue(VirtualizingPanel.VirtualizationModeProperty, VirtualizationMode.Recycling);

            PreviewMouseRightButtonDown += PreviewMouseRightButtonDownHandler;
            IsSelectionChangeActiveProperty = GetType().GetProperty("IsSelectionChangeActive", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            // On load the first full indexing pass runs and the generator hooks are attached.
            Loaded += OnItemsLoaded;
        }

        #endregion

        #region Custom Routed Events

        /// <summary>
        /// Bubbles upward from this tree view, so ancestors can open a menu for the selection; it
        /// is raised from OnMouseRightButtonUp.
        /// </summary>
        public static readonly RoutedEvent TreeViewItemRightClickEvent =
            EventManager.RegisterRoutedEvent("TreeViewItemRightClick", RoutingStrategy.Bubble,
                typeof(TreeViewItemsEventHandler), typeof(ExtendedTreeView));

        /// <summary>
        /// Attaches a handler for the right-click event to any UIElement; a d that is not a
        /// UIElement is ignored.
        /// </summary>
        public static void AddListViewItemRightClickHandler(DependencyObject d, TreeViewItemsEventHandler handler)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
                uie.AddHandler(TreeViewItemRightClickEvent, handler);
        }

        /// <summary>
        /// Detaches a handler added by the helper above; again a non-UIElement is ignored.
        /// </summary>
        public static void RemoveListViewItemRightClickHandler(DependencyObject d, TreeViewItemsEventHandler handler)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
                uie.RemoveHandler(TreeViewItemRightClickEvent, handler);
        }

        /// <summary>
        /// Direct routing: only handlers on this tree view receive it, and MessageDrop raises it.
        /// </summary>
        public static readonly RoutedEvent ReorderItemsEvent =
            EventManager.RegisterRoutedEvent("ReorderItems", RoutingStrategy.Direct,
                typeof(ReorderItemsEventHandler), typeof(ExtendedTreeView));

        public event ReorderItemsEventHandler ReorderItems
        {
            add { AddHandler(ReorderItemsEvent, value); }
            remove { RemoveHandler(ReorderItemsEvent, value); }
        }

        #endregion


        #region Custom Dependency Properties

        /// <summary>
        /// Number of stripes used for AbsoluteAlternationIndex; 0 (the default) or a negative value
        /// gives every row index 0.
        /// </summary>
        public static readonly DependencyProperty AbsoluteAlternationCountProperty =
            DependencyProperty.Register("AbsoluteAlternationCount", typeof(int), typeof(ExtendedTreeView),
                new PropertyMetadata(0));

        public int AbsoluteAlternationCount
        {
            get { return (int)GetValue(AbsoluteAlternationCountProperty); }
            set { SetValue(AbsoluteAlternationCountProperty, value); }
        }

        /// <summary>
        /// Binds two-way by default, so a bound list receives each new selection. The default
        /// ArrayList in the metadata is one instance shared by all trees, and the helpers here
        /// never mutate the current list but always assign a new one.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsListProperty =
            DependencyProperty.Register("SelectedItemsList", typeof(IList), typeof(ExtendedTreeView),
                new FrameworkPropertyMetadata(new ArrayList(),
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    SelectedItemsListPropertyChanged));

        public IList SelectedItemsList
        {
            get { return (IList)GetValue(SelectedItemsListProperty); }
            set { SetValue(SelectedItemsListProperty, value); }
        }

        /// <summary>
        /// The callback runs only when the property gets a different value, which is why every
        /// selection helper assigns a new list instance.
        /// </summary>
        private static void SelectedItemsListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtendedTreeView treeView = d as ExtendedTreeView;
            if (treeView == null || treeView.internalSelectionChange)
                return;

            treeView.internalSelectionChange = true;
            treeView.SetSelectedItems(treeView.SelectedItemsList);
            treeView.internalSelectionChange = false;
        }

        #endregion


        #region Tree Selection

        /// <summary>
        /// Gathers data item to container pairs depth-first: each realized container at this level
        /// is added, then its own CollectAllItems adds its descendants. The loop returns at the
        /// first item without a container, so later siblings at that level are skipped.
        /// </summary>
        private void CollectAllItems(Dictionary<object, ExtendedTreeViewItem> allItems)
        {
            foreach (var item in Items)
            {
                var c = GetContainerForItem(item);
                if (c == null)
                    return;

                allItems.Add(item, c);
                if (c != null && c.Items != null)
                    c.CollectAllItems(allItems);
            }
        }

        /// <summary>
        /// Marks every collected container selected exactly when the list contains its data item
        /// (IList.Contains, so Equals decides); items without a realized container are not touched.
        /// </summary>
        public void SetSelectedItems(IList selectedItems)
        {
            SetIsSelectionChangeActive(true);
            var allItems = new Dictionary<object, ExtendedTreeViewItem>();
            CollectAllItems(allItems);

            foreach (var item in allItems.Keys)
                allItems[item].IsSelected = selectedItems.Contains(item);

            SetIsSelectionChangeActive(false);
        }

        public void SetIsSelectionChangeActive(bool active)
        {
            IsSelectionChangeActiveProperty.SetValue(this, active, null);
        }

        /// <summary>
        /// Copies the current list and appends the item, even when the item is already present.
        /// </summary>
        public void AddToSelection(object item)
        {
            ArrayList list = new ArrayList(SelectedItemsList) { item };
            SelectedItemsList = list; // force UI refresh
        }

        /// <summary>
        /// ArrayList.Remove drops only the first match; when the item is absent, an unchanged copy
        /// is still assigned.
        /// </summary>
        public void RemoveFromSelection(object item)
        {
            ArrayList list = new ArrayList(SelectedItemsList);
            list.Remove(item);
            SelectedItemsList = list; // force UI refresh
        }

        public void ClearSelection()
        {
            SelectedItemsList = new ArrayList();  // force UI refresh
        }

        /// <summary>
        /// The new selection holds just this item, which is null when GetItemFromContainer found
        /// nothing.
        /// </summary>
        public void SelectOnly(object item)
        {
            ArrayList list = new ArrayList { item };
            SelectedItemsList = list; // force UI refresh
        }

        /// <summary>
        /// The realized tree item of a data item at any depth; null when it has none.
        /// </summary>
        public System.Windows.Controls.TreeViewItem ContainerFromItem(object item)
        {
            return ContainerFromItem(this, item);
        }

        /// <summary>
        /// Checks this level's generator first, then searches each realized child container
        /// depth-first; children without a realized container are skipped, so an item in an
        /// unrealized branch yields null.
        /// </summary>
        private static System.Windows.Controls.TreeViewItem ContainerFromItem(ItemsControl parent, object item)
        {
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is System.Windows.Controls.TreeViewItem container)
                return container;
            foreach (var child in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(child) is ItemsControl childContainer
                    && ContainerFromItem(childContainer, item) is System.Windows.Controls.TreeViewItem found)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Both ends are inclusive and index top-level positions only; unrealized containers or
        /// containers of another type are skipped, and each realized one contributes its
        /// DataContext.
        /// </summary>
        private void SelectItemsAtIndicies(int begin, int end)
        {
            ArrayList list = new ArrayList();
            for (int index = begin; index <= end; index++)
            {
                var item = ItemContainerGenerator.ContainerFromIndex(index) as ExtendedTreeViewItem;
                if (item != null)
                    list.Add(item.DataContext);
            }
            SelectedItemsList = list;
        }

        /// <summary>
        /// Walks visible rows via GetNextVisibleTreeViewItem from firstItem until lastItem, then
        /// appends lastItem; callers pass two different rows, top row first. Example: for rows A,
        /// B, C, D, the range B..D adds B and C, stops when the next row is D, then adds D, giving
        /// [B, C, D]. If the walk runs out first, lastItem is still appended.
        /// </summary>
        private void SelectItemsRange(ExtendedTreeViewItem firstItem, ExtendedTreeViewItem lastItem)
        {
            ArrayList list = new ArrayList();

            var item = firstItem;
            do
            {
                list.Add(item.DataContext);
                item = item.GetNextVisibleTreeViewItem();
            } while (item != null && item != lastItem);
            list.Add(lastItem.DataContext);

            SelectedItemsList = list;
        }

        #endregion


        #region TreeView Overrides

        /// <summary>
        /// Unhooks the previous pending container so only the newest one measures depth on load;
        /// MaxDepth and rootItem stay reset until that happens.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            if (pendingRoot != null)
            {
                pendingRoot.Loaded -= OnRootLoaded;
                pendingRoot = null;
            }

            pendingRoot = new ExtendedTreeViewItem(new WeakReference(this));
            pendingRoot.Loaded += OnRootLoaded;

            MaxDepth = 0;
            rootItem.Target = null;

            return pendingRoot;
        }

        /// <summary>
        /// Data items that already are ExtendedTreeViewItem are displayed directly, without a
        /// wrapping container.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ExtendedTreeViewItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            // Dictionary.Add throws on a duplicate key, so an entry left from an earlier
            // preparation of the same item is removed first.
            if (itemToContainerMap.ContainsKey(item))
                itemToContainerMap.Remove(item);

            itemToContainerMap.Add(item, element);

            // A new container shifts the flattened order, so all stripe indices are recomputed.
            ReEvaluateAbsoluteAlternationIndex();
        }

        /// <summary>
        /// Finds a container at any depth: this level's generator first, then each realized
        /// top-level container's own search. A container found here gets its generator hooked, and
        /// removing before adding keeps exactly one subscription however often the lookup runs.
        /// </summary>
        private ExtendedTreeViewItem GetContainerForItem(object item)
        {
            var selectedContainer = ItemContainerGenerator.ContainerFromItem(item) as ExtendedTreeViewItem;
            if (selectedContainer != null && selectedContainer != DependencyProperty.UnsetValue)
            {
                selectedContainer.ItemContainerGenerator.StatusChanged -= OnItemContainerGeneratorStatusChanged;
                selectedContainer.ItemContainerGenerator.StatusChanged += OnItemContainerGeneratorStatusChanged;

                return selectedContainer;
            }


            for (int i = 0; i < Items.Count; i++)
            {
                var treeViewItem = ItemContainerGenerator.ContainerFromIndex(i) as ExtendedTreeViewItem;
                if (treeViewItem != null)
                {
                    selectedContainer = treeViewItem.GetContainerForItem(item);
                    if (selectedContainer != null && selectedContainer != DependencyProperty.UnsetValue)
                        return selectedContainer;
                }
            }


            return null;
        }

        /// <summary>
        /// When a watched generator finishes creating containers, such as after a node expands,
        /// stripes are recomputed and every container now in the flat list is hooked, again
        /// remove-then-add to avoid double subscriptions.
        /// </summary>
        void OnItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (((System.Windows.Controls.ItemContainerGenerator)sender).Status == GeneratorStatus.ContainersGenerated)
            {
                var allEnumerated = ReEvaluateAbsoluteAlternationIndex();
                foreach (var enumItems in allEnumerated)
                {
                    enumItems.ItemContainerGenerator.StatusChanged -= OnItemContainerGeneratorStatusChanged;
                    enumItems.ItemContainerGenerator.StatusChanged += OnItemContainerGeneratorStatusChanged;
                }
            }
        }

        /// <summary>
        /// The first pass on load attaches hooks with a plain +=, while later passes use
        /// remove-then-add.
        /// </summary>
        private void OnItemsLoaded(object sender, RoutedEventArgs e)
        {
            var allEnumerated = ReEvaluateAbsoluteAlternationIndex();
            foreach (var enumItems in allEnumerated)
                enumItems.ItemContainerGenerator.StatusChanged += OnItemContainerGeneratorStatusChanged;
        }

        /// <summary>
        /// Numbers the visible realized containers in depth-first display order as i %
        /// AbsoluteAlternationCount. Example: with a count of 2, root A with expanded child A1, and
        /// then root B, the indices are A=0, A1=1, B=0, so stripes alternate row by row regardless
        /// of depth.
        /// </summary>
        private List<ExtendedTreeViewItem> ReEvaluateAbsoluteAlternationIndex()
        {
            List<ExtendedTreeViewItem> allContainers = new List<ExtendedTreeViewItem>();
            foreach (var item in ItemContainerGenerator.Items)
            {
                FillFlatList(item, allContainers);
            }

            // Apply the indices starting at this tree view root
            int alternationCount = AbsoluteAlternationCount;
            for (int i = 0; i < allContainers.Count; i++) // do not use foreach as List can change
            {
                allContainers[i].AbsoluteAlternationIndex = alternationCount > 0 ? i % alternationCount : 0;
            }

            return allContainers;
        }

        /// <summary>
        /// Resolves data to its container through the parent container when one is given, otherwise
        /// from the tree. A missing or non-Visible container ends that branch, so hidden nodes and
        /// their subtrees take no index.
        /// </summary>
        void FillFlatList(object data, List<ExtendedTreeViewItem> flatList, ExtendedTreeViewItem container = null)
        {
            ExtendedTreeViewItem tvItem;
            if (container != null)
                tvItem = container.GetContainerForItem(data);
            else
                tvItem = GetContainerForItem(data);

            if (tvItem == null || tvItem.Visibility != Visibility.Visible)
                return;

            flatList.Add(tvItem);
            foreach (object item in tvItem.ItemContainerGenerator.Items)
            {
                FillFlatList(item, flatList, tvItem);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns the outermost container above the item's container; null when the item has no
        /// realized container.
        /// </summary>
        private TreeViewItem GetTopLevelContainerForDataItem(object item)
        {
            var selectedContainer = GetContainerForItem(item);
            if (selectedContainer == null)
                return null;
            return GetTopLevelContainer(selectedContainer);
        }

        /// <summary>
        /// Climbs through FindParent until this tree's generator recognizes the reached parent as
        /// one of its own containers, keeping the last ExtendedTreeViewItem passed; a top-level
        /// container is returned as is.
        /// </summary>
        private ExtendedTreeViewItem GetTopLevelContainer(ExtendedTreeViewItem treeViewItem)
        {
            var selectedItem = ItemContainerGenerator.ItemFromContainer(treeViewItem);
            while (selectedItem == null || selectedItem == DependencyProperty.UnsetValue)
            {
                var parent = treeViewItem.FindParent();
                if (parent != null)
                {
                    selectedItem = ItemContainerGenerator.ItemFromContainer(parent);
                    if (parent is ExtendedTreeViewItem)
                        treeViewItem = parent as ExtendedTreeViewItem;
                }
            }

            return treeViewItem;
        }

        /// <summary>
        /// Gives a container's depth-first row position, matched by DataContext, or -1 when it is
        /// null or not found. Example: with roots A (children A1, A2) and B, searching B counts
        /// A1=1, A2=2, then the step past A gives 3, and B matches at 3. Each unrealized top-level
        /// slot counts as one row.
        /// </summary>
        private int GetVisibleIndexOfContainer(ExtendedTreeViewItem treeViewItem)
        {
            // get all items, ignore collapsed ones
            // follow selected item
            if (treeViewItem == null)
                return -1;

            int index = 0;
            ExtendedTreeViewItem me = null;
            for (int i = 0; i < Items.Count; i++)
            {
                var item = ItemContainerGenerator.ContainerFromIndex(i) as ExtendedTreeViewItem;
                if (item == null)
                {
                    ++index;
                    continue;
                }
                me = GetTreeViewItemWithContext(item, treeViewItem.DataContext, ref index);
                if (me != null)
                    break;
                ++index;
            }
            if (me != null)
                return index;
            return -1;
        }

        /// <summary>
        /// Compares DataContext by reference and bumps index once per child before descending; a
        /// child without a container ends this parent's search with null.
        /// </summary>
        private ExtendedTreeViewItem GetTreeViewItemWithContext(ExtendedTreeViewItem parent, object dataContext, ref int index)
        {
            if (parent.DataContext == dataContext)
                return parent;


            foreach (object item in parent.Items)
            {
                ++index;
                var treeViewItem = GetContainerForItem(item);
                if (treeViewItem == null)
                    return null;
                
                var found = GetTreeViewItemWithContext(treeViewItem, dataContext, ref index);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the container's DataContext when set. Otherwise, for a container that is its own
        /// item, it returns the container itself, found via the generator or by scanning top-level
        /// containers; null when neither applies.
        /// </summary>
        private object GetItemFromContainer(TreeViewItem container)
        {
            if (container.DataContext != null)
                return container.DataContext;

            var item = ItemContainerGenerator.ItemFromContainer(container) as ExtendedTreeViewItem;
            if (item != null && item != DependencyProperty.UnsetValue)
                return item;

            for (int i = 0; i < Items.Count; i++)
            {
                var treeViewItem = ItemContainerGenerator.ContainerFromIndex(i) as ExtendedTreeViewItem;
                if (treeViewItem == container)
                    return treeViewItem;
            }
            return null;
        }

        /// <summary>
        /// Climbs visual parents from the hit element to the first TreeView, TreeViewItem or
        /// ScrollBar; returns null when nothing is hit or a parent is not a FrameworkElement. A
        /// ScrollBar result lets callers leave the selection alone.
        /// </summary>
        public FrameworkElement GetTreeViewObjectAtPoint(Point p)
        {
            // Iterate the visual tree to get the visual item at this position.
            for (var currentElement = InputHitTest(p) as FrameworkElement; currentElement != null; currentElement = VisualTreeHelper.GetParent(currentElement) as FrameworkElement)
            {
                if (currentElement is System.Windows.Controls.TreeView || currentElement is System.Windows.Controls.TreeViewItem || currentElement is ScrollBar)
                    return currentElement;
            }
            return null;
        }

        #endregion

        #region Clicking & Selecting treeView items

        /// <summary>
        /// Completes a press deferred by OnPreviewMouseLeftButtonDown: a plain release over an item
        /// while several are selected narrows the selection to that item; with Ctrl or Shift held
        /// nothing changes.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            var mousePosition = e.MouseDevice.GetPosition(this);
            itemUnderMouseAtMouseDown = null;

            var hitFrameworkElement = GetTreeViewObjectAtPoint(mousePosition);
            if (hitFrameworkElement is System.Windows.Controls.TreeViewItem)
            {
                itemUnderMouseAtMouseDown = hitFrameworkElement as ExtendedTreeViewItem;
                // A TreeViewItem of another type ends handling here, before the base handler is
                // called.
                if (itemUnderMouseAtMouseDown == null)
                    return;

                // if not held then clear selection
                if ((Keyboard.Modifiers & ModifierKeys.Control) == 0 && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                {
                    if (SelectedItemsList.Count > 1)
                        SelectOnly(GetItemFromContainer(itemUnderMouseAtMouseDown));
                }
            }

            base.OnPreviewMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Picks the selection action for a press: the empty tree area clears the selection unless
        /// Ctrl or Shift is held, Ctrl toggles the item, and Shift selects a range. A press on an
        /// item already within a selection of two or more waits for mouse-up, so a drag can carry
        /// them all. Anything else selects only the item, and a ScrollBar hit matches no branch.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var mousePosition = e.MouseDevice.GetPosition(this);
            itemUnderMouseAtMouseDown = null;

            var hitFrameworkElement = GetTreeViewObjectAtPoint(mousePosition);
            if (hitFrameworkElement == this)
            {
                // if not held, then clear selection
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0 && (Keyboard.Modifiers & ModifierKeys.Control) == 0)
                    ClearSelection();
            }
            else if (hitFrameworkElement is System.Windows.Controls.TreeViewItem)
            {
                itemUnderMouseAtMouseDown = hitFrameworkElement as ExtendedTreeViewItem;

                // If Control is pressed, toggle the selection of the current item
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && itemUnderMouseAtMouseDown != null)
                {
                    if (itemUnderMouseAtMouseDown.IsSelected)
                        RemoveFromSelection(GetItemFromContainer(itemUnderMouseAtMouseDown));
                    else
                        AddToSelection(GetItemFromContainer(itemUnderMouseAtMouseDown));
                }

                    // If Shift is pressed, select the range
                else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                {
                    // The first entry of the list is the range anchor; with nothing selected,
                    // Shift-click acts like a plain click.
                    if (SelectedItemsList.Count > 0)
                    {
                        // pick root item
                        var firstSelectedItem = SelectedItemsList[0];

                        var firstIndex = GetVisibleIndexOfContainer(GetContainerForItem(firstSelectedItem));
                        var lastIndex = GetVisibleIndexOfContainer(itemUnderMouseAtMouseDown);

                        // An index of -1 or equal indices (clicking the anchor again) leave the
                        // selection as is; otherwise the range is passed top row first.
                        if (firstIndex >= 0 && lastIndex >= 0)
                        {
                            if (firstIndex > lastIndex)
                            {
                                var firstItem = GetContainerForItem(firstSelectedItem);
                                SelectItemsRange(itemUnderMouseAtMouseDown, firstItem);
                            }
                            else if (lastIndex > firstIndex)
                            {
                                var lastItem = GetContainerForItem(firstSelectedItem);
                                SelectItemsRange(lastItem, itemUnderMouseAtMouseDown);
                            }
                        }
                    }
                    else
                    {
                        SelectOnly(GetItemFromContainer(itemUnderMouseAtMouseDown));
                    }
                }

                    // already selected items > 1 and select item is already selected->don't select it until mouse up
                else if (SelectedItemsList.Count >= 2 && IsSelectedItemPartOfSelectedItemsList(hitFrameworkElement))
                {
                    // delaying the selection because this item might hold a collection in a drag and drop operation 
                }

                    // If no key is pressed, clear the list and the select item
                else
                    SelectOnly(GetItemFromContainer(itemUnderMouseAtMouseDown));
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Compares each selected entry with the element's DataContext by reference, not by Equals.
        /// </summary>
        private bool IsSelectedItemPartOfSelectedItemsList(FrameworkElement selectedItem)
        {
            return SelectedItemsList.OfType<object>().Any(o => o == selectedItem.DataContext);
        }

        #endregion

        #region Context Menu

        /// <summary>
        /// Adjusts selection before the menu opens: a press outside any item clears it, an
        /// unselected item becomes the only selection, and an already selected item keeps a
        /// multi-selection so the menu covers all of it. A ScrollBar hit changes nothing, and the
        /// press is marked handled so it goes no further.
        /// </summary>
        private void PreviewMouseRightButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            var point = e.GetPosition(this);
            var obj = GetTreeViewObjectAtPoint(point);

            if (obj == null || obj is System.Windows.Controls.TreeView)
                SelectedItemsList = new ArrayList();
            else if (obj is System.Windows.Controls.TreeViewItem)
            {
                TreeViewItem item = obj as System.Windows.Controls.TreeViewItem;
                if (!item.IsSelected)
                {
                    ArrayList list = new ArrayList();
                    list.Add(item.DataContext);
                    SelectedItemsList = list;
                }
            }

            Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Raised on release, after the press handler has set the selection; the args carry the
        /// current SelectedItemsList.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // wait for the mouse release event to raise the context menu.
            RaiseEvent(new ListViewItemsEventArgs(TreeViewItemRightClickEvent, SelectedItemsList));

            base.OnMouseRightButtonUp(e);
        }

        #endregion


        /// <summary>
        /// Raises ReorderItems with the current selection, the target's ReorderType, and its
        /// DataContext as IBaseDataModelViewModel, which is null when the DataContext is of another
        /// type.
        /// </summary>
        public void MessageDrop(ExtendedTreeViewItem target)
        {
            ReorderItemsEventArgs reorderEvent = new ReorderItemsEventArgs(ReorderItemsEvent, SelectedItemsList, target.ReorderType, target.DataContext as IBaseDataModelViewModel);
            RaiseEvent(reorderEvent);
        }


        public bool IsDragging { get; set; }

        /// <summary>
        /// Measures MaxDepth once the pending container loads. The stride is 2 plus the visual
        /// steps from the container's templated ItemsPresenter up to it; the container and its
        /// ancestors are counted; then the division is done. Example: a presenter 3 steps below
        /// gives stride 5, and 20 elements from the container to the top give (240 - 20) / 5 = 44.
        /// </summary>
        private void OnRootLoaded(object sender, RoutedEventArgs e)
        {
            ExtendedTreeViewItem root = pendingRoot;
            pendingRoot = null;
            root.Loaded -= OnRootLoaded;

            // Find the ItemsPresenter in our template
            ItemsPresenter itemsPresenter = null;
            // The callback asks to stop at the first ItemsPresenter templated by the container and
            // otherwise resets the variable. When none is found, it stays null and MaxDepth
            // remains 0.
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
                MaxDepth = (240 - treeAncestors) / stride;

                rootItem = new WeakReference(root.DataContext);
            }
        }
    }
}
