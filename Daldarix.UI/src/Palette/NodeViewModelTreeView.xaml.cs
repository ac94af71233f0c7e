/*
 * Turns the inner treeView into both a drag source and a drop target for its selected items,
 * ignoring any drag that carries plain text. A left-button press records a start point, and a move
 * past the drag threshold starts DoDragDrop with the selection list under this control's own data
 * format. During drag enter and drag over, DecideDropTarget hit-tests the pointer and stores the
 * item container, the target group and canDrop in fields. The dragged adorner and the highlight
 * adorner follow those fields. On drop and in ReorderModelItems, the stored container and group
 * decide where the items go.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Adorners;
using Daldarix.Presentation.BasicControls.TreeView;
using Daldarix.Presentation.BasicControls.Helpers;

namespace Daldarix.UI.Palette
{
    /// <summary>
    /// Interaction logic for NodeViewModelTreeView.xaml
    /// </summary>
    public partial class NodeViewModelTreeView : UserControl
    {
        #region Properties

         /// <summary>
         /// Named format used both to package the selection in the DataObject and to recognise it
         /// in drag events, so drags from other sources never get this control's adorners;
         /// GetDataFormat registers the name if it is not yet known.
         /// </summary>
         readonly DataFormat dataFormat = DataFormats.GetDataFormat("NodeViewModelTreeView");

        /// <summary>
        /// Dependency property for EmptyTreeView content.
        /// </summary>
        public static readonly DependencyProperty EmptyTreeViewProperty =
            DependencyProperty.Register("EmptyTreeView", typeof(FrameworkElement), typeof(NodeViewModelTreeView));

        /// <summary>
        /// Gets or sets the empty tree view.
        /// </summary>
        /// <value>The empty tree view.</value>
        public FrameworkElement EmptyTreeView
        {
            get { return (FrameworkElement)GetValue(EmptyTreeViewProperty); }
            set { SetValue(EmptyTreeViewProperty, value); }
        }

        /// <summary>
        /// Dependency property for DragDrop data template.
        /// </summary>
        public static readonly DependencyProperty DragDropTemplateProperty =
            DependencyProperty.Register(
                "DragDropTemplate", typeof(DataTemplate), typeof(NodeViewModelTreeView), new PropertyMetadata(null));

        /// <summary>
        ///  Gets or sets the DataTemplate to use for drag drop.
        /// </summary>
        /// <value>The drag drop template.</value>
        public DataTemplate DragDropTemplate
        {
            get { return (DataTemplate) GetValue(DragDropTemplateProperty); }
            set { SetValue(DragDropTemplateProperty, value); }
        }

        #endregion

        #region Members
        static readonly ILog Log = LogManager.GetLogger();
        /// <summary>
        /// Set only by a left press outside a scrollbar, and cleared on release or after a drag
        /// finishes; a mouse move can start a drag only while it is true.
        /// </summary>
        private bool isMouseLeftButtonDown;
        /// <summary>
        /// Stored in this control's coordinates so it can be compared with the position read in the
        /// mouse-move handler.
        /// </summary>
        private Point dragStartPoint;
        private DragAdorner draggedAdorner;
        private DropTargetHighlightAdorner highlightAdorner;
        /// <summary>
        /// Container under the pointer from the last DecideDropTarget call; it becomes null when
        /// the hit element has no item ancestor but is kept when the hit test finds nothing.
        /// </summary>
        private ExtendedTreeViewItem targetItemContainer;
        /// <summary>
        /// Set only when the target is not a pattern, and reset to null when the drag data is not a
        /// non-empty list.
        /// </summary>
        private IPartParentViewModel targetGroup;
        /// <summary>
        /// Result of the last drop check; early returns in DecideDropTarget leave it unchanged.
        /// </summary>
        private bool canDrop;

        #endregion

        #region Construction

       
        public NodeViewModelTreeView()
        {
            InitializeComponent();
            Loaded += OnNodeViewModelTreeViewLoaded;
        }

        /// <summary>
        /// Subscribes to the tunnelling Preview events so the control sees mouse and drag input
        /// before the tree items do.
        /// </summary>
        private void OnNodeViewModelTreeViewLoaded(object sender, RoutedEventArgs e)
        {
            // Set up the DragDrop
            treeView.AllowDrop = true;

            // Handle dragging
            treeView.PreviewMouseLeftButtonDown += HandleTreeViewItemPreviewMouseLeftButtonDown;
            treeView.PreviewMouseLeftButtonUp += HandleTreeViewItemPreviewMouseLeftButtonUp;
            treeView.PreviewMouseMove += HandleTreeViewItemPreviewMouseMove;

            // Handle dropping
            treeView.PreviewDrop += HandleTreeViewPreviewDrop;
            treeView.PreviewDragEnter += HandleTreeViewPreviewDragEnter;
            treeView.PreviewDragOver += HandleTreeViewPreviewDragOver;
            treeView.PreviewDragLeave += HandleTreeViewPreviewDragLeave;
        }

        #endregion

        #region Event Handelrs

        /// <summary>
        /// A drop needs a container found by DecideDropTarget, and text drops are left unhandled
        /// for other handlers. After the drop the selection is cleared and both adorners removed,
        /// so the next drag starts fresh.
        /// </summary>
        private void HandleTreeViewPreviewDrop(object sender, DragEventArgs e)
        {
            if (targetItemContainer == null)
                return;
            if (e.Data.GetDataPresent(DataFormats.Text))
                return;
            treeView.MessageDrop(targetItemContainer);
            treeView.SelectedItemsList.Clear();
            RemoveDraggedAdorner();
            RemoveHighlightAdorner();
            e.Handled = true;
        }

        private void HandleTreeViewPreviewDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Text))
                return;
            // The as-cast yields null for foreign data, so adorners are untouched, but the event
            // is still marked handled.
            var partsRecord = e.Data.GetData(dataFormat.Name) as IList;
            DecideDropTarget(e);

            // If the drag data is a parts drop then hide the default drop adorner
            if (partsRecord != null)
            {
                ShowDraggedAdorner(e.GetPosition(this));
                if (canDrop)
                {
                    HandleHighlightAdornerPosition();
                }
                else
                {
                    RemoveHighlightAdorner();
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same as drag enter, plus edge auto-scroll; any non-null data in this format shows the
        /// adorner, while DecideDropTarget also demands an IList.
        /// </summary>
        private void HandleTreeViewPreviewDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Text))
                return;
            var partsRecord = e.Data.GetData(dataFormat.Name);
            DecideDropTarget(e);

            // If the drag data is a parts drop then hide the default drop adorner
            if (partsRecord != null)
            {
                ShowDraggedAdorner(e.GetPosition(this));
                
                if (canDrop)
                {
                    HandleHighlightAdornerPosition();
                }
                else
                {
                    RemoveHighlightAdorner();
                }
            }

            // Whilst here - see if we need to scroll the listview
            var scrollViewer = sender as FrameworkElement;
            if (scrollViewer != null)
            {
                //now we see if we are near the edges of the scrollviewer, and if so we scroll. This helps with 
                //drag and drop when the scrollviewer  is not fully expanded.

                var verticalPos = e.GetPosition(scrollViewer).Y;
                // Example: with the tree 400 high, a pointer at Y=30 lies within 60 of the top and
                // scrolls up 20, Y=350 exceeds 340 and scrolls down 20, and Y=200 does nothing.
                // Each DragOver event moves by 20, so the scroll rate follows how often the event
                // fires.
                double dragMargin = 60;
                double scrollBarSpeed = 20;

                var scroller = scrollViewer.GetVisualDescendent<ScrollViewer>();
                if (scroller != null)
                {
                    if (verticalPos < dragMargin)
                    {
                        scroller.ScrollToVerticalOffset(scroller.VerticalOffset - scrollBarSpeed);//if we hit probably scroll up
                    }
                    else if (verticalPos > scrollViewer.ActualHeight - dragMargin)
                    {
                        scroller.ScrollToVerticalOffset(scroller.VerticalOffset + scrollBarSpeed);//probably scroll down
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Only the highlight is removed here; the dragged adorner stays until a drop or until
        /// DoDragDrop returns.
        /// </summary>
        private void HandleTreeViewPreviewDragLeave(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(dataFormat.Name) != null)
            {
                RemoveHighlightAdorner();
            }

            e.Handled = true;
        }

        /// <summary>
        /// A press on a scrollbar must not arm a drag, or dragging the thumb would start moving
        /// items.
        /// </summary>
        private void HandleTreeViewItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Check if the original source was the scrollbar - if so return
            if (IsScrollBar(e.OriginalSource))
                return;
            isMouseLeftButtonDown = true;
            dragStartPoint = e.GetPosition(this);
        }

        private void HandleTreeViewItemPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isMouseLeftButtonDown = false;
        }

        private void HandleTreeViewItemPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag needs the button to be held and at least one selected item; if a TextBox has
            // keyboard focus, text selection wins instead.
            if (!isMouseLeftButtonDown || treeView.SelectedItemsList.Count == 0)
                return;

            // If the mouse is moving over a textbox do not initiate a drag
            if (Keyboard.FocusedElement is TextBox)
                return;

            Point currentPosition = e.GetPosition(this);

            // Check that the mouse moved by a margin to check for dragging
            if (!DragDropController.IsMovementBigEnoughToDrag(dragStartPoint, currentPosition))
                return;

            var item = new DataObject(dataFormat.Name, treeView.SelectedItemsList);
            // DoDragDrop returns only when the drag ends, so the cleanup after it runs once per
            // drag, whether or not a drop happened.
            DragDrop.DoDragDrop(treeView, item, DragDropEffects.Move);
            RemoveDraggedAdorner();
            isMouseLeftButtonDown = false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The adorner is created lazily on the first valid target, then retargeted and redrawn
        /// only when the container changes, not on every DragOver.
        /// </summary>
        private void HandleHighlightAdornerPosition()
        {
            if (targetItemContainer == null) return;

            if (highlightAdorner == null)
            {
                highlightAdorner = new DropTargetHighlightAdorner(targetItemContainer);
            }

            if (targetItemContainer != highlightAdorner.VisualTargetItem)
            {
                highlightAdorner.VisualTargetItem = targetItemContainer;
                highlightAdorner.InvalidateVisual();
            }
        }

        private void RemoveHighlightAdorner()
        {
            if (highlightAdorner == null) return;
            // Nulling the field after detaching makes the next valid target build a new adorner.
            highlightAdorner.Detatch();
            highlightAdorner = null;
        }

        /// <summary>
        /// Only the first call creates the adorner and sets IsDragging; later calls just move it to
        /// the pointer, in this control's coordinates.
        /// </summary>
        private void ShowDraggedAdorner(Point currentPosition)
        {
            if (draggedAdorner == null)
            {
                var layer = AdornerLayer.GetAdornerLayer(this);
                // Width of the widest realised container among the selected items; unrealised
                // items give no container and are dropped by OfType. Appending double.MinValue
                // keeps Max from throwing on an empty sequence, so with no containers the width is
                // double.MinValue.
                var maxWidth = treeView.SelectedItemsList.OfType<object>().Select(x => treeView.ContainerFromItem(x))
                    .OfType<FrameworkElement>().Select(x => x.ActualWidth).Concat(new [] { double.MinValue })
                    .Max();
                
                draggedAdorner = new DragAdorner(treeView.SelectedItemsList, DragDropTemplate, treeView, layer, maxWidth);
                treeView.IsDragging = true;
            }

            draggedAdorner.SetPosition(currentPosition.X, currentPosition.Y);
        }

        private void RemoveDraggedAdorner()
        {
            if (draggedAdorner == null) return;
            draggedAdorner.Detach();
            draggedAdorner = null;
            // Clears the tree's dragging flag that ShowDraggedAdorner set, keeping the two in
            // step.
            treeView.IsDragging = false;
        }

        /// <summary>
        /// Fills targetItemContainer, targetGroup and canDrop, and sets Effects to None for any
        /// invalid target. An empty tree returns at once, leaving Effects and all fields unchanged.
        /// </summary>
        private void DecideDropTarget(DragEventArgs e)
        {
            if(this.treeView.Items.Count == 0) return;

            var partsRecord = e.Data.GetData(dataFormat.Name) as IList;
            if (partsRecord == null || partsRecord.Count <= 0)
            {
                targetGroup = null;
                e.Effects = DragDropEffects.None;
                return;
            }

            // Verify that this is a valid drop and then store the drop target information on the item
            var targetElement = treeView.InputHitTest(e.GetPosition(treeView)) as UIElement;
            if (targetElement == null)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            targetItemContainer = targetElement.GetVisualAncestor<ExtendedTreeViewItem>();
            if (targetItemContainer == null)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            // Stores a translated pointer position on the container, for use by the tree's own
            // drop handling.
            targetItemContainer.MousePosition = this.TranslatePoint(e.GetPosition(treeView), targetItemContainer);

            // A pattern target judges the whole list itself; targetGroup is not updated on this
            // path.
            var patternResultTarget = targetItemContainer.DataContext as IPatternVm;
            if (patternResultTarget != null)
            {
                canDrop = patternResultTarget.CanExecuteDrop(partsRecord);
                if (!canDrop)
                {
                    e.Effects = DragDropEffects.None;
                }

                return;
            }

            targetGroup = targetItemContainer.DataContext as IPartParentViewModel;
            // Only the IPartParentViewModel entries of the dragged list are passed on, and CanDrop
            // rejects the drop if none remain.
            canDrop = CanDrop(partsRecord.OfType<IPartParentViewModel>());

            if (!canDrop)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Rejects an empty list, a missing target group, a first item without a parent, or a
        /// target group without a parent. Only the first item's parent is checked. Then it refuses
        /// any target inside a dragged item's subtree, and finally every item's
        /// MovePartsToGroupCommand must accept the group.
        /// </summary>
        private bool CanDrop(IEnumerable<IPartParentViewModel> partItems)
        {
            var items = partItems.ToList();
            if (!items.Any() || targetGroup == null || items[0]?.Parent == null || targetGroup.Parent == null)
                return false;

            foreach (var item in items)
            {
                if (IsPartChild(item, targetGroup))
                    return false;
            }
            
            return items.All(p => p.MovePartsToGroupCommand.CanExecute(targetGroup));
        }

        // Checks if target is a child in the tree of item - if so return true
        private bool IsPartChild(IPartParentViewModel item, IPartParentViewModel target)
        {
            if (item.Children.Contains(target))
                return true;
            return target.Parent != null && IsPartChild(item, target.Parent);
        }

        /// <summary>
        /// True when the clicked element lies inside a ScrollBar in the visual tree.
        /// </summary>
        private static bool IsScrollBar(object originalSource)
        {
            return (originalSource as DependencyObject).GetVisualAncestor<ScrollBar>() != null;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Routes a reorder using the container and group left by DecideDropTarget. A pattern
        /// target takes the items directly and the reorder type is ignored.
        /// </summary>
        private void ReorderModelItems(object sender, ReorderItemsEventArgs e)
        {
            Log.Debug($"ReorderModelItems - Target {e.DropTarget} Items: {e.Items.Count} Type: {e.ReorderType}");

            var target = targetItemContainer.DataContext as IPatternVm;

            if (target != null)
            {
                target.ExecuteDrop(e.Items);
                return;
            }

            switch (e.ReorderType)
            {
            case ReorderType.Before:
            case ReorderType.Below:
                // A reorder before or below a node runs only when the target group's command allows it.
                if (targetGroup.ReorderPartsCommand.CanExecute(e))
                {
                    targetGroup.ReorderPartsCommand.Execute(e);
                }

                break;
            // Above moves the items into the target group, passing the whole event args. It checks
            // only that the group and items are non-null, not the command's CanExecute; any other
            // ReorderType does nothing.
            case ReorderType.Above:
                var items = e.Items;

                if (targetGroup != null && items != null)
                {
                    targetGroup.MovePartsToGroupCommand.Execute(e);
                }

                break;
            }
        }

        #endregion
    }
}
