/*
 * Code-behind for a WPF animation timeline bound to an IAnimationTimelineViewModel, which is
 * picked up from the DataContext and kept in the viewModel field. It keeps the selection in the
 * visual list views and the view model's SelectedAnimations and SelectedKeyframes collections in
 * step both ways, using internalSelectionChange to stop the two directions feeding each other. It
 * keeps the horizontal scroll bar and the model's ViewStart/ViewEnd window in sync, supports
 * renaming with Tab navigation, and supports drag-and-drop grouping of one animation onto another
 * with a highlight adorner. Mouse handlers drag keyframes or whole animations and shift the other
 * selected items by the same time change, or select keyframes with a rubber-band rectangle. Each
 * gesture runs through a mouse-down, move, then up or drag-end sequence sharing flags and start
 * points in the fields at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Adorners;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.Presentation.BasicControls.SmartComboBox;

// ReSharper disable PossibleNullReferenceException

namespace Daldarix.Common.Animation.AnimationUi.Timeline
{
    /// <summary>
    /// Interaction logic for TimelineControl.xaml
    /// </summary>
    public partial class TimelineControl
        : UserControl
    {
        /// <summary>
        /// Smallest width, in device-independent units, that must stay to the right of the name
        /// column while it is resized; OnPreviewMouseMove rejects wider name columns, so a control
        /// 1000 wide caps the column at 600.
        /// </summary>
        private const double MIN_TIMELINE_WIDTH = 400d;

        /// <summary>
        /// Raised from the IsMinimized change callback after the minimized or normal layout has
        /// been applied, so handlers see the updated layout.
        /// </summary>
        public event EventHandler<System.EventArgs> IsMinimizedChanged;

        /// <summary>
        /// Returns the list built in the constructor from the two named elements of the markup; the
        /// same list instance is returned on every call.
        /// </summary>
        public IEnumerable<FrameworkElement> DraggableAreas
        {
            get
            {
                return draggableAreas;
            }
        }

        /// <summary>
        /// The metadata gives no default, so the value starts as false and the callback runs only
        /// on an actual change; the initial false state never calls SetStateToNormal.
        /// </summary>
        public static readonly DependencyProperty IsMinimizedProperty =
        DependencyProperty.Register("IsMinimized",
                typeof(bool),
                typeof(TimelineControl),
                new PropertyMetadata(OnIsMinimizedChanged));

        private static void OnIsMinimizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimelineControl)d).OnIsMinimizedChanged(e);
        }

        /// <summary>
        /// The layout change comes before the event is raised. Minimizing goes through the view
        /// model to clear selections, so it needs viewModel to be set at that point.
        /// </summary>
        private void OnIsMinimizedChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                SetStateToMinimized();
            }
            else
            {
                SetStateToNormal();
            }

            if (IsMinimizedChanged != null)
            {
                IsMinimizedChanged(this, System.EventArgs.Empty);
            }
        }

        public bool IsMinimized
        {
            get { return (bool)GetValue(IsMinimizedProperty); }
            set { SetValue(IsMinimizedProperty, value); }
        }

        /// <summary>
        /// Binds two-way by default so a binding on this property writes changes back; the false
        /// default keeps the palette column collapsed at start.
        /// </summary>
        public static readonly DependencyProperty IsEditPanelOpenProperty
            = DependencyProperty.Register(
                "IsEditPanelOpen",
                typeof(bool),
                typeof(TimelineControl),

                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback(OnIsEditPanelOpenChanged)));

        private static void OnIsEditPanelOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimelineControl)d).OnIsEditPanelOpenChanged(e);
        }

        /// <summary>
        /// Opening gives the palette column its content's MinWidth plus a fixed 89 as starting
        /// width and the content MinWidth as the column minimum; a content MinWidth of 200 yields a
        /// 289-wide column that can shrink to 200. Closing sets both to 0 so the column takes no
        /// space.
        /// </summary>
        private void OnIsEditPanelOpenChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                this.animationPaletteColumn.Width = new GridLength(this.animationPaletteContentControl.MinWidth + 89d);
                this.animationPaletteColumn.MinWidth = this.animationPaletteContentControl.MinWidth;
            }
            else
            {
                this.animationPaletteColumn.Width = new GridLength(0d);
                this.animationPaletteColumn.MinWidth = 0d;
            }
        }

        public bool IsEditPanelOpen
        {
            get { return (bool)GetValue(IsEditPanelOpenProperty); }
            set { SetValue(IsEditPanelOpenProperty, value); }
        }

        /// <summary>
        /// The handlers are wired after InitializeComponent so the named parts exist. Focusable
        /// lets the control take keyboard focus, and the DataContextChanged subscription is what
        /// attaches the view model later.
        /// </summary>
        public TimelineControl()
        {
            this.InitializeComponent();
            this.Focusable = true;
            this.horizontalScrollBar.ValueChanged += HorizontalScrollBarValueChanged;
            this.DataContextChanged += TimelineControlDataContextChanged;
            draggableAreas = new List<FrameworkElement> { this.draggableArea1, this.draggableArea2 };
        }

        /// <summary>
        /// Shows the scroll area and scroll bar again, lets the time marker panel and ruler span
        /// two grid rows, and lifts the fixed 68 height that minimizing set.
        /// </summary>
        private void SetStateToNormal()
        {
            this.mainScrollViewer.Visibility = Visibility.Visible;
            this.horizontalScrollBar.Visibility = Visibility.Visible;
            Grid.SetRowSpan(this.timeMarkerDragPanel, 2);
            Grid.SetRowSpan(this.ruler, 2);
            this.MinHeight = 140;
            this.MaxHeight = double.PositiveInfinity;
        }

        /// <summary>
        /// Collapses the scrolling content so only the ruler row is left, and fixes the control at
        /// 68 units tall. Through the view model it also closes the edit panel and empties both
        /// selection collections. It calls ZoomToTimeline(true) only when there is at least one
        /// current animation.
        /// </summary>
        private void SetStateToMinimized()
        {
            this.mainScrollViewer.Visibility = Visibility.Collapsed;
            this.horizontalScrollBar.Visibility = Visibility.Collapsed;
            Grid.SetRowSpan(this.timeMarkerDragPanel, 1);
            Grid.SetRowSpan(this.ruler, 1);
            this.viewModel.IsEditPanelOpen = false;
            this.viewModel.SelectedAnimations.Clear();
            this.viewModel.SelectedKeyframes.Clear();
            if(this.viewModel.CurrentAnimations.Count > 0)
            {
                viewModel.ZoomToTimeline(true);
            }
            this.MinHeight = 68;
            this.MaxHeight = 68;
        }

        /// <summary>
        /// Copies the view model's SelectedAnimations into the ListViews when that collection
        /// changes from elsewhere. internalSelectionChange is set during the work, so the
        /// SelectionChanged events the ListViews raise meanwhile are ignored by
        /// AnimationListBoxSelectionChanged instead of rewriting the collection in a loop. The same
        /// flag makes this method skip changes made by that handler.
        /// </summary>
        private void ViewModelSelectedAnimationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.viewModel == null || this.viewModel.SelectedAnimations == null || this.internalSelectionChange)
                return;

            this.internalSelectionChange = true;
            // Clearing every list first makes the visual selection an exact copy of the collection
            // rather than a union with earlier selections.
            this.DeselectAllBut(null);

            IEnumerable<ListView> lists = MotherGrid.GetVisualDescendents<ListView>();
            foreach (IAnimationViewModel vm in this.viewModel.SelectedAnimations)
            {
                foreach (ListView lb in lists)
                {
                    if (lb.Items.Contains(vm))
                    {
                        lb.SelectedItems.Add(vm);
                        break; // can't be in more than one
                    }
                }
            }
            this.internalSelectionChange = false;
        }

        /// <summary>
        /// Writes a user's selection in one animation list into the view model. Both selection
        /// collections are cleared first, so any keyframe selection is dropped. With exactly Ctrl
        /// or exactly Shift held, the selections of all lists are gathered, which keeps a
        /// multi-selection across lists; any other modifier state, including Ctrl+Shift together,
        /// clears the other lists and uses only this list's items.
        /// </summary>
        private void AnimationListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView lb = (ListView)sender;
            if (this.viewModel == null || this.internalSelectionChange)
                return;

            // only perform an action if it was caused by a user interaction
            this.internalSelectionChange = true;
            this.viewModel.SelectedAnimations.Clear();
            this.viewModel.SelectedKeyframes.Clear();
            if (Keyboard.Modifiers == ModifierKeys.Control
                || Keyboard.Modifiers == ModifierKeys.Shift)
            {
                foreach (ListView selectedListBox in MotherGrid.GetVisualDescendents<ListView>())
                {
                    foreach (IAnimationViewModel animationViewModel
                        in selectedListBox.SelectedItems.OfType<IAnimationViewModel>())
                    {
                        this.viewModel.SelectedAnimations.Add(animationViewModel);
                    }
                }
            }
            else
            {
                this.DeselectAllBut(lb);
                foreach (IAnimationViewModel animationViewModel in lb.SelectedItems.OfType<IAnimationViewModel>())
                {
                    this.viewModel.SelectedAnimations.Add(animationViewModel);
                }
            }
            this.internalSelectionChange = false;
            // Marks the SelectionChanged event handled so it stops routing to ordinary handlers
            // further up.
            e.Handled = true;
        }

        /// <summary>
        /// Clears the selection of every ListView below MotherGrid except the given one; passing
        /// null clears all of them.
        /// </summary>
        private void DeselectAllBut(ListView except)
        {
            foreach (ListView lb in MotherGrid.GetVisualDescendents<ListView>())
            {
                if (lb == except)
                    continue;

                lb.SelectedItems.Clear();
            }
        }

        /// <summary>
        /// Scrolling moves the visible window without changing its length: ViewStart takes the new
        /// value and ViewEnd moves by the same change, so a view of 10 to 30 scrolled to 15 becomes
        /// 15 to 35. The handler is skipped while HandleViewStartChanged sets the value, because
        /// that value already came from the model.
        /// </summary>
        private void HorizontalScrollBarValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.viewModel == null || this.isInternalScrollBarValueChange)
                return;

            double change = e.NewValue - e.OldValue;
            viewModel.ViewStart = e.NewValue;
            viewModel.ViewEnd += change;
        }

        /// <summary>
        /// Handles the ViewModel's ViewStart property being changed by external
        /// stimuli, so that the view can be kept in sync.
        /// </summary>
        private void HandleViewStartChanged(IAnimationTimelineViewModel vm)
        {
            // Setting Value raises ValueChanged synchronously; the flag around the assignment
            // keeps HorizontalScrollBarValueChanged from shifting ViewEnd a second time.
            this.isInternalScrollBarValueChange = true;
            this.horizontalScrollBar.Value = vm.ViewStart;
            this.isInternalScrollBarValueChange = false;
        }

        /// <summary>
        /// Detaches from the previous view model before attaching to the new one, so the old
        /// model's events no longer reach this control. A DataContext that is not an
        /// IAnimationTimelineViewModel leaves viewModel null, and the handlers that check for null
        /// then return early. On attach, the handler watches ViewStart for scroll sync and
        /// SelectedAnimations for list sync, then zooms to fit the timeline.
        /// </summary>
        private void TimelineControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.viewModel != null)
            {
                this.viewModel.SelectedAnimations.CollectionChanged -=
                    ViewModelSelectedAnimationsCollectionChanged;
                this.viewModelObserver.UnregisterHandler(x => x.ViewStart);
                this.viewModelObserver = null;
            }

            this.viewModel = this.DataContext as IAnimationTimelineViewModel;
            if (this.viewModel == null)
                return;

            this.viewModelObserver = new PropertyObserver<IAnimationTimelineViewModel>(this.viewModel);
            viewModelObserver.RegisterHandler(x => x.ViewStart, HandleViewStartChanged);

            this.viewModel.SelectedAnimations.CollectionChanged +=
                ViewModelSelectedAnimationsCollectionChanged;

            this.viewModel.ZoomToTimeline();
        }

        /// <summary>
        /// A mouse button press on the names list clears both selections. The counts are checked so
        /// that Clear is called only when there is something to remove.
        /// </summary>
        private void AnimationNamesListBoxMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.viewModel.SelectedAnimations.Count > 0)
            {
                this.viewModel.SelectedAnimations.Clear();
            }
            if(this.viewModel.SelectedKeyframes.Count > 0)
            {
                this.viewModel.SelectedKeyframes.Clear();
            }
        }

        private void AnimationNameTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Starts renaming when a TextBlock showing an animation is double-clicked. That animation
        /// becomes the only selection: an unselected one replaces the selection, and a selected one
        /// has the others removed. IsNameBeingEdited is set even if no edit box is found. The event
        /// is marked handled only when the edit box receives the name, has its text selected and
        /// takes keyboard focus.
        /// </summary>
        private void AnimationItemDoubleClickHandler(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = e.OriginalSource as TextBlock;
            if (textBlock == null)
                return;

            IAnimationViewModel animation = textBlock.DataContext as IAnimationViewModel;
            if (animation == null)
                return;

            if (!viewModel.SelectedAnimations.Contains(animation))
            {
                this.viewModel.SelectedAnimations.Clear();
                this.viewModel.SelectedAnimations.Add(animation);
            }
            else if(viewModel.SelectedAnimations.Count > 1)
            {
                // ToList copies the other animations first, so SelectedAnimations is not modified
                // while its Where query is being enumerated.
                foreach (var vm in viewModel.SelectedAnimations.Where(am => am != animation).ToList())
                this.viewModel.SelectedAnimations.Remove(vm);
            }

            // The edit box is expected to be the second visual child of the TextBlock's parent; it
            // is used only if it is a TextBox named "editTextBox".
            TextBox editTextBox = VisualTreeHelper.GetChild(VisualTreeHelper.GetParent(textBlock), 1) as TextBox;

            animation.IsNameBeingEdited = true;

            if (editTextBox != null && editTextBox.Name == "editTextBox")
            {
                editTextBox.Text = animation.Name;
                editTextBox.SelectAll();
                Keyboard.Focus(editTextBox);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends name editing on Enter, Escape or Tab by clearing IsNameBeingEdited on the animation
        /// in the sender's DataContext; other keys pass through. In WPF, Enter and Return are the
        /// same Key value. Tab also moves editing to the neighbouring animation, and the key is
        /// marked handled only when that succeeds, so default Tab navigation runs otherwise.
        /// </summary>
        private void AnimationNameTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            Key[] keysToHandle =
            {
                Key.Enter, Key.Return, Key.Escape, Key.Tab
            };

            var fe = sender as FrameworkElement;
            if (!keysToHandle.Contains(e.Key) || fe == null)
                return;

            var animation = fe.DataContext as IAnimationViewModel;
            if (animation == null)
                return;

            animation.IsNameBeingEdited = false;

            if (e.Key == Key.Tab)
            {
                e.Handled = HandleAnimationNameEditTextBoxNavigation(animation);
            }
        }

        /// <summary>
        /// Finds the animation's index in CurrentAnimations and targets the next one, or the
        /// previous one when Shift alone is held. With 5 animations, Tab while editing index 2 goes
        /// to 3 and Shift+Tab goes to 1, while Tab at index 4 finds no target and returns false.
        /// The edited animation leaves the selection in every case. The target is selected, put
        /// into edit mode, and its edit box focused with its text selected.
        /// </summary>
        private bool HandleAnimationNameEditTextBoxNavigation(IAnimationViewModel animation)
        {
            int currentIndex = viewModel.CurrentAnimations.IndexOf(animation);
            int nextIndex = Keyboard.Modifiers == ModifierKeys.Shift ? currentIndex - 1 : currentIndex + 1;

            if (viewModel.SelectedAnimations.Contains(animation))
            {
                viewModel.SelectedAnimations.Remove(animation);
            }

            if (currentIndex != -1 && nextIndex >= 0 && nextIndex < viewModel.CurrentAnimations.Count)
            {
                IAnimationViewModel nextItem = viewModel.CurrentAnimations.ElementAtOrDefault(nextIndex);
                // ContainerFromItem returns null for an item whose container has not been
                // generated, for instance one scrolled out of a virtualising list; navigation then
                // stops and false is returned.
                FrameworkElement element = animationNamesListBox.ItemContainerGenerator.ContainerFromItem(nextItem) as FrameworkElement;
                if (nextItem != null && element != null)
                {
                    nextItem.IsNameBeingEdited = true;
                    viewModel.SelectedAnimations.Add(nextItem);
                    TextBox editTextBox = element.FindChild<TextBox>();

                    if (editTextBox != null && editTextBox.Name == "editTextBox")
                    {
                        Keyboard.Focus(editTextBox);
                        editTextBox.SelectAll();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Opens the edit panel through the view model and leaves the keyframe selection as it is.
        /// </summary>
        private void KeyFrameMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            viewModel.IsEditPanelOpen = true;
        }

        /// <summary>
        /// Adds the double-clicked duration bar's animation to the selection if needed, without
        /// removing others, then opens the edit panel.
        /// </summary>
        private void ElementDurationMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var elementDuration = sender as ElementDuration;
            if (elementDuration == null)
                return;

            var animation = elementDuration.DataContext as IAnimationViewModel;
            if (animation == null)
                return;

            if (!viewModel.SelectedAnimations.Contains(animation))
                viewModel.SelectedAnimations.Add(animation);

            viewModel.IsEditPanelOpen = true;
        }

        /// <summary>
        /// Runs on drag enter and drag over of the animation list. Dropping is considered only
        /// while exactly one animation is selected and the dragged animation is not being renamed.
        /// The target is re-evaluated on each event, and the highlight adorner follows it or is
        /// removed when a drop is not allowed.
        /// </summary>
        private void AnimationList_PreviewDragEnterOver(object sender, DragEventArgs e)
        {
            if (viewModel.SelectedAnimations == null || viewModel.SelectedAnimations.Count != 1)
                return;

            IAnimationViewModel dropSourceGroup = (IAnimationViewModel)e.Data.GetData(typeof(IAnimationViewModel));

            if (dropSourceGroup == null || dropSourceGroup.IsNameBeingEdited)
                return;

            DecideDropTarget(sender, e);

            if (_canDrop)
            {
                HandleHighlightAdornerPosition(e);
            }
            else RemoveHighlightAdorner();

            e.Handled = true;
        }

        /// <summary>
        /// Hit-tests the drag position, walks up to the enclosing ListBoxItem and takes its
        /// animation as the target. A drop is allowed only if the view model's CanGroup accepts the
        /// pair and the pointer is in the middle band of the item (ReorderType.Inside). The results
        /// go into _targetItemContainer, _targetGroup and _canDrop, which the adorner and drop
        /// handlers read.
        /// </summary>
        private void DecideDropTarget(object sender, DragEventArgs e)
        {
            if (viewModel.SelectedAnimations == null || viewModel.SelectedAnimations.Count != 1)
            {
                this._targetGroup = null;
                e.Effects = DragDropEffects.None;
                return;
            }

            IAnimationViewModel dropSourceGroup = (IAnimationViewModel)e.Data.GetData(typeof(IAnimationViewModel));

            if (dropSourceGroup.IsNameBeingEdited)
            {
                this._targetGroup = null;
                e.Effects = DragDropEffects.None;
                return;
            }

            UIElement hitElement = InputHitTest(e.GetPosition(this)) as UIElement;
            if (hitElement == null)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            _targetItemContainer = hitElement.GetVisualAncestor<ListBoxItem>();
            if (_targetItemContainer == null)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            _targetGroup = _targetItemContainer.DataContext as IAnimationViewModel;
            _canDrop = viewModel.CanGroup(dropSourceGroup, _targetGroup)
                       && DecideReorderType(e) == Daldarix.Common.DataModel.Manage.ReorderType.Inside;

            if (!_canDrop)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Puts the highlight adorner on the current target container and gives it the reorder zone
        /// under the pointer. When the container differs from the one the adorner was built for,
        /// the old adorner is detached and a new one is created on the new container.
        /// </summary>
        private void HandleHighlightAdornerPosition(DragEventArgs e)
        {
            if (_targetItemContainer == null)
                return;

            if (_highlightAdorner == null)
                _highlightAdorner = new TimelineDropTargetHighlightAdorner(_targetItemContainer);

            _highlightAdorner.ReorderType = DecideReorderType(e);

            // we are starting to drag over a new target
            if (_highlightAdorner == null
                || _targetItemContainer != _highlightAdorner.VisualTargetItem)
            {
                // remove the highlight from the previous element
                RemoveHighlightAdorner();

                // add the highlight to the new item
                _highlightAdorner =
                    new TimelineDropTargetHighlightAdorner(_targetItemContainer)
                    {
                        VisualTargetItem = _targetItemContainer,
                        ReorderType = DecideReorderType(e),
                    };
            }
        }

        /// <summary>
        /// Splits the target item vertically using a 4-unit tolerance against its
        /// ContentPresenter's height. For a presenter 30 tall the lower limit is 26: Y of 4 or less
        /// gives Before, Y of 26 or more gives After, and values in between give Inside. None is
        /// returned only when all comparisons fail, such as with a NaN coordinate. It needs
        /// _targetItemContainer to be set and to contain a ContentPresenter.
        /// </summary>
        private ReorderType DecideReorderType(DragEventArgs e)
        {
            const int TOLERANCE = 4;
            double height = _targetItemContainer.GetVisualDescendent<ContentPresenter>().ActualHeight - TOLERANCE;
            Point posInTargetedElement = e.GetPosition(_targetItemContainer);

            if (posInTargetedElement.Y <= TOLERANCE)
            {
                return ReorderType.Before;
            }

            if (posInTargetedElement.Y >= height)
            {
                return ReorderType.After;
            }

            if (posInTargetedElement.Y > TOLERANCE && posInTargetedElement.Y < height)
            {
                return ReorderType.Inside;
            }

            return ReorderType.None;
        }

        /// <summary>
        /// Does nothing when no adorner exists, so it can be called on every leave or every failed
        /// drop check.
        /// </summary>
        private void RemoveHighlightAdorner()
        {
            if (_highlightAdorner == null)
                return;

            _highlightAdorner.Detatch();
            _highlightAdorner = null;
        }

        private void AnimationList_PreviewDragLeave(object sender, DragEventArgs e)
        {
            RemoveHighlightAdorner();
        }

        /// <summary>
        /// Groups the dragged animation with the target found by the last drag-over check. When
        /// that check did not allow a drop, the event is left unhandled.
        /// </summary>
        private void AnimationList_PreviewDrop(object sender, DragEventArgs e)
        {
            if (!_canDrop)
                return;

            RemoveHighlightAdorner();

            IAnimationViewModel dropSourceGroup = (IAnimationViewModel)e.Data.GetData(typeof(IAnimationViewModel));
            viewModel.Group(dropSourceGroup, this._targetGroup);

            e.Handled = true;
        }

        /// <summary>
        /// Starts a drag of the single selected animation once the mouse, pressed on the list, has
        /// moved past the controller's threshold. It also requires the pointer to be over a
        /// TextBlock, whose text and style are copied into the drag visual. dragStarted is cleared
        /// after BeginDragDrop, so one press starts at most one drag, and no drag starts while the
        /// animation is being renamed.
        /// </summary>
        private void AnimationList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (viewModel.SelectedAnimations == null)
                return;

            if (!dragStarted || viewModel.SelectedAnimations.Count != 1)
                return;

            IAnimationViewModel draggingAnimation = viewModel.SelectedAnimations.First();

            if (draggingAnimation.IsNameBeingEdited)
            {
                return;
            }
            Point currentPosition = e.GetPosition(this);
            if (!DragDropController.IsMovementBigEnoughToDrag(dragStartPoint, currentPosition))
                return;

            TextBlock hitTextBlock = InputHitTest(e.GetPosition(this)) as TextBlock;
            if (hitTextBlock == null)
                return;

            IDataObject data = new DataObject(typeof(IAnimationViewModel), draggingAnimation);

            TextBlock dragVisual = new TextBlock
            {
                Text = hitTextBlock.Text,
                Style = hitTextBlock.Style,
            };

            DragDropController.Instance.BeginDragDrop(sender as DependencyObject, dragVisual, data, DragDropEffects.All);

            dragStarted = false;
        }

        /// <summary>
        /// Releasing the button before the threshold is passed cancels the pending list drag.
        /// </summary>
        private void AnimationList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.dragStarted = false;
        }

        /// <summary>
        /// Records the press position as the origin for the drag threshold in
        /// AnimationList_PreviewMouseMove.
        /// </summary>
        private void AnimationList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.dragStartPoint = e.GetPosition(this);
            this.dragStarted = true;
        }

        /// <summary>
        /// Handles left or right presses on a keyframe. A keyframe whose animation, found by Guid
        /// in CurrentAnimationsRecursive, is locked ignores the press entirely. A right click makes
        /// sure the keyframe is selected, keeps an existing keyframe selection that already
        /// contains it, focuses it and stops. A left click updates the selection, records the
        /// keyframe's time as the drag baseline and arms the state that KeyFrameMouseMove and
        /// KeyFrameMouseUp read.
        /// </summary>
        private void KeyFrameMouseDown(object sender, MouseButtonEventArgs e)
        {
            ElementKeyFrame elementKeyFrame = sender as ElementKeyFrame;
            if (elementKeyFrame == null)
                return;

            if (e.ChangedButton != MouseButton.Left && e.ChangedButton != MouseButton.Right)
            {
                return;
            }

            this.originalKeyframeElement = elementKeyFrame;
            IKeyframeViewModel keyframe = originalKeyframeElement.DataContext as IKeyframeViewModel;
            if (viewModel != null && keyframe != null)
            {
                IAnimationViewModel animation =
                viewModel.CurrentAnimationsRecursive.FirstOrDefault(x => x.Guid == keyframe.AnimationGuid);

                if (animation != null && animation.IsLocked)
                {
                    return;
                }

                if (e.ChangedButton == MouseButton.Right)
                {
                    if (viewModel.SelectedAnimations.Count > 0)
                        viewModel.SelectedAnimations.Clear();

                    if(viewModel.SelectedKeyframes.Count == 0)
                    {
                        viewModel.SelectedKeyframes.Add(keyframe);
                    }
                    else if(!viewModel.SelectedKeyframes.Contains(keyframe))
                    {
                        viewModel.SelectedKeyframes.Clear();
                        viewModel.SelectedKeyframes.Add(keyframe);
                    }


                    elementKeyFrame.Focus();
                    e.Handled = true;
                    return;
                }

                // Left-click rules: Ctrl alone on a selected keyframe deselects it. A plain click
                // on a selected keyframe keeps the whole selection for now, and KeyFrameMouseUp
                // narrows it if no drag follows. Ctrl or Shift on an unselected keyframe adds it,
                // and a plain click replaces the selection. Animations are deselected whenever a
                // keyframe is added.
                if (viewModel.SelectedKeyframes.Contains(keyframe))
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        viewModel.SelectedKeyframes.Remove(keyframe);
                }
                else
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        if (viewModel.SelectedAnimations.Count > 0)
                            viewModel.SelectedAnimations.Clear();
                        viewModel.SelectedKeyframes.Add(keyframe);
                    }
                    else
                    {
                        if (viewModel.SelectedAnimations.Count > 0)
                            viewModel.SelectedAnimations.Clear();
                        viewModel.SelectedKeyframes.Clear();
                        viewModel.SelectedKeyframes.Add(keyframe);
                    }
                }

                originalKeyframeTime = keyframe.FrameTime;
            }

            originalKeyframeDragPanel = elementKeyFrame.GetVisualAncestor<KeyframeDragPanel>();
            if (originalKeyframeDragPanel != null)
            {
                // A Transparent brush makes the whole panel hit-testable during the drag, unlike
                // the null background set again on release.
                originalKeyframeDragPanel.Background = new SolidColorBrush(Colors.Transparent);
            }

            Keyboard.Focus(elementKeyFrame);

            keyframeDragStartPoint = e.GetPosition(this);
            // The press offset inside the keyframe element is passed to SetDragElement when the
            // drag actually starts.
            keyframeRelativeOffset = e.GetPosition(elementKeyFrame);
            this.isKeyframeMouseDown = true;
            e.Handled = true;
        }

        /// <summary>
        /// Turns the press into a drag once horizontal movement passes
        /// IsMovementBigEnoughToDragHorizontally; smaller moves are consumed. On the first crossing
        /// the panel gets the element and press offset, and AnimationElementDragStart is raised.
        /// isKeyframeDragging makes this happen only once per press.
        /// </summary>
        private void KeyFrameMouseMove(object sender, MouseEventArgs e)
        {
            if (!isKeyframeMouseDown)
                return;

            Point point = e.GetPosition(this);
            if (!DragDropController.IsMovementBigEnoughToDragHorizontally(keyframeDragStartPoint, point))
            {
                e.Handled = true;
                return;
            }

            if (isKeyframeDragging)
                return;

            if (originalKeyframeDragPanel != null) originalKeyframeDragPanel.SetDragElement(originalKeyframeElement, keyframeRelativeOffset);

            OnAnimationElementDragStart();
            isKeyframeDragging = true;
        }

        /// <summary>
        /// Without a drag, a plain click on an already selected keyframe narrows the selection to
        /// that keyframe, completing the deferred case from KeyFrameMouseDown; Ctrl or Shift clicks
        /// keep the multi-selection. AnimationElementDragEnd is raised only by
        /// KeyframeDragPanelDraggingDidEnd, which does nothing once this handler has cleared
        /// isKeyframeMouseDown.
        /// </summary>
        private void KeyFrameMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!isKeyframeMouseDown)
                return;

            if (!isKeyframeDragging)
            {
                IKeyframeViewModel keyframe = ((FrameworkElement)sender).DataContext as IKeyframeViewModel;
                if (keyframe != null && viewModel.SelectedKeyframes.Contains(keyframe)
                    && Keyboard.Modifiers != ModifierKeys.Control &&
                    Keyboard.Modifiers != ModifierKeys.Shift)
                {
                    viewModel.SelectedAnimations.Clear();
                    viewModel.SelectedKeyframes.Clear();
                    viewModel.SelectedKeyframes.Add(keyframe);
                }
            }

            if (originalKeyframeDragPanel != null)
            {
                originalKeyframeDragPanel.Background = null;
                originalKeyframeDragPanel = null;
            }
            this.isKeyframeDragging = false;
            this.isKeyframeMouseDown = false;
            e.Handled = true;
        }

        /// <summary>
        /// Acts only while a keyframe press is active: it restores the panel background, raises
        /// AnimationElementDragEnd and clears the drag flags.
        /// </summary>
        private void KeyframeDragPanelDraggingDidEnd(object sender, RoutedEventArgs e)
        {
            if (!isKeyframeMouseDown)
                return;

            if (originalKeyframeDragPanel != null)
            {
                originalKeyframeDragPanel.Background = null;
                originalKeyframeDragPanel = null;
            }

            OnAnimationElementDragEnd();
            this.isKeyframeDragging = false;
            this.isKeyframeMouseDown = false;
        }

        /// <summary>
        /// While the panel moves the dragged keyframe and more than one keyframe is selected, the
        /// other selected keyframes move by the same time change. The delta is measured from
        /// originalKeyframeTime, which is then reset to the dragged keyframe's time, so each event
        /// applies only the step since the last one. Dragged from 10 to 12, the delta is 2 and
        /// others at 5 and 20 move to 7 and 22. If any would go below 0, none move and the panel is
        /// told the change is not allowed.
        /// </summary>
        private void KeyframeDragPanelDragging(object sender, RoutedEventArgs e)
        {
            FrameworkElement source = e.OriginalSource as FrameworkElement;
            if (source == null || originalKeyframeDragPanel == null || viewModel == null)
                return;

            if (viewModel.SelectedKeyframes.Count > 1)
            {
                IKeyframeViewModel keyframeViewModel = null;
                if (source is ContentPresenter)
                {
                    keyframeViewModel = ((ContentPresenter)source).Content as IKeyframeViewModel;
                }
                else
                {
                    keyframeViewModel = source.DataContext as IKeyframeViewModel;
                }

                if (keyframeViewModel == null)
                    return;

                double currentKeyframeTime = HorizontalDragPanel.GetCurrentTime(source);

                double delta = currentKeyframeTime - originalKeyframeTime;
                if (delta == 0)
                {
                    return;
                }

                var selectedKeyframes = viewModel.SelectedKeyframes.Where(x => x != keyframeViewModel);
                bool invalidOffset = selectedKeyframes.Select(x => x.FrameTime + delta).Any(x => x < 0);
                originalKeyframeDragPanel.SetCanChangeKeyframeTime(!invalidOffset);
                if (!invalidOffset)
                {
                    foreach (IKeyframeViewModel selectedKeyframe in selectedKeyframes)
                    {
                        selectedKeyframe.FrameTime = selectedKeyframe.FrameTime + delta;
                    }
                }
                originalKeyframeTime = keyframeViewModel.FrameTime;
            }
        }

        /// <summary>
        /// Follows the same rules as KeyFrameMouseDown for an animation's duration bar. Locked
        /// animations ignore the press. A right click ensures the animation is selected, clearing
        /// keyframes when the selection changes. A left click applies the Ctrl/Shift rules to
        /// SelectedAnimations. The baseline is the first frame's FrameTime, so the animation needs
        /// at least one frame because First throws on an empty sequence.
        /// </summary>
        private void AnimationMouseDown(object sender, MouseButtonEventArgs e)
        {
            ElementDuration elementDuration = sender as ElementDuration;
            if (elementDuration == null)
                return;

            if (e.ChangedButton != MouseButton.Left && e.ChangedButton != MouseButton.Right)
            {
                return;
            }

            originalAnimationElement = elementDuration;
            IAnimationViewModel animation =
                originalAnimationElement.DataContext as IAnimationViewModel;

            if (viewModel != null && animation != null)
            {
                if (animation.IsLocked)
                {
                    return;
                }

                if (e.ChangedButton == MouseButton.Right)
                {
                    if (viewModel.SelectedAnimations.Count == 0)
                    {
                        if (viewModel.SelectedKeyframes.Count > 0)
                        {
                            viewModel.SelectedKeyframes.Clear();
                        }
                        viewModel.SelectedAnimations.Add(animation);
                    }
                    else if(!viewModel.SelectedAnimations.Contains(animation))
                    {
                        if (viewModel.SelectedKeyframes.Count > 0)
                        {
                            viewModel.SelectedKeyframes.Clear();
                        }
                        viewModel.SelectedAnimations.Clear();
                        viewModel.SelectedAnimations.Add(animation);
                    }
                    
                    Keyboard.Focus(elementDuration);
                    e.Handled = true;
                    return;
                }

                if (viewModel.SelectedAnimations.Contains(animation))
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        viewModel.SelectedAnimations.Remove(animation);
                }
                else
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        if (viewModel.SelectedKeyframes.Count > 0)
                            viewModel.SelectedKeyframes.Clear();
                        viewModel.SelectedAnimations.Add(animation);
                    }
                    else
                    {
                        if (viewModel.SelectedKeyframes.Count > 0)
                            viewModel.SelectedKeyframes.Clear();
                        viewModel.SelectedAnimations.Clear();
                        viewModel.SelectedAnimations.Add(animation);
                    }
                }

                originalAnimationTime = animation.Frames.First().FrameTime;
            }

            this.originalAnimationDragPanel = elementDuration.GetVisualAncestor<KeyframeDragPanel>();

            Keyboard.Focus(elementDuration);

            animationDragStartPoint = e.GetPosition(this);
            animationRelativeOffset = e.GetPosition(elementDuration);
            this.isAnimationMouseDown = true;
            e.Handled = true;
        }

        /// <summary>
        /// Mirrors KeyFrameMouseMove for duration bars: the threshold check consumes small moves,
        /// and AnimationElementDragStart is raised once per press.
        /// </summary>
        private void AnimationMouseMove(object sender, MouseEventArgs e)
        {
            if (!isAnimationMouseDown)
                return;

            Point point = e.GetPosition(this);
            if (!DragDropController.IsMovementBigEnoughToDragHorizontally(animationDragStartPoint, point))
            {
                e.Handled = true;
                return;
            }

            if (isAnimationDragging)
                return;

            if (originalAnimationDragPanel != null) originalAnimationDragPanel.SetDragElement(originalAnimationElement, animationRelativeOffset);

            OnAnimationElementDragStart();
            isAnimationDragging = true;
        }

        /// <summary>
        /// Without a drag, a plain click on an already selected animation leaves it as the only
        /// selection and clears keyframes. The panel reference and flags are reset in every case.
        /// </summary>
        private void AnimationMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!isAnimationMouseDown)
                return;

            if (!isAnimationDragging)
            {
                IAnimationViewModel animation = ((FrameworkElement)sender).DataContext as IAnimationViewModel;
                if (animation != null && viewModel.SelectedAnimations.Contains(animation)
                    && Keyboard.Modifiers != ModifierKeys.Control &&
                    Keyboard.Modifiers != ModifierKeys.Shift)
                {
                    if (viewModel.SelectedKeyframes.Count > 0)
                    {
                        viewModel.SelectedKeyframes.Clear();
                    }
                    viewModel.SelectedAnimations.Clear();
                    viewModel.SelectedAnimations.Add(animation);
                }
            }
            this.originalAnimationDragPanel = null;
            this.isAnimationDragging = false;
            this.isAnimationMouseDown = false;
            e.Handled = true;
        }

        /// <summary>
        /// Acts only while an animation press is active, so it does nothing after AnimationMouseUp
        /// has reset the flags.
        /// </summary>
        private void AnimationDragPanelDraggingDidEnd(object sender, RoutedEventArgs e)
        {
            if (!isAnimationMouseDown)
                return;

            OnAnimationElementDragEnd();
            this.originalAnimationDragPanel = null;
            this.isAnimationDragging = false;
            this.isAnimationMouseDown = false;
        }

        /// <summary>
        /// Shifts every frame of the other selected animations by the dragged animation's change,
        /// tracked on its first frame. If the first frame moves from 4 to 6, the delta is 2, and a
        /// selected animation with frames at 1 and 3 moves to 3 and 5. A shift that would put any
        /// of those frames below 0 is refused for all of them and reported to the panel. The
        /// baseline then becomes the dragged animation's current first-frame time.
        /// </summary>
        private void AnimationDragPanelDragging(object sender, RoutedEventArgs e)
        {
            FrameworkElement source = e.OriginalSource as FrameworkElement;
            if (source == null || originalAnimationDragPanel == null || viewModel == null)
                return;

            IAnimationViewModel animation = null;
            if (source is ContentPresenter)
            {
                animation = ((ContentPresenter)source).Content as IAnimationViewModel;
            }
            else
            {
                animation = source.DataContext as IAnimationViewModel;
            }

            if (animation == null)
                return;

            double currentAnimationTime = HorizontalDragPanel.GetCurrentTime(source);

            double delta = currentAnimationTime - originalAnimationTime;
            if (delta == 0)
            {
                return;
            }

            var selectedAnimations = viewModel.SelectedAnimations.Where(x => x != animation);
            bool invalidOffset = selectedAnimations.SelectMany(x => x.Frames).Select(x => x.FrameTime + delta).Any(x => x < 0);
            originalAnimationDragPanel.SetCanChangeKeyframeTime(!invalidOffset);
            if (!invalidOffset)
            {
                foreach (IKeyframeViewModel selectedKeyframe in selectedAnimations.SelectMany(x => x.Frames))
                {
                    selectedKeyframe.FrameTime = selectedKeyframe.FrameTime + delta;
                }
            }

            originalAnimationTime = animation.Frames.First().FrameTime;
        }

        /// <summary>
        /// Ends a name-column resize: clears isDragging and releases mouse capture with
        /// Mouse.Capture(null).
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            if (!isDragging)
                return;

            this.isDragging = false;
            Mouse.Capture(null);
        }

        /// <summary>
        /// While isDragging is set, the name column width follows the pointer's X. Positions left
        /// of the control, or ones leaving less than MIN_TIMELINE_WIDTH on the right, are ignored.
        /// With ActualWidth 900, X from 0 to 500 is applied, while 520 leaves the column at its
        /// last width.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (!isDragging)
                return;

            Point mousePosition = e.GetPosition(this);

            if (mousePosition.X < 0 || mousePosition.X > (this.ActualWidth - MIN_TIMELINE_WIDTH))
                return;

            this.nameColumn.Width = new GridLength(mousePosition.X);
        }

        /// <summary>
        /// Setting Cursor to null removes the local cursor, so the inherited cursor applies again
        /// after the pointer leaves.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            this.Cursor = null;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Starts a possible rubber-band selection in the keyframe area. Unless Shift alone is
        /// held, existing keyframe and animation selections are cleared. The remaining keyframe
        /// selection is copied into previouslySelectedKeyframes for the toggle logic. A handler for
        /// button release outside the captured element is registered, so the selection ends even if
        /// the button is released elsewhere.
        /// </summary>
        private void AnimationKeyframesItemsControlMouseDown(object sender, MouseButtonEventArgs e)
        {
            if(Keyboard.Modifiers != ModifierKeys.Shift)
            {
                if(viewModel.SelectedKeyframes.Count > 0)
                { 
                    viewModel.SelectedKeyframes.Clear();
                }
                if(viewModel.SelectedAnimations.Count > 0)
                {
                    viewModel.SelectedAnimations.Clear();
                }
            }
            previouslySelectedKeyframes = new List<IKeyframeViewModel>(viewModel.SelectedKeyframes);
            startDragPoint = e.GetPosition(this.animationFramesItemsControl);
            Mouse.AddPreviewMouseUpOutsideCapturedElementHandler(this.animationFramesItemsControl, KeyframeSelectionPreviewMouseUpOutsideCapturedElementsHandler);
            this.isKeyframeSelectionMouseDown = true;
        }

        /// <summary>
        /// Ends the selection through the left-button-up handler, which reads neither argument,
        /// then unregisters itself so registrations do not pile up over repeated presses.
        /// </summary>
        private void KeyframeSelectionPreviewMouseUpOutsideCapturedElementsHandler(object sender, MouseButtonEventArgs e)
        {
            SelectAnimationFramesMouseLeftButtonUp(null, null);
            Mouse.RemovePreviewMouseUpOutsideCapturedElementHandler(this.animationFramesItemsControl, KeyframeSelectionPreviewMouseUpOutsideCapturedElementsHandler);
        }

        /// <summary>
        /// The rubber band starts only after movement exceeds the system minimum drag distance on
        /// either axis. The items control then captures the mouse and the rectangle is shown, so a
        /// simple click never selects by rectangle. Every later move resizes the rectangle and
        /// recomputes the selection.
        /// </summary>
        private void SelectAnimationFramesMouseMove(object sender, MouseEventArgs e)
        {
            if (!this.isKeyframeSelectionMouseDown)
                return;
            
            Point currentDragPoint = e.GetPosition(this.animationFramesItemsControl);

            if(!this.isKeyframeSelectionMode)
            {
                var dragX = Math.Abs(currentDragPoint.X - startDragPoint.X);
                var dragY = Math.Abs(currentDragPoint.Y - startDragPoint.Y);
                if(dragX > SystemParameters.MinimumHorizontalDragDistance ||
                   dragY > SystemParameters.MinimumVerticalDragDistance)
                {
                    this.isKeyframeSelectionMode = true;
                    this.animationFramesItemsControl.CaptureMouse();
                    this.selectionRectangle.Visibility = Visibility.Visible;
                }
                else
                {
                    return;
                }
            }

            this.UpdateSelectionRectangleBounds(currentDragPoint);
            this.UpdateSelectionRectangleSelection(currentDragPoint);
        }

        /// <summary>
        /// Resets all rubber-band state and releases capture. Clearing keyframesForMultiSelect
        /// makes the next drag gather the keyframe elements again.
        /// </summary>
        private void SelectAnimationFramesMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.isKeyframeSelectionMode = false;
            this.isKeyframeSelectionMouseDown = false;
            this.startDragPoint = new Point();
            this.animationFramesItemsControl.ReleaseMouseCapture();
            this.selectionRectangle.Visibility = Visibility.Collapsed;
            this.selectionRectangle.Height = 0;
            this.selectionRectangle.Width = 0;
            this.keyframesForMultiSelect = null;
            this.previouslySelectedKeyframes = null;
        }

        /// <summary>
        /// Orders the corners so left and top hold the smaller coordinates and width and height are
        /// never negative, whichever way the drag goes. A drag from (50,40) to (20,60) gives left
        /// 20, top 40, width 30 and height 20.
        /// </summary>
        private void UpdateSelectionRectangleBounds(Point currentDragPoint)
        {
            if (startDragPoint.X < currentDragPoint.X)
            {
                Canvas.SetLeft(this.selectionRectangle, startDragPoint.X);
                this.selectionRectangle.Width = currentDragPoint.X - startDragPoint.X;
            }
            else
            {
                Canvas.SetLeft(this.selectionRectangle, currentDragPoint.X);
                this.selectionRectangle.Width = startDragPoint.X - currentDragPoint.X;
            }

            if (startDragPoint.Y < currentDragPoint.Y)
            {
                Canvas.SetTop(this.selectionRectangle, startDragPoint.Y);
                this.selectionRectangle.Height = currentDragPoint.Y - startDragPoint.Y;
            }
            else
            {
                Canvas.SetTop(this.selectionRectangle, currentDragPoint.Y);
                this.selectionRectangle.Height = startDragPoint.Y - currentDragPoint.Y;
            }
        }

        /// <summary>
        /// The Rect from the two points is already ordered. Inflate adds 8 on each side
        /// horizontally and 24 vertically, so a drag from (100,50) to (200,60) tests against
        /// (92,26) to (208,84). A keyframe is enclosed only when its whole bounds, transformed into
        /// the items control, lie inside. Keyframe elements are collected on the first move and
        /// reused for the rest of the drag, and keyframes of locked animations are skipped.
        /// </summary>
        private void UpdateSelectionRectangleSelection(Point currentDragPoint)
        {
            Rect dragRect = new Rect(startDragPoint, currentDragPoint);
            dragRect.Inflate(8, 24);
            if (this.keyframesForMultiSelect == null)
                this.keyframesForMultiSelect = this.animationFramesItemsControl.FindChildren<ElementKeyFrame>();

            foreach (ElementKeyFrame frame in this.keyframesForMultiSelect)
            {
                Rect childLocation =
                    VisualTreeHelper.GetDescendantBounds(frame);
                Rect childBounds =
                    frame.TransformToAncestor(this.animationFramesItemsControl).TransformBounds(childLocation);

                IKeyframeViewModel keyframeViewModel;
                
                if(frame.DataContext is IKeyframeViewModel)
                {
                    keyframeViewModel = (IKeyframeViewModel)frame.DataContext;
                    IAnimationViewModel animationViewModel =
                    viewModel.CurrentAnimationsRecursive.FirstOrDefault(x => x.Guid == keyframeViewModel.AnimationGuid);
                    if(animationViewModel != null && animationViewModel.IsLocked)
                    {
                        continue;
                    }

                    // Toggle rule: an unselected keyframe enters the selection while enclosed and
                    // leaves it when the rectangle moves off. A keyframe selected before the drag
                    // stays selected while enclosed but drops out of the snapshot, so moving the
                    // rectangle off it deselects it. Keyframes selected before and never enclosed
                    // stay selected. Once any keyframe is enclosed, a selection of more than one
                    // animation is cleared.
                    if(dragRect.Contains(childBounds))
                    {
                        if(viewModel.SelectedAnimations.Count > 1)
                        {
                            viewModel.SelectedAnimations.Clear();
                        }
                        if(previouslySelectedKeyframes.Contains(keyframeViewModel))
                        {
                            previouslySelectedKeyframes.Remove(keyframeViewModel);
                        }
                        else if (!viewModel.SelectedKeyframes.Contains(keyframeViewModel))
                        {
                            viewModel.SelectedKeyframes.Add(keyframeViewModel);
                        }
                        
                    }
                    else
                    {
                        if(!previouslySelectedKeyframes.Contains(keyframeViewModel) && viewModel.SelectedKeyframes.Contains(keyframeViewModel))
                        {
                            viewModel.SelectedKeyframes.Remove(keyframeViewModel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raised when a keyframe or duration-bar press turns into a drag; the drag-end handlers
        /// raise the matching AnimationElementDragEnd.
        /// </summary>
        public event EventHandler<System.EventArgs> AnimationElementDragStart;
        public void OnAnimationElementDragStart()
        {
            if (this.AnimationElementDragStart == null)
                return;

            this.AnimationElementDragStart(this, System.EventArgs.Empty);
        }

        public event EventHandler<System.EventArgs> AnimationElementDragEnd;
        public void OnAnimationElementDragEnd()
        {
            if(this.AnimationElementDragEnd == null)
                return;

            this.AnimationElementDragEnd(this, System.EventArgs.Empty);
        }
        

        /// <summary>
        /// Filled in the constructor and exposed through DraggableAreas.
        /// </summary>
        private readonly List<FrameworkElement> draggableAreas;
        /// <summary>
        /// Set only by TimelineControlDataContextChanged; null whenever the DataContext is not an
        /// IAnimationTimelineViewModel.
        /// </summary>
        private IAnimationTimelineViewModel viewModel;
        private PropertyObserver<IAnimationTimelineViewModel> viewModelObserver;
        /// <summary>
        /// internalSelectionChange guards the two-way selection sync; isDragging drives the
        /// name-column resize; dragStarted is armed by a left press on the animation list and used
        /// by its drag start.
        /// </summary>
        private bool internalSelectionChange, isDragging, dragStarted;
        private Point dragStartPoint;

        /// <summary>
        /// The two flags separate a pressed button from an active rubber band, and startDragPoint
        /// is the band's anchor in items-control coordinates.
        /// </summary>
        private bool isKeyframeSelectionMode;
        private bool isKeyframeSelectionMouseDown;
        private Point startDragPoint;
        /// <summary>
        /// Set only while HandleViewStartChanged writes the scroll bar value.
        /// </summary>
        private bool isInternalScrollBarValueChange;
        /// <summary>
        /// Drop-target state written by DecideDropTarget and read by the adorner and drop handlers.
        /// </summary>
        private bool _canDrop;
        private ListBoxItem _targetItemContainer;
        private IAnimationViewModel _targetGroup;
        private TimelineDropTargetHighlightAdorner _highlightAdorner;

        /// <summary>
        /// State for one keyframe press; originalKeyframeTime is the baseline that each dragging
        /// event moves forward.
        /// </summary>
        private bool isKeyframeMouseDown;
        private bool isKeyframeDragging;
        private Point keyframeDragStartPoint;
        private Point keyframeRelativeOffset;
        private double originalKeyframeTime;
        private KeyframeDragPanel originalKeyframeDragPanel;
        private ElementKeyFrame originalKeyframeElement;

        /// <summary>
        /// State for one duration-bar press; originalAnimationTime tracks the dragged animation's
        /// first frame.
        /// </summary>
        private bool isAnimationMouseDown;
        private bool isAnimationDragging;
        private Point animationDragStartPoint;
        private Point animationRelativeOffset;
        private double originalAnimationTime;
        private KeyframeDragPanel originalAnimationDragPanel;
        private ElementDuration originalAnimationElement;
        /// <summary>
        /// Snapshot of the keyframe selection at rubber-band start; entries are removed as the band
        /// encloses them.
        /// </summary>
        private IList<IKeyframeViewModel> previouslySelectedKeyframes;
        private IEnumerable<ElementKeyFrame> keyframesForMultiSelect;
    }
}
