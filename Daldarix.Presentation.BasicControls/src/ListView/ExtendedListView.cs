/*
 * Replaces the built-in mouse and keyboard selection of a WPF ListView with its own handling, and
 * turns gestures into bubbling routed events whose arguments carry the affected items. A left
 * press recorded in OnPreviewMouseLeftButtonDown sets shared fields: the pressed item, the press
 * point, and whether the press hit the list background. OnPreviewMouseMove reads those fields to
 * start either an item drag, which raises ListViewItemsDragEvent, or a rubber-band selection drawn
 * by a DragSelectionAdorner. OnMouseLeftButtonUp then settles the final selection and resets the
 * state. SelectedItemsList mirrors SelectedItems both ways, guarded by a flag so the two do not
 * update each other in a loop. GridView columns marked with AutoSize share whatever width the
 * other columns leave free.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Presentation.BasicControls.TreeView;
using Daldarix.Presentation.BasicControls.Helpers;



namespace Daldarix.Presentation.BasicControls.ListView
{
    public class ExtendedListView : System.Windows.Controls.ListView
    {
        /// <summary>
        /// Binds two-way by default. A value set from outside replaces the selection through
        /// SelectItems, and the control writes its own SelectedItems back here on every
        /// SelectionChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsListProperty =
            DependencyProperty.Register("SelectedItemsList",
                typeof(IList),
                typeof(ExtendedListView),
                new FrameworkPropertyMetadata(new ArrayList(),
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    SelectedItemsListPropertyChanged));

        /// <summary>
        /// When true, a right press on an item keeps the existing selection instead of reducing it
        /// to that item.
        /// </summary>
        public bool MultipleRightClick
        {
            get { return (bool)GetValue(MultipleRightClickProperty); }
            set { SetValue(MultipleRightClickProperty, value); }
        }

        public static readonly DependencyProperty MultipleRightClickProperty =
            DependencyProperty.Register("MultipleRightClick", typeof(bool), typeof(ExtendedListView),
                new PropertyMetadata(false));

        /// <summary>
        /// True from the first mouse move with the left button held after a press on the
        /// background, until the left button is released.
        /// </summary>
        bool dragSelectionInProgress;
        protected bool DragSelectionInProgress
        {
            get { return dragSelectionInProgress; }
            set { dragSelectionInProgress = value; }
        }

        /// <summary>
        /// Stored in content coordinates, shifted by the scroll offsets, so the rectangle's anchor
        /// stays on the same content if the list scrolls during the drag.
        /// </summary>
        Point dragSelectionStartPoint;
        /// <summary>
        /// Kept in content coordinates. After release it is set to zero width and height so the
        /// adorner draws nothing.
        /// </summary>
        Rect dragSelectionRect;
        DragSelectionAdorner dragSelectionAdorner;
        /// <summary>
        /// Kept in control coordinates and compared against the system minimum drag distances in
        /// OnPreviewMouseMove.
        /// </summary>
        Point dragDropStartPoint;
        ScrollViewer scrollViewer;
        /// <summary>
        /// The item pressed by the left button. While non-null, a mouse move past the drag
        /// threshold starts an item drag. It is cleared once a drag starts and on every left button
        /// up.
        /// </summary>
        ListViewItem itemUnderMouseAtMouseDown;
        /// <summary>
        /// Set only when the left press hit the list itself, not an item, scrollbar or button. It
        /// is what lets the next move with the button held start a rubber band.
        /// </summary>
        bool mouseDownLandedOnListViewBackground = false;
        /// <summary>
        /// Set while the control pushes its own SelectedItems into SelectedItemsList, so the
        /// property-changed callback does not feed the list back into SelectItems.
        /// </summary>
        bool internalSelectionChange;
        /// <summary>
        /// Guards against re-entering the drag start while mouse capture is being released.
        /// </summary>
        bool initiatingDrag = false;

        public ExtendedListView()
        {
            ClipToBounds = true;

            SizeChanged += ListViewSizeChanged;

            // Resolves to the private two-argument handler further down, not to the protected
            // override of the same name. Class handlers run before instance handlers, so the
            // override's focus step runs first.
            PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
            Loaded += ListViewLoaded;

            this.SelectionChanged += ExtendedListViewSelectionChanged;
        }



        void ListViewLoaded(object sender, RoutedEventArgs e)
        {
            // The adorner exists only if an adorner layer is found. Without one, drag-selection
            // still selects items, but no rectangle is drawn, because UpdateDragSelectionAdorner
            // checks for null.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer != null)
            {
                dragSelectionAdorner = new DragSelectionAdorner(this);
                dragSelectionAdorner.ScrollViewer = ScrollViewer;
                layer.Add(dragSelectionAdorner);
            }


            this.InputBindings.Add(new KeyBinding(ApplicationCommands.SelectAll, Key.A, ModifierKeys.Control));
        }


        // Allow attached double click to bind easier in markup
        public static void AddListViewItemDoubleClickHandler(DependencyObject d, ListViewItemsEventHandler handler)
        {
            // Handlers attach only to UIElements; any other DependencyObject is ignored without
            // error.
            UIElement element = d as UIElement;
            if (element != null)
            {
                element.AddHandler(ExtendedListView.ListViewItemDoubleClickEvent, handler);
            }
        }

        public static void RemoveListViewItemDoubleClickHandler(DependencyObject d, ListViewItemsEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
            {
                element.RemoveHandler(ExtendedListView.ListViewItemDoubleClickEvent, handler);
            }
        }

        /// <summary>
        /// Raised by a double click and by the Return key, carrying SelectedItems.
        /// </summary>
        public static readonly RoutedEvent ListViewItemDoubleClickEvent = EventManager.RegisterRoutedEvent("ListViewItemDoubleClick",
            RoutingStrategy.Bubble, typeof(ListViewItemsEventHandler), typeof(ExtendedListView));

        public static void AddListViewItemRightClickHandler(DependencyObject d, ListViewItemsEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
            {
                element.AddHandler(ExtendedListView.ListViewItemRightClickEvent, handler);
            }
        }

        public static void RemoveListViewItemRightClickHandler(DependencyObject d, ListViewItemsEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
            {
                element.RemoveHandler(ExtendedListView.ListViewItemRightClickEvent, handler);
            }
        }

        /// <summary>
        /// Raised on right button up when Shift is not held, carrying the selection left by the
        /// right press handling.
        /// </summary>
        public static readonly RoutedEvent ListViewItemRightClickEvent = EventManager.RegisterRoutedEvent("ListViewItemRightClick",
            RoutingStrategy.Bubble, typeof(ListViewItemsEventHandler), typeof(ExtendedListView));

        public static void AddListViewItemShiftRightClickHandler(DependencyObject d, ListViewItemsEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
            {
                element.AddHandler(ExtendedListView.ListViewItemShiftRightClickEvent, handler);
            }
        }

        public static void RemoveListViewItemShiftRightClickHandler(DependencyObject d, ListViewItemsEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
            {
                element.RemoveHandler(ExtendedListView.ListViewItemShiftRightClickEvent, handler);
            }
        }

        /// <summary>
        /// Same as the right-click event, but raised when Shift is held.
        /// </summary>
        public static readonly RoutedEvent ListViewItemShiftRightClickEvent = EventManager.RegisterRoutedEvent("ListViewItemShiftRightClick",
            RoutingStrategy.Bubble, typeof(ListViewItemsEventHandler), typeof(ExtendedListView));


        public static void AddListViewItemsDragHandler(DependencyObject d, ListViewItemsEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
            {
                element.AddHandler(ExtendedListView.ListViewItemsDragEvent, handler);
            }
        }

        public static void RemoveListViewItemsDragHandler(DependencyObject d, ListViewItemsEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
            {
                element.RemoveHandler(ExtendedListView.ListViewItemsDragEvent, handler);
            }
        }

        /// <summary>
        /// Raised once per drag gesture from OnPreviewMouseMove with the items to drag, and only
        /// when that list is not empty.
        /// </summary>
        public static readonly RoutedEvent ListViewItemsDragEvent = EventManager.RegisterRoutedEvent("ListViewItemsDrag",
            RoutingStrategy.Bubble, typeof(ListViewItemsEventHandler), typeof(ExtendedListView));


        /// <summary>
        /// Raised on every preview mouse move with a one-element list holding the hovered item's
        /// DataContext as IBaseDataModelViewModel, which is null if it is not of that type. It is
        /// raised with an empty list when no item is under the mouse and on mouse leave.
        /// </summary>
        public static readonly RoutedEvent ListViewItemMouseOverEvent = EventManager.RegisterRoutedEvent("ListViewItemMouseOver",
            RoutingStrategy.Bubble, typeof(ListViewItemsEventHandler), typeof(ExtendedListView));




        void ExtendedListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The flag brackets the assignment so SelectedItemsListPropertyChanged skips its
            // SelectItems call for this self-update.
            internalSelectionChange = true;
            SelectedItemsList = this.SelectedItems;
            internalSelectionChange = false;
        }

        static void SelectedItemsListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtendedListView treeView = d as ExtendedListView;
            // Only assignments from outside the control reach SelectItems.
            if (treeView != null && !treeView.internalSelectionChange)
            {
                treeView.SelectItems(treeView.SelectedItemsList);
            }
        }

        public IList SelectedItemsList
        {
            get { return (IList)GetValue(SelectedItemsListProperty); }
            set { SetValue(SelectedItemsListProperty, value); }
        }

        public void SelectItems(ICollection itemList)
        {
            // A null list leaves the selection empty. Otherwise the items are added in order and
            // only the first one is scrolled into view. For example, [a, b, c] selects all three
            // and scrolls to a.
            SelectedItems.Clear();
            if (itemList == null)
            {
                return;
            }
            bool scrolledIntoView = false;
            foreach (object item in itemList)
            {
                SelectedItems.Add(item);
                if (scrolledIntoView == false)
                {
                    ScrollIntoView(item);
                    scrolledIntoView = true;
                }
            }
        }

        /// <summary>
        /// Both bounds are inclusive, so (2, 5) covers four indices. Indices without a generated
        /// container are skipped, so with virtualization, items out of view are left out. Each item
        /// is added by its container's Content.
        /// </summary>
        void SelectItemsAtIndicies(int begin, int end)
        {
            SelectedItems.Clear();
            for (int i = begin; i <= end; i++)
            {
                ListViewItem item = ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (item != null)
                {
                    SelectedItems.Add(item.Content);
                }
            }
        }

        void SelectOnly(ListViewItem item)
        {
            // The handler is detached during Clear so the bound SelectedItemsList does not see an
            // empty intermediate state. The finally block reattaches it even if Clear throws, and
            // the Add below then reports the final one-item selection.
            SelectionChanged -= new SelectionChangedEventHandler(ExtendedListViewSelectionChanged);
            try
            {
                SelectedItems.Clear();
            }
            finally
            {
                SelectionChanged += new SelectionChangedEventHandler(ExtendedListViewSelectionChanged);
            }

            // Adds the container's DataContext. Focusing the container keeps arrow-key navigation
            // starting from this item.
            SelectedItems.Add(item.DataContext);
            item.Focus();
        }

        public object GetContainerForItem(object item)
        {
            // Returns null when no container has been generated for the item.
            return ItemContainerGenerator.ContainerFromItem(item);
        }

        public object GetItemDataAtPoint(Point p)
        {
            // Walks up the visual parents from the hit element until the item generator maps one
            // of them to a data item. It returns null if the walk reaches this control or nothing
            // was hit.
            UIElement element = InputHitTest(p) as UIElement;
            if (element != null)
            {
                object data = DependencyProperty.UnsetValue;
                while (data == DependencyProperty.UnsetValue)
                {
                    data = ItemContainerGenerator.ItemFromContainer(element);
                    if (data == DependencyProperty.UnsetValue)
                    {
                        element = VisualTreeHelper.GetParent(element) as UIElement;
                    }
                    if (element == this)
                    {
                        return null;
                    }
                }
                return data;
            }
            return null;
        }

        public FrameworkElement GetListViewObjectAtPoint(Point p)
        {
            // Climbs from the hit element to the nearest ListView, ListViewItem, ScrollBar or
            // ButtonBase. Callers act only when the result is this control or an item, so presses
            // on scrollbars or on buttons such as GridView column headers leave the selection
            // alone.
            FrameworkElement element = InputHitTest(p) as FrameworkElement;
            while (element != null)
            {
                if (element is System.Windows.Controls.ListView ||
                    element is ListViewItem ||
                    element is ScrollBar ||
                    element is ButtonBase)
                {
                    return element;
                }
                element = VisualTreeHelper.GetParent(element) as FrameworkElement;
            }
            return null;
        }

        protected ICollection<object> GetItemsUnderRect(Rect r)
        {
            List<object> items = new List<object>();
            // Runs a geometry hit test with the rectangle in control coordinates. The filter
            // records each ListViewItem's DataContext and skips its children, so elements inside
            // an item are not visited separately. Only items that have containers in the visual
            // tree can be found.
            Geometry clipGeometry = new RectangleGeometry(r);

            VisualTreeHelper.HitTest(this,
                target => {
                    if (target is ListViewItem)
                    {
                        items.Add(((ListViewItem)target).DataContext);
                        return HitTestFilterBehavior.ContinueSkipChildren;
                    }
                    return HitTestFilterBehavior.Continue;
                },
                result => HitTestResultBehavior.Continue,
                new GeometryHitTestParameters(clipGeometry));

            return items;
        }

        HitTestFilterBehavior HitTestFilterCallback(DependencyObject target)
        {
            return HitTestFilterBehavior.Continue;
        }

        HitTestResultBehavior HitTestResultCallback(HitTestResult result)
        {
            return HitTestResultBehavior.Stop;
        }

        protected ScrollViewer ScrollViewer
        {
            get
            {
                // The ScrollViewer is looked up in the visual tree on first access and then
                // cached.
                if (scrollViewer == null)
                {
                    scrollViewer = this.FindChild<ScrollViewer>();
                }
                return scrollViewer;
            }
        }

        protected Point ScreenLocationToCanvasLocation(Point p)
        {
            // Adds the scroll offsets. For example, (10, 20) with a vertical offset of 100 becomes
            // (10, 120).
            return new Point(p.X + ScrollViewer.HorizontalOffset, p.Y + ScrollViewer.VerticalOffset);
        }

        protected Point CanvasLocationToScreenLocation(Point p)
        {
            // The inverse of ScreenLocationToCanvasLocation, used to hit-test the stored rectangle
            // against what is shown now.
            return new Point(p.X - ScrollViewer.HorizontalOffset, p.Y - ScrollViewer.VerticalOffset);
        }

        void UpdateDragSelectionRectWithPoint(Point p)
        {
            // Normalizes the rectangle so that width and height are non-negative whatever the drag
            // direction. For example, a start of (50, 80) and a current point of (20, 100) give
            // x=20, y=80, width 30 and height 20.
            double x = Math.Min(dragSelectionStartPoint.X, p.X);
            double y = Math.Min(dragSelectionStartPoint.Y, p.Y);
            dragSelectionRect = 
                new Rect(x, 
                    y, 
                    Math.Abs(dragSelectionStartPoint.X - p.X), 
                    Math.Abs(dragSelectionStartPoint.Y - p.Y));
                
            UpdateDragSelectionAdorner();
        }

        void UpdateDragSelectionAdorner()
        {
            if (dragSelectionAdorner != null)
            {
                dragSelectionAdorner.SetDragSelectionRect(dragSelectionRect);
            }
        }

        public static bool GetAutoSize(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoSizeProperty);
        }

        public static void SetAutoSize(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoSizeProperty, value);
        }

        /// <summary>
        /// Attached to GridViewColumns. Columns set to true share the width left over by the other
        /// columns.
        /// </summary>
        public static readonly DependencyProperty AutoSizeProperty =
            DependencyProperty.RegisterAttached("AutoSize", typeof(bool), typeof(ExtendedListView),
                new UIPropertyMetadata(false));

        void ListViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Height-only changes do not affect column widths.
            if (!e.WidthChanged)
            {
                return;
            }
            UpdateGridViewColumns();
        }

        public void UpdateGridViewColumns()
        {
            if (View is GridView)
            {
            }
            else
            {
                return;
            }

            GridView gridView = View as GridView;

            // The running total collects the ActualWidth of the columns not marked AutoSize.
            List<GridViewColumn> autoColumns = new List<GridViewColumn>();
            double autoFillColumnsTotalWidth = 0;
            // Find all autofill columns, and sum up the widths of the other columns
            foreach (GridViewColumn column in gridView.Columns)
            {
                if ((bool)column.GetValue(AutoSizeProperty))
                {
                    autoColumns.Add(column);
                }
                else
                {
                    autoFillColumnsTotalWidth += column.ActualWidth;
                }
            }

            // The leftover width is split equally among the auto columns. For example, with
            // ActualWidth 500 and fixed columns of 100 and 150, two auto columns get 125 each.
            // With no auto columns the loop never runs, so there is no division by zero. A
            // negative share leaves the widths unchanged.
            foreach (GridViewColumn column in autoColumns)
            {
                double widthForAutoFillColumns = ActualWidth - autoFillColumnsTotalWidth;
                double widthForSingleAutoFillColumn = widthForAutoFillColumns / autoColumns.Count;
                if (widthForSingleAutoFillColumn >= 0)
                {
                    column.Width = widthForSingleAutoFillColumn;
                }
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Generated containers are ExtendedListViewItem, whose left-press override leaves
            // already-selected or Ctrl-clicked items to this control's handling.
            return new ExtendedListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListViewItem;
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);
            // Gives the list keyboard focus on a right press, so keyboard input reaches this list
            // afterwards.
            if (!IsKeyboardFocusWithin)
            {
                Focus();
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Cleared before the base call, so a later move with the button pressed again cannot
            // start a rubber band from a stale background press.
            mouseDownLandedOnListViewBackground = false;
            base.OnPreviewMouseLeftButtonUp(e);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Point p = e.MouseDevice.GetPosition(this);
            // The custom selection runs before the base preview handling.
            HandleMouseLeftButtonDown(p);
            base.OnPreviewMouseLeftButtonDown(e);
        }

        void HandleMouseLeftButtonDown(Point mousePoint)
        {
            // Per-press state is reset, so nothing from an earlier press carries over.
            itemUnderMouseAtMouseDown = null;
            mouseDownLandedOnListViewBackground = false;

            DragSelectionInProgress = false;

            FrameworkElement element = GetListViewObjectAtPoint(mousePoint);
            if (element == this)
            {
                // A plain press on the background clears the selection. With Shift or Ctrl held,
                // the selection is kept so that a rubber band can extend it.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0 &&
                    (Keyboard.Modifiers & ModifierKeys.Control) == 0)
                {
                    SelectedItems.Clear();
                }

                dragSelectionStartPoint = ScreenLocationToCanvasLocation(mousePoint);

                mouseDownLandedOnListViewBackground = true;
            }
            else if (element is ListViewItem)
            {
                // An item whose DataContext has an EnableDrag property holding false returns here
                // before it is recorded. Such a press changes no selection and cannot start a
                // drag.
                if (element.DataContext != null && element.DataContext.HasProperty("EnableDrag"))
                {
                    var enabled = element.DataContext.GetPropertyValue("EnableDrag");
                    if (enabled is bool && (bool)enabled == false)
                    {
                        return;
                    }
                }

                itemUnderMouseAtMouseDown = element as ListViewItem;
                dragDropStartPoint = mousePoint;
                // Ctrl toggles the pressed item's selection by its Content.
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    if (itemUnderMouseAtMouseDown.IsSelected)
                    {
                        SelectedItems.Remove(itemUnderMouseAtMouseDown.Content);
                    }
                    else
                    {
                        SelectedItems.Add(itemUnderMouseAtMouseDown.Content);
                    }
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                {
                    if (SelectedItems.Count > 0)
                    {
                        // The range runs between the index of the first selected item and the
                        // pressed index. If the first item's container is not realized, its index
                        // comes from Items instead. For example, first at 7 and pressed at 3
                        // selects 3 through 7. Equal indices change nothing.
                        object firstObject = SelectedItems[0];
                        DependencyObject firstContainer = ItemContainerGenerator.ContainerFromItem(firstObject);
                        int firstIndex = firstContainer != null
                            ? ItemContainerGenerator.IndexFromContainer(firstContainer)
                            : Items.IndexOf(firstObject);

                        int lastIndex = ItemContainerGenerator.IndexFromContainer(itemUnderMouseAtMouseDown);

                        if (firstIndex > lastIndex)
                        {
                            SelectItemsAtIndicies(lastIndex, firstIndex);
                        }
                        else if (lastIndex > firstIndex)
                        {
                            SelectItemsAtIndicies(firstIndex, lastIndex);
                        }
                    }
                    else
                    {
                        SelectOnly(itemUnderMouseAtMouseDown);
                    }
                }
                else if (!(itemUnderMouseAtMouseDown.IsSelected || 
                       SelectedItems.Contains(itemUnderMouseAtMouseDown.DataContext)))
                {
                    SelectOnly(itemUnderMouseAtMouseDown);
                }

                // Capture sends the following move and up events to the list even when the pointer
                // leaves it.
                CaptureMouse();
            }
        }

        /// <summary>
        /// The base is not called, so base mouse-down handling does not run here; selection on
        /// press is done in the preview handler.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            Point mousePoint = e.MouseDevice.GetPosition(this);

            FrameworkElement element = GetListViewObjectAtPoint(mousePoint);

            UIElement hitElement = this.InputHitTest(e.GetPosition(this)) as UIElement;
            ExtendedListViewItem listItem = hitElement != null 
                ? hitElement.GetVisualAncestor<ExtendedListViewItem>() 
                : null;
            if (listItem != null)
            {
                RaiseEvent(new ListViewItemsEventArgs(ExtendedListView.ListViewItemMouseOverEvent, new List<IBaseDataModelViewModel> { listItem.DataContext as IBaseDataModelViewModel }));
            }
            else
            {
                RaiseEvent(new ListViewItemsEventArgs(ExtendedListView.ListViewItemMouseOverEvent, new List<IBaseDataModelViewModel> {  }));
            }

            // An element whose EnableDrag is false stops the rest of the handling, unless a rubber
            // band is already in progress.
            if (!DragSelectionInProgress &&
                element?.DataContext != null && element.DataContext.HasProperty("EnableDrag"))
            {
                var enabled = element.DataContext.GetPropertyValue("EnableDrag");
                if (enabled is bool && (bool)enabled == false)
                {
                    return;
                }
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (DragSelectionInProgress)
                {
                    UpdateDragSelectionRectWithPoint(ScreenLocationToCanvasLocation(mousePoint));
                }
                else if (itemUnderMouseAtMouseDown != null)
                {
                    if (mousePoint.X == 0 && mousePoint.Y == 0)
                    {
                        // Form seemed to receive a "fake" MouseMove event when closing.
                        // Get mouse move with position (0,0), which was screwing everything up.
                        return;
                    }

                    // A drag starts once the movement on either axis exceeds the system threshold
                    // for that axis. Movement below both thresholds is treated as part of a click.
                    double dragDropHorizontalMovement = Math.Abs(mousePoint.X - dragDropStartPoint.X);
                    double dragDropVerticalMovement = Math.Abs(mousePoint.Y - dragDropStartPoint.Y);
                    if (dragDropHorizontalMovement > SystemParameters.MinimumHorizontalDragDistance
                        || dragDropVerticalMovement > SystemParameters.MinimumVerticalDragDistance)
                    {                        
                        if (initiatingDrag == true)
                        {
                            // May call releasemousecapture will call
                            // mouse move which indirectly calls this method.
                            // We're already in this method, no need to re-enter	
                            return;
                        }

                        // The flag is set only around ReleaseMouseCapture, because that call can
                        // raise a mouse move that re-enters this method.
                        initiatingDrag = true;

                        ReleaseMouseCapture();

                        initiatingDrag = false;

                        ArrayList itemsToDrag = new ArrayList();

                        // itemsToDrag copies the selection as it stands at this point. If the
                        // pressed item is not selected, the selection is then replaced by that
                        // item alone.
                        if ((SelectionMode == SelectionMode.Multiple) || (SelectionMode == SelectionMode.Extended))
                        {
                            itemsToDrag.AddRange(this.SelectedItems);

                            object itemForDroppedContainer = itemUnderMouseAtMouseDown.Content;
                            if (itemForDroppedContainer != null)
                            {
                                if (!this.SelectedItems.Contains(itemForDroppedContainer))
                                {
                                    this.SelectedItems.Clear();
                                    this.SelectedItems.Add(itemForDroppedContainer);
                                }
                                if (this.SelectedItems.Count == 0)
                                {
                                    itemsToDrag.Add(itemForDroppedContainer);
                                }
                            }
                        }
                        else
                        {
                            itemsToDrag.Add(this.SelectedItem);
                        }

                        // Cleared so further moves in the same gesture do not raise a second drag
                        // event.
                        itemUnderMouseAtMouseDown = null;

                        // raise drag event, only if the collection is not empty
                        if (itemsToDrag.Count > 0)
                        {
                            RaiseEvent(new ListViewItemsEventArgs(ExtendedListView.ListViewItemsDragEvent, itemsToDrag));
                            e.Handled = true;
                        }
                    }                
                }
                else if (mouseDownLandedOnListViewBackground)
                {
                    // The first move only switches into rubber-band mode and captures the mouse.
                    // The rectangle grows from the next move on.
                    DragSelectionInProgress = true;
                    this.CaptureMouse();
                    e.Handled = true;
                }
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Hover is cleared by raising the mouse-over event with an empty list. The base is not
            // called.
            e.Handled = true;
            RaiseEvent(new ListViewItemsEventArgs(ExtendedListView.ListViewItemMouseOverEvent, new List<IBaseDataModelViewModel> { }));
        }

        /// <summary>
        /// The base is not called when mouse capture changes.
        /// </summary>
        protected override void OnIsMouseCapturedChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            Point mousePoint = e.MouseDevice.GetPosition(this);

            if (DragSelectionInProgress)
            {
                // Find all items within the drag selection rect
                Rect selectionRect = new Rect(
                    CanvasLocationToScreenLocation(dragSelectionRect.Location), dragSelectionRect.Size);
                
                if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                {
                    // Select only items in selection rect
                    SetSelectedItems(GetItemsUnderRect(selectionRect));                    
                }
                else
                {
                    // else add items under drag selection rect to current selection
                    foreach (object item in GetItemsUnderRect(selectionRect))
                    {
                        SelectedItems.Add(item);
                    }
                }
                
                // A zero-size rectangle passed to the adorner hides the rubber band.
                dragSelectionRect.Width = 0;
                dragSelectionRect.Height = 0;
                
                DragSelectionInProgress = false;
                ReleaseMouseCapture();                                

                UpdateDragSelectionAdorner();
                InvalidateVisual();
            }
            else
            {
                FrameworkElement element = GetListViewObjectAtPoint(mousePoint);
                if (element == this)
                {
                    // A release on the background clears the selection unless Shift or Ctrl is
                    // held, matching the press handling.
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0 && 
                        (Keyboard.Modifiers & ModifierKeys.Control) == 0)
                    {
                        SelectedItems.Clear();
                    }
                    e.Handled = true;
                }
                else if (element is ListViewItem)
                {
                    ListViewItem newItemUnderMouse = (ListViewItem)element;
                    // With no recorded press item, for example a press blocked by EnableDrag, the
                    // release target is selected alone unless it is already selected.
                    if (itemUnderMouseAtMouseDown == null)
                    {
                        if (!SelectedItems.Contains(newItemUnderMouse.DataContext))
                        {
                            SelectOnly(newItemUnderMouse);                            
                        }
                    }
                    else if ((Keyboard.Modifiers & ModifierKeys.Control) == 0 &&
                            (Keyboard.Modifiers & ModifierKeys.Shift) == 0 &&
                            (object.Equals(itemUnderMouseAtMouseDown, newItemUnderMouse)))
                    {
                        // A press and release on the same item without modifiers and without a
                        // drag reduces a multi-selection that the press kept. For example, with A,
                        // B and C selected, clicking B leaves only B.
                        SelectOnly(itemUnderMouseAtMouseDown);
                    }
                }
            }

            // Cleared on every release, so the next press starts from a clean state.
            itemUnderMouseAtMouseDown = null;

            base.OnMouseLeftButtonUp(e);
        }


        void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var visualChild = GetListViewObjectAtPoint(e.GetPosition(this));
            var listbox = visualChild as System.Windows.Controls.ListView;
            var item = visualChild as ListViewItem;

            // A right press on the background clears the selection only when exactly one item is
            // selected.
            if (listbox != null)
            {
                if (SelectedItems.Count == 1)
                {
                    this.SelectedItems.Clear();
                }
            }
            else if (item != null)
            {
                // With MultipleRightClick false, the item becomes the only selection. With it
                // true, a right press on an already selected item keeps the selection, and an
                // unselected item is set as SelectedItem.
                if (!MultipleRightClick)
                {
                    SelectOnly(item);
                }


                if (!item.IsSelected)
                {
                    this.SelectedItem = item.DataContext;
                }
            }
            e.Handled = true; // Skip other handlers of the right button down.
        }



        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
            {
                // SelectedItems is passed as it stands after the right press handling.
                RaiseEvent(new ListViewItemsEventArgs(ListViewItemRightClickEvent, SelectedItems));
            }
            else
            {
                RaiseEvent(new ListViewItemsEventArgs(ListViewItemShiftRightClickEvent, SelectedItems));
            }


            base.OnMouseRightButtonUp(e);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            ListViewItemsEventArgs args = new ListViewItemsEventArgs(ListViewItemDoubleClickEvent, SelectedItems);
            RaiseEvent(args);
            // The base double-click handling runs only if no handler marked the event handled.
            if (args.Handled)
            {
                return;
            }
            else
            {
                base.OnMouseDoubleClick(e);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Home, Page Up and Page Down are dropped entirely; the base never sees them.
            if (e.Key == Key.Home || 
                e.Key == Key.Prior || 
                e.Key == Key.Next)
            {
                return;
            }

            if (e.Key == Key.Return)
            {
                // Return raises the same event as a double click. The base still runs afterwards.
                ListViewItemsEventArgs args = new ListViewItemsEventArgs(ListViewItemDoubleClickEvent, SelectedItems);
                RaiseEvent(args);
                e.Handled = true;
            }

            base.OnKeyDown(e);

            // After the base moves focus, the focused item becomes the only selection, so Shift
            // with an arrow key does not extend the range.
            if (e.Key == Key.Left || 
                e.Key == Key.Right || 
                e.Key == Key.Up || 
                e.Key == Key.Down) 
            {
                IInputElement element = Keyboard.FocusedElement;
                if (element is System.Windows.Controls.ListViewItem)
                {                      
                    SelectOnly(element as System.Windows.Controls.ListViewItem);
                }
                e.Handled = true;
            }
        }
    }
}
