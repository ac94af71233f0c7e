/*
 * Extends a tree view item with drag-reorder hit testing, keyboard navigation and recursive
 * container lookup. Assigning MousePosition classifies the pointer against the header's height
 * into a ReorderType and then raises MousePositionChanged, so listeners already see the new
 * ReorderType. Arrow keys move focus and selection between realized containers through the private
 * sibling helpers, and the newly selected data item is pushed to the enclosing ExtendedTreeView.
 * Child containers are generated as ExtendedTreeViewItem with a deeper indent, so the whole tree
 * below shares these behaviours. Container lookups and navigation only see containers the
 * generators have realized, and unrealized nodes yield null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Presentation.BasicControls;


namespace Daldarix.Presentation.BasicControls.TreeView;

[DebuggerDisplay("ExtendedTreeViewItem: {DataContext} ({Items.Count} Children)")]
public class ExtendedTreeViewItem : ProperTreeViewItem
{
    /// <summary>
    /// Added to the parent's Indent for each generated child container. For example, a grandchild
    /// of an item with Indent 0 gets 24.
    /// </summary>
    private const int DEFAULT_TREEVIEW_INDENT = 12;

    /// <summary>
    /// Only writes through the MousePosition property run the drop-target classification and raise
    /// the event. A binding or a direct SetValue on this property skips both.
    /// </summary>
    public static readonly DependencyProperty MousePositionProperty =
        DependencyProperty.Register(
            name: "MousePosition",
            propertyType: typeof(Point),
            ownerType: typeof(ExtendedTreeViewItem),
            typeMetadata: new PropertyMetadata(defaultValue: new Point(x: 0, y: 0)));

    public static readonly DependencyProperty AbsoluteAlternationIndexProperty =
        DependencyProperty.Register(
            name: "AbsoluteAlternationIndex",
            propertyType: typeof(int),
            ownerType: typeof(ExtendedTreeViewItem),
            typeMetadata: new PropertyMetadata(defaultValue: 0));

    /// <summary>
    /// Height of the top and bottom bands of the header that count as Before and Below. With the
    /// default 0, the Before band shrinks to Y &lt;= 0.
    /// </summary>
    public static readonly DependencyProperty DropTargetEdgeHeightProperty =
        DependencyProperty.Register(
            name: "DropTargetEdgeHeight",
            propertyType: typeof(double),
            ownerType: typeof(ExtendedTreeViewItem),
            typeMetadata: new PropertyMetadata(defaultValue: 0.0));

    /// <summary>
    /// Raised after ReorderType has been recomputed, and carries the new position.
    /// </summary>
    public event EventHandler<Point> MousePositionChanged;

    private ContentPresenter _header;
    /// <summary>
    /// The nearest ExtendedTreeView ancestor. It is looked up on the first key navigation that
    /// moves selection and reused afterwards.
    /// </summary>
    private ExtendedTreeView parentTreeView = null;

    /// <summary>
    /// The weak reference to the owning tree goes to the base and is handed to every child
    /// container this item generates. AllowDrop makes the item accept drops.
    /// </summary>
    public ExtendedTreeViewItem(WeakReference treeView)
        : base(treeView)
    {
        this.AllowDrop = true;
    }

    /// <summary>
    /// The mouse position of the TreeViewItem
    /// </summary>
    public Point MousePosition
    {
        get => (Point) GetValue(dp: MousePositionProperty);
        set
        {
            // The early return keeps an unchanged position from re-running classification and
            // firing the event again.
            if (MousePosition == value)
                return;

            SetValue(
                dp: MousePositionProperty,
                value: value);

            // Order matters: ReorderType is updated before the MousePositionChanged handlers run,
            // so they can read it.
            DetermineDropTarget();
            MousePositionChanged?.Invoke(
                sender: this,
                e: value);
        }
    }

    public int AbsoluteAlternationIndex
    {
        get => (int) GetValue(dp: AbsoluteAlternationIndexProperty);
        set => SetValue(
            dp: AbsoluteAlternationIndexProperty,
            value: value);
    }

    /// <summary>
    /// Attempt to retrieve the framework control
    /// </summary>
    public ContentPresenter HeaderControl
    {
        get
        {
            // The first ContentPresenter descendant is cached once found. While none is found, for
            // example before the template is applied, every access searches again.
            if (_header == null)
                _header = this.GetVisualDescendent<ContentPresenter>();
            return _header;
        }
    }

    /// <summary>
    /// Determines the drop target of the treeview item based on the current mouse position of the TreeViewItem
    /// </summary>
    private void DetermineDropTarget()
    {
        var topPosition = DropTargetEdgeHeight;
        // Example: with DropTargetEdgeHeight 5 and a 30-high header on an item with children, top
        // is 5 and bottom is 30 - 5 - 2 = 23. So Y 4 gives Before, Y 23 gives Below and Y 10 gives
        // Above.
        var bottomPosition = HeaderControl.ActualHeight - DropTargetEdgeHeight;

        // Need to differentiate between scroll and collapse/expand
        if (HasItems)
            bottomPosition -= 2;

        if (MousePosition.Y <= topPosition)
            ReorderType = ReorderType.Before;
        else
        {
            if (MousePosition.Y >= bottomPosition)
                ReorderType = ReorderType.Below;
            else
            {
                if (MousePosition.Y > topPosition && MousePosition.Y < bottomPosition)
                    ReorderType = ReorderType.Above;
                else
                {
                    // Only reached when a comparison cannot be made, such as with NaN, since the
                    // branches above cover every other value.
                    ReorderType = ReorderType.None;
                }
            }
        }
    }

    public double DropTargetEdgeHeight
    {
        get => (double) GetValue(DropTargetEdgeHeightProperty);
        set => SetValue(DropTargetEdgeHeightProperty,
            value);
    }

    /// <summary>
    /// Set only by DetermineDropTarget, so it reflects the last position assigned through
    /// MousePosition.
    /// </summary>
    public ReorderType ReorderType { get; private set; }

    /// <summary>
    /// Collect all of the items in the item source of the specified TreeView node.
    /// This method is executed recursively.
    /// </summary>
    /// <param name="allItems">The dictionary where all source items will be saved.</param>
    public void CollectAllItems(Dictionary<object, ExtendedTreeViewItem> allItems)
    {
        foreach (var item in this.Items)
        {
            // The first item without a realized container ends the walk of this whole level, so
            // later siblings and their subtrees are not collected. Dictionary.Add throws if the
            // same item is met twice.
            ExtendedTreeViewItem eTvi = this.GetContainerForItem(item);
            // Break the loop it reach  unloaded node
            if (eTvi == null)
                return;
            allItems.Add(item, eTvi);
            if (eTvi != null && eTvi.Items != null)
                eTvi.CollectAllItems(allItems);
        }
    }

    #region Overrides

    public override string ToString()
    {
        return $"{GetType().Name} Items.Count:{Items.Count} Header:{Header}";
    }

    protected override void OnSelected(RoutedEventArgs e)
    {
        // Marking the event handled stops it from bubbling to ancestor items and the tree view.
        // The base selection handling is not invoked.
        e.Handled = true;
        this.BringIntoView();
    }

    protected override System.Windows.DependencyObject GetContainerForItemOverride()
    {
        // Each generated child shares the owning tree reference and sits DEFAULT_TREEVIEW_INDENT
        // deeper than this item.
        return new ExtendedTreeViewItem(this.TreeView)
        {
            Indent = Indent + DEFAULT_TREEVIEW_INDENT,
        };
    }

    protected override bool IsItemItsOwnContainerOverride(object item)
    {
        // Items that are already ExtendedTreeViewItem are shown as they are; anything else gets a
        // container from GetContainerForItemOverride.
        return item is ExtendedTreeViewItem;
    }

    /// <summary>
    /// Moves focus and selection as if the visible nodes were a flat list. Only Home and the four
    /// arrow keys are handled, the base implementation is never called, and any exception during
    /// navigation is swallowed.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        try
        {
            ExtendedTreeViewItem tviNext = null;
            // The logical parent: the owning ExtendedTreeViewItem, or the tree view for top-level
            // items.
            var itemsControl = ItemsControl.ItemsControlFromItemContainer(container: this);

            if (e.Key == Key.Home)
            {
                HandleHomeKey();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Left)
            {
                IsExpanded = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                IsExpanded = true;
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                // On the first child, Up goes to the parent item. For a top-level item the parent
                // is the tree view, so the cast yields null and nothing moves.
                if (itemsControl.ItemContainerGenerator.IndexFromContainer(container: this) == 0)
                    tviNext = itemsControl as ExtendedTreeViewItem;
                else
                {
                    var tviPrevious = GetPreviousNodeAtSameLevel(item: this);
                    // Otherwise Up lands on the deepest last visible descendant of the previous
                    // sibling. For example, if sibling B is expanded, its last child B3 is
                    // expanded, and B3's last child is B3b, the target is B3b.
                    tviNext = GetLastVisibleChildNodeOf(item: tviPrevious);
                }

                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                if (IsExpanded && Items.Count > 0)
                    tviNext = ItemContainerGenerator.ContainerFromIndex(index: 0) as ExtendedTreeViewItem;
                else
                {
                    tviNext = GetNextNodeAtSameLevel(item: this);

                    // With no next sibling, the loop climbs ancestor items until one has a next
                    // sibling. If none does, tviNext stays null and selection does not change.
                    if (tviNext == null)
                    {
                        var parent = itemsControl as ExtendedTreeViewItem;
                        while (tviNext == null && parent != null)
                        {
                            tviNext = GetNextNodeAtSameLevel(item: parent);
                            parent = ItemsControl.ItemsControlFromItemContainer(container: parent) as ExtendedTreeViewItem;
                        }
                    }
                }

                e.Handled = true;
            }

            if (tviNext != null)
            {
                tviNext.Focus();
                tviNext.IsSelected = true;
                if(parentTreeView == null)
                  parentTreeView = this.GetVisualAncestor<ExtendedTreeView>();
                var dataContext = tviNext.DataContext;
                if (parentTreeView != null && dataContext != null)
                {
                    // The data item is also passed to the tree view's SelectOnly, so the tree's
                    // own selection matches the focused container.
                    parentTreeView.SelectOnly(item: dataContext);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Runs each RoutedCommand that the main window both has a CommandBinding for and binds to an
    /// unmodified Home KeyBinding, with parameter 0 and this item as target. A command matched by
    /// several bindings runs once per matching pair.
    /// </summary>
    private void HandleHomeKey()
    {
        var window = Application.Current.MainWindow;

        foreach (CommandBinding cb in window.CommandBindings)
        {
            var command = cb.Command as RoutedCommand;
            if (command == null)
                continue;
            foreach (InputBinding inputBinding in window.InputBindings)
            {
                if (inputBinding.Command != command)
                    continue;
                var keyBinding = inputBinding as KeyBinding;
                if (keyBinding == null)
                    continue;

                if (keyBinding.Key == Key.Home &&
                         keyBinding.Modifiers == ModifierKeys.None)
                {
                    command.Execute(0, this);
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Returns the container for the child node item: can be used to determine container.IsSelected, for example.
    /// IMPORTANT NOTE: for leaf node this method returns NULL.
    /// </summary>
    public ExtendedTreeViewItem GetContainerForItem(object item)
    {
        // Try to get with the generator
        var eTvi = this.ItemContainerGenerator.ContainerFromItem(item) as ExtendedTreeViewItem;
        if (eTvi != null && eTvi != DependencyProperty.UnsetValue)
            return eTvi;

        // CAlling up may be a long process for big tree, but it still necessary for complex tree hierarchy
        for (var i = 0; i < this.Items.Count; i++)
        {
            // If this level has no container for the item, each realized child container is
            // searched depth first. The result can therefore be a descendant at any depth;
            // unrealized branches are skipped, and null is returned when nothing matches.
            if (this.ItemContainerGenerator.ContainerFromIndex(index: i) is ExtendedTreeViewItem tvi)
            {
                eTvi = tvi.GetContainerForItem(item);
                if (eTvi != null && eTvi != DependencyProperty.UnsetValue)
                    return eTvi;
            }
        }

        return null;
    }

    /// <summary>
    /// ExtendedTreeViewItem.GetItemFromContainer deviate from TreeViewItem.GetItemFromContainer in that it
    /// returns whatever is in it's DataContext, which allows item virtualisation
    /// </summary>
    public object GetItemFromContainer(TreeViewItem container)
    {
        // A non-null DataContext wins, so for a generated container this is normally the bound
        // data item.
        if (container.DataContext != null)
            return container.DataContext;

        // Try to get with the generator
        var eTvi = this.ItemContainerGenerator.ItemFromContainer(container: container) as ExtendedTreeViewItem;
        // The cast only succeeds when the item is its own container, in which case that container
        // is returned.
        if (eTvi != null && eTvi != DependencyProperty.UnsetValue)
            return eTvi;

        // CAlling up may be a long process for big tree, but it still necessary for complex tree hierarchy
        for (var i = 0; i < this.Items.Count; i++)
        {
            // Last resort: returns the container itself if it is one of this item's realized
            // direct children.
            if (this.ItemContainerGenerator.ContainerFromIndex(index: i) is ExtendedTreeViewItem tvi && tvi == container)
            {
                return tvi;
            }
        }

        return null;
    }

    public ItemsControl FindParent()
    {
        DependencyObject parent = this;

        do
        {
            // Climbs visual parents one at a time, passing over template parts such as panels and
            // presenters. It stops at the first ExtendedTreeViewItem or ExtendedTreeView, and the
            // result is null when neither is an ancestor.
            parent = VisualTreeHelper.GetParent(reference: parent);
        }
        // Stop at the first containing tree item or tree view
        while (parent != null && !(parent is ExtendedTreeViewItem) && !(parent is ExtendedTreeView));

        return parent as ItemsControl;
    }

    public int GetSiblingTreeViewItemCount()
    {
        var p = FindParent();

        // The count includes this item itself, and is 0 when there is no tree parent.
        if (p != null)
            return p.Items.Count;
        else
            return 0;
    }

    public ExtendedTreeViewItem GetNextSiblingTreeViewItem()
    {
        var parent = FindParent();

        if (parent != null)
        {
            var index = parent.ItemContainerGenerator.IndexFromContainer(container: this) + 1;

            // Null for the last child, and also when the next sibling's container has not been
            // realized.
            if (index < parent.Items.Count)
                return parent.ItemContainerGenerator.ContainerFromIndex(index: index) as ExtendedTreeViewItem;
        }

        return null;
    }

    public ExtendedTreeViewItem GetNextVisibleTreeViewItem()
    {
        // If the item's expanded and has children, the next tvi is the first child tvi
        if (this.Items.Count > 0 && this.IsExpanded)
            return this.ItemContainerGenerator.ContainerFromIndex(index: 0) as ExtendedTreeViewItem;

        var tvi = GetNextSiblingTreeViewItem();

        if (tvi != null)
            return tvi;

        var parent = FindParent();

        while (parent != null)
        {
            // Climbs ancestor items and returns the first next sibling found. Reaching the tree
            // view ends the search with null, because this was the last visible item.
            if (parent is ExtendedTreeViewItem parentParent)
            {
                var parentParentTvi = parentParent.GetNextSiblingTreeViewItem();

                if (parentParentTvi == null)
                    parent = parentParent.FindParent();
                else
                    return parentParentTvi;
            }
            else
                break;
        }

        return null;
    }

    public void SetIsSelectionChangeActive(bool active)
    {
        // Looks up the non-public instance property on the runtime type by reflection. If it
        // cannot be found, GetProperty returns null and the call throws NullReferenceException.
        this.GetType().GetProperty("IsSelectionChangeActive",
            System.Reflection.BindingFlags.Instance |
            System.Reflection.BindingFlags.NonPublic)
            .SetValue(obj: this,
                value: active,
                index: null);
    }

    /// <summary>
    /// Sets IsSelected on every realized descendant container to whether its item is in
    /// selectedItems, so items missing from the list are deselected. Subtrees without realized
    /// containers are left as they were.
    /// </summary>
    public void SetSelectedItems(IList selectedItems)
    {
        foreach (var item in Items)
        {
            ExtendedTreeViewItem viewItem = GetContainerForItem(item);
            if (viewItem != null)
            {
                viewItem.IsSelected = selectedItems.Contains(item);
                viewItem.SetSelectedItems(selectedItems);
            }
        }
    }

    #region Private Methods

    private ExtendedTreeViewItem GetPreviousNodeAtSameLevel(ExtendedTreeViewItem item)
    {
        if (item == null)
            return null;

        ExtendedTreeViewItem tviResult = null;
        var itemsControl = ItemsControl.ItemsControlFromItemContainer(container: item);

        if (itemsControl != null)
        {
            var index = itemsControl.ItemContainerGenerator.IndexFromContainer(container: item);

            // Null for the first child.
            if (index != 0)
                tviResult = itemsControl.ItemContainerGenerator.ContainerFromIndex(index: index - 1) as ExtendedTreeViewItem;
        }

        return tviResult;
    }

    private ExtendedTreeViewItem GetLastVisibleChildNodeOf(ExtendedTreeViewItem item)
    {
        var tviResult = item;
        // Descends through the last child while the node is expanded and has children. It ends
        // with null if that child's container is not realized.
        while (tviResult != null && tviResult.Items.Count > 0 && tviResult.IsExpanded)
            tviResult = tviResult.ItemContainerGenerator.ContainerFromIndex(index: tviResult.Items.Count - 1) as ExtendedTreeViewItem;

        return tviResult;
    }

    private ExtendedTreeViewItem GetNextNodeAtSameLevel(ExtendedTreeViewItem item)
    {
        if (item == null)
            return null;

        ExtendedTreeViewItem tviResult = null;
        var itemsControl = ItemsControl.ItemsControlFromItemContainer(container: item);

        if (itemsControl != null)
        {
            var index = itemsControl.ItemContainerGenerator.IndexFromContainer(container: item);

            // Null for the last child.
            if (index != itemsControl.Items.Count - 1)
                tviResult = itemsControl.ItemContainerGenerator.ContainerFromIndex(index: index + 1) as ExtendedTreeViewItem;
        }

        return tviResult;
    }
    #endregion
}
