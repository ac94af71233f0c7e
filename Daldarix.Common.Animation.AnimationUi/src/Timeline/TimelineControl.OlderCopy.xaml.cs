/*
 * Drives an animation timeline view: it mirrors animation and keyframe selection between a name
 * list box and an IAnimationTimelineViewModel, turns mouse input on keyframe and duration elements
 * into selection changes and group moves, draws a band to select keyframes, and toggles between a
 * normal and a 40-unit minimized layout. The view model comes from DataContext and is swapped in
 * TimelineControlDataContextChanged. There the control subscribes to SelectedAnimations and to
 * ViewStart, which keep the list box and horizontal scroll bar in step. Flags such as
 * internalSelectionChange and isInternalScrollBarValueChange stop those two-way updates from
 * echoing back. Drags run in order: mouse down records the element and start point, mouse move
 * past a threshold hands the element to its KeyframeDragPanel, that panel's Dragging events shift
 * the rest of the selection, and DraggingDidEnd or mouse up resets the state.
 */
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.ViewModels;

namespace Daldarix.Common.Animation.AnimationUi.Timeline
{
    /// <summary>
    /// Interaction logic for TimelineControl.xaml
    /// </summary>
    public partial class TimelineControl : UserControl
    {
        /// <summary>
        /// Registered without a default value, so it starts false; each change runs
        /// OnIsMinimizedChanged, which swaps the layout and raises IsMinimizedChanged.
        /// </summary>
        public static readonly DependencyProperty IsMinimizedProperty = DependencyProperty.Register(
            "IsMinimized", typeof(bool), typeof(TimelineControl), new PropertyMetadata(OnIsMinimizedChanged));

        /// <summary>
        /// Binds two-way by default, so a binding on it writes control-side changes back to its
        /// source; the change callback only resizes the palette column.
        /// </summary>
        public static readonly DependencyProperty IsEditPanelOpenProperty = DependencyProperty.Register(
            "IsEditPanelOpen", typeof(bool), typeof(TimelineControl), new FrameworkPropertyMetadata(
                false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsEditPanelOpenChanged));

        /// <summary>
        /// Space in device-independent units that must stay to the right of the name column while
        /// OnPreviewMouseMove resizes it.
        /// </summary>
        private const double MIN_TIMELINE_WIDTH = 400;
        
        /// <summary>
        /// Filled once in the constructor with three named elements and exposed read-only through
        /// DraggableAreas.
        /// </summary>
        readonly List<FrameworkElement> draggableAreas;
        public IEnumerable<FrameworkElement> DraggableAreas { get { return this.draggableAreas; } }

        /// <summary>
        /// Set from DataContext in TimelineControlDataContextChanged; null when DataContext is not
        /// an IAnimationTimelineViewModel, which most handlers check before use.
        /// </summary>
        private IAnimationTimelineViewModel viewModel;
        /// <summary>
        /// Watches ViewStart on the current view model so the scroll bar can follow it;
        /// unregistered and replaced on each DataContext change.
        /// </summary>
        private PropertyObserver<IAnimationTimelineViewModel> viewModelObserver;
        /// <summary>
        /// Set while one side of the list box / view model selection sync writes to the other, so
        /// the change event this raises on the other side returns early instead of copying the
        /// selection back.
        /// </summary>
        private bool internalSelectionChange;
        /// <summary>
        /// Read by the preview mouse overrides: while true, mouse moves resize the name column and
        /// a left-button release clears it and releases capture.
        /// </summary>
        private bool isDragging;
        /// <summary>
        /// True once a band drag has moved past the system drag distance; from then on the
        /// selection rectangle is shown and updated.
        /// </summary>
        private bool isKeyframeSelectionMode;
        /// <summary>
        /// Set when the mouse goes down on the frames area and cleared when the band ends;
        /// SelectAnimationFramesMouseMove does nothing without it.
        /// </summary>
        private bool isKeyframeSelectionMouseDown;
        /// <summary>
        /// Mouse-down position relative to animationFramesItemsControl; one fixed corner of the
        /// band rectangle.
        /// </summary>
        private Point startDragPoint;
        /// <summary>
        /// The next three values hold the layout that SetStateToMinimized overwrites, so
        /// SetStateToNormal can put it back.
        /// </summary>
        private int previousTimeMarkerDragPanelRow;
        private int previousRulerRow;
        private int previousAdvancedSettingsRowZIndex;
        /// <summary>
        /// Set while HandleViewStartChanged writes to the scroll bar, so
        /// HorizontalScrollBarValueChanged does not push that value back into the view model.
        /// </summary>
        private bool isInternalScrollBarValueChange;

        /// <summary>
        /// Keyframe drag state: mouse-down flag, past-threshold flag, start point relative to this
        /// control, grab offset inside the element, and the dragged keyframe's last known time.
        /// </summary>
        private bool isKeyframeMouseDown;
        private bool isKeyframeDragging;
        private Point keyframeDragStartPoint;
        private Point keyframeRelativeOffset;
        /// <summary>
        /// Baseline for KeyframeDragPanelDragging; after each Dragging event it becomes the dragged
        /// keyframe's current FrameTime, so each delta covers only the latest step.
        /// </summary>
        private double originalKeyframeTime;
        private KeyframeDragPanel originalKeyframeDragPanel;
        private ElementKeyFrame originalKeyframeElement;

        /// <summary>
        /// Duration drag state with the same layout as the keyframe fields; originalAnimationTime
        /// tracks the FrameTime of the dragged animation's first frame.
        /// </summary>
        private bool isAnimationMouseDown;
        private bool isAnimationDragging;
        private Point animationDragStartPoint;
        private Point animationRelativeOffset;
        private double originalAnimationTime;
        private KeyframeDragPanel originalAnimationDragPanel;
        private ElementDuration originalAnimationElement;

        /// <summary>
        /// Copy of SelectedKeyframes taken when a band starts; keyframes in it are not removed when
        /// the band fails to cover them.
        /// </summary>
        private List<IKeyframeViewModel> previouslySelectedKeyframes;
        /// <summary>
        /// ElementKeyFrame children found on the first band update and reused for the rest of that
        /// band; set back to null when the band ends.
        /// </summary>
        private IEnumerable<ElementKeyFrame> keyframesForMultiSelect;

        public event EventHandler<EventArgs> IsMinimizedChanged;

        /// <summary>
        /// Forwards the static property callback to the instance whose property changed.
        /// </summary>
        private static void OnIsMinimizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (TimelineControl)d;
            control.OnIsMinimizedChanged(e);
        }

        /// <summary>
        /// A true value applies the minimized layout and a false one restores the normal layout;
        /// the event is raised after the layout has been applied, so listeners see the new state.
        /// </summary>
        private void OnIsMinimizedChanged(DependencyPropertyChangedEventArgs e)
        {
            var isExpanded = this.IsMinimized;
            if (isExpanded)
            {
                this.SetStateToMinimized();
            }
            else
            {
                this.SetStateToNormal();
            }

            if (IsMinimizedChanged != null)
                IsMinimizedChanged(this, EventArgs.Empty);
        }

        public bool IsMinimized
        {
            get { return (bool)this.GetValue(IsMinimizedProperty); }
            set { this.SetValue(IsMinimizedProperty, value); }
        }

        private static void OnIsEditPanelOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (TimelineControl)d;
            control.OnIsEditPanelOpenChanged(e);
        }

        /// <summary>
        /// Opening sets the palette column to the content's MinWidth plus 89, with a minimum of
        /// that MinWidth: a MinWidth of 200 gives width 289 and minimum 200. Closing sets both to
        /// 0, so the column takes no space.
        /// </summary>
        private void OnIsEditPanelOpenChanged(DependencyPropertyChangedEventArgs e)
        {
            var isOpen = this.IsEditPanelOpen;
            if (isOpen)
            {
                this.animationPaletteColumn.Width = new GridLength(this.animationPaletteContentControl.MinWidth + 89);
                this.animationPaletteColumn.MinWidth = this.animationPaletteContentControl.MinWidth;
            }
            else
            {
                this.animationPaletteColumn.Width = new GridLength(0);
                this.animationPaletteColumn.MinWidth = 0;
            }
        }

        public bool IsEditPanelOpen
        {
            get => (bool)this.GetValue(IsEditPanelOpenProperty);
            set => this.SetValue(IsEditPanelOpenProperty, value);
        }
        
        /// <summary>
        /// Zero defaults are what SetStateToNormal applies if it runs before any minimize has saved
        /// real values.
        /// </summary>
        private Thickness previousTimeMarkerDragPanelMargin = new Thickness(0);
        private Thickness previousRulerBorderThickness = new Thickness(0);
        private Thickness previousRulerPadding = new Thickness(0);
        private Thickness previousRulerMargin = new Thickness(0);

        /// <summary>
        /// Focusable lets the control take keyboard focus; the constructor hooks scroll bar and
        /// DataContext changes.
        /// </summary>
        public TimelineControl()
        {
            this.InitializeComponent();
            
            Focusable = true;
            
            horizontalScrollBar.ValueChanged += HorizontalScrollBarValueChanged;
            DataContextChanged += TimelineControlDataContextChanged;

            // The named elements exist only after InitializeComponent, so the list is built after
            // that call.
            draggableAreas = new List<FrameworkElement>() {
                this.draggableArea1,
                this.draggableArea2,
                this.draggableArea3
            };
        }

        /// <summary>
        /// Shows the scrolling content again and restores the rows, z-index, margins and ruler
        /// spacing saved by SetStateToMinimized. If no minimize has happened yet, the field
        /// defaults (row 0, z-index 0, zero thickness) are applied. The height may then range from
        /// 140 upward with no limit.
        /// </summary>
        private void SetStateToNormal()
        {
            this.mainScrollViewer.Visibility = Visibility.Visible;
            this.horizontalScrollBar.Visibility = Visibility.Visible;
            this.outerBorder.Visibility = Visibility.Visible;

            Grid.SetRow(this.timeMarkerDragPanel, previousTimeMarkerDragPanelRow);
            Grid.SetRow(this.ruler, previousRulerRow);
            Panel.SetZIndex(this.advancedSettingsRow, previousAdvancedSettingsRowZIndex); 
            this.timeMarkerDragPanel.Margin = previousTimeMarkerDragPanelMargin;
            this.ruler.BorderThickness = previousRulerBorderThickness;
            this.ruler.Padding = previousRulerPadding;
            this.ruler.Margin = previousRulerMargin;

            this.MinHeight = 140;
            this.MaxHeight = Double.PositiveInfinity;
        }

        /// <summary>
        /// Hides the scrolling content, saves the current layout, and moves the time marker panel
        /// and ruler into row 0 so they form a single 40-unit strip. The saving must come before
        /// the new values are written; otherwise the minimized values would be saved and restored
        /// later.
        /// </summary>
        private void SetStateToMinimized()
        {
            this.mainScrollViewer.Visibility = Visibility.Collapsed;
            this.horizontalScrollBar.Visibility = Visibility.Collapsed;
            this.outerBorder.Visibility = Visibility.Collapsed;

            previousTimeMarkerDragPanelRow = Grid.GetRow(this.timeMarkerDragPanel);
            previousTimeMarkerDragPanelMargin = this.timeMarkerDragPanel.Margin;
            previousAdvancedSettingsRowZIndex = Panel.GetZIndex(this.advancedSettingsRow);
            previousRulerRow = Grid.GetRow(this.ruler);
            previousRulerBorderThickness = this.ruler.BorderThickness;
            previousRulerPadding = this.ruler.Padding;
            previousRulerMargin = this.ruler.Margin;

            Grid.SetRow(this.timeMarkerDragPanel, 0);
            Grid.SetRow(this.ruler, 0);
            Panel.SetZIndex(this.advancedSettingsRow, 0);
            this.timeMarkerDragPanel.Margin = new Thickness(0, 2, 0, 0);
            this.ruler.BorderThickness = new Thickness(1);
            this.ruler.Padding = new Thickness(0, 12, 0, 0);
            this.ruler.Margin = new Thickness(0, 1, 0, 0);

            // With a view model, minimizing closes the edit panel and clears both selections; the
            // zoom only runs when at least one animation exists.
            if (this.viewModel != null)
            {
                this.viewModel.IsEditPanelOpen = false;
                this.viewModel.SelectedAnimations.Clear();
                this.viewModel.SelectedKeyframes.Clear();
                if (this.viewModel.Animations.Count > 0)
                {
                    this.viewModel.ZoomToTimeline(true);
                }
            }

            this.MinHeight = 40;
            this.MaxHeight = 40;
        }

        /// <summary>
        /// Copies the view model's animation selection into the list box by clearing it and adding
        /// each item; the flag makes AnimationListBoxSelectionChanged ignore the events this
        /// raises.
        /// </summary>
        private void ViewModelSelectedAnimationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.viewModel == null || this.viewModel.SelectedAnimations == null || this.internalSelectionChange)
                return;

            internalSelectionChange = true;
            this.animationNamesListBox.SelectedItems.Clear();
            foreach (var a in this.viewModel.SelectedAnimations)
            {
                this.animationNamesListBox.SelectedItems.Add(a);
            }
            internalSelectionChange = false;
        }

        /// <summary>
        /// Copies the list box selection into the view model and clears the keyframe selection, so
        /// animations and keyframes are not selected together. OfType drops any selected item that
        /// is not an IAnimationViewModel.
        /// </summary>
        private void AnimationListBoxSelectionChanged(object sender, EventArgs e)
        {
            if (viewModel == null || internalSelectionChange)
                return;

            internalSelectionChange = true;
            viewModel.SelectedAnimations.Clear();
            viewModel.SelectedKeyframes.Clear();
            var animations = this.animationNamesListBox.SelectedItems.OfType<IAnimationViewModel>();
            foreach (var a in animations)
            {
                viewModel.SelectedAnimations.Add(a);
            }
            internalSelectionChange = false;
        }

        /// <summary>
        /// Scrolling slides the view window without changing its width: ViewStart takes the new
        /// value and ViewEnd moves by the same delta. With a view of 10–50, moving the bar from 10
        /// to 15 gives 15–55.
        /// </summary>
        private void HorizontalScrollBarValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (viewModel == null || isInternalScrollBarValueChange)
                return;

            var delta = e.NewValue - e.OldValue;
            viewModel.ViewStart = e.NewValue;
            viewModel.ViewEnd += delta;
        }

        /// <summary>
        /// Writes ViewStart into the scroll bar with the guard set, so
        /// HorizontalScrollBarValueChanged returns early instead of shifting ViewEnd a second time.
        /// </summary>
        private void HandleViewStartChanged(IAnimationTimelineViewModel vm)
        {
            this.isInternalScrollBarValueChange = true;
            this.horizontalScrollBar.Value = vm.ViewStart;
            this.isInternalScrollBarValueChange = false;
        }

        /// <summary>
        /// The old view model is unhooked before the new one is read, so its selection and
        /// ViewStart changes stop reaching this control; a null or wrong-typed DataContext leaves
        /// the control with no view model.
        /// </summary>
        private void TimelineControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.SelectedAnimations.CollectionChanged -= ViewModelSelectedAnimationsCollectionChanged;
                viewModelObserver.UnregisterHandler(x => x.ViewStart);
                viewModelObserver = null;
            }
            viewModel = DataContext as IAnimationTimelineViewModel;
            if (viewModel == null)
                return;
            
            this.viewModelObserver = new PropertyObserver<Daldarix.Common.DataModel.ViewModels.IAnimationTimelineViewModel>(this.viewModel);
            this.viewModelObserver.RegisterHandler(x => x.ViewStart, this.HandleViewStartChanged);
            viewModel.SelectedAnimations.CollectionChanged += ViewModelSelectedAnimationsCollectionChanged;

            // Zooms once after each new view model is attached.
            viewModel.ZoomToTimeline();
        }

        /// <summary>
        /// Clears both selections on a mouse-down in the name list; viewModel is used without a
        /// null check, so it is expected to be set.
        /// </summary>
        private void AnimationNamesListBoxMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (viewModel.SelectedAnimations.Count > 0)
            {
                viewModel.SelectedAnimations.Clear();
            }
            if (viewModel.SelectedKeyframes.Count > 0)
            {
                viewModel.SelectedKeyframes.Clear();
            }
        }

        private void AnimationNameTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A double-click on a name TextBlock makes that animation the only selected one, either by
        /// replacing the selection or by removing the others, and starts name editing. If the
        /// parent's second visual child is a TextBox named editTextBox, that box gets the name,
        /// selects all its text and takes keyboard focus.
        /// </summary>
        private void AnimationItemDoubleClickHandler(object sender, MouseButtonEventArgs e)
        {
            var textBlock = e.OriginalSource as TextBlock;
            if (textBlock == null)
                return;

            var animation = textBlock.DataContext as IAnimationViewModel;
            if (animation == null)
                return;

            if (!viewModel.SelectedAnimations.Contains(animation))
            {
                viewModel.SelectedAnimations.Clear();
                viewModel.SelectedAnimations.Add(animation);
            }
            else if (viewModel.SelectedAnimations.Count > 1)
            {
                // ToList copies the other items first; removing from SelectedAnimations while
                // enumerating a Where query over it would throw InvalidOperationException.
                foreach (var x in viewModel.SelectedAnimations.Where(x => x != animation).ToList())
                {
                    viewModel.SelectedAnimations.Remove(x);
                }
            }
            
            var parent = VisualTreeHelper.GetParent(textBlock);
            // Expects the edit TextBox to be the second visual child of the TextBlock's parent.
            var childTextBox = VisualTreeHelper.GetChild(parent, 1) as TextBox;

            animation.IsNameBeingEdited = true;
            if (childTextBox != null && childTextBox.Name == "editTextBox")
            {
                childTextBox.Text = animation.Name;
                childTextBox.SelectAll();
                Keyboard.Focus(childTextBox);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enter, Return, Escape and Tab end name editing for the text box's animation; any other
        /// key, or a sender that is not a FrameworkElement, is ignored.
        /// </summary>
        private void AnimationNameTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            var allowedKeys = new Key[] { Key.Enter, Key.Return, Key.Escape, Key.Tab };
            var textBox = sender as FrameworkElement;
            if (!allowedKeys.Contains(e.Key) || textBox == null)
                return;

            var animation = textBox.DataContext as IAnimationViewModel;
            if (animation == null)
                return;

            animation.IsNameBeingEdited = false;
            // Tab moves editing to a neighbouring name; the key is marked handled only when that
            // move succeeds, otherwise normal Tab navigation goes ahead.
            if (e.Key == Key.Tab)
            {
                e.Handled = HandleAnimationNameEditTextBoxNavigation(animation);
            }
        }
        
        /// <summary>
        /// Plain Tab goes to the next animation and Shift+Tab to the previous one; because the
        /// check is for Shift alone, Ctrl+Shift+Tab also goes forward. From index 2, Shift+Tab
        /// targets index 1; from index 0 it targets -1, which fails the range check and returns
        /// false. The current animation leaves the selection even when no move happens.
        /// </summary>
        private bool HandleAnimationNameEditTextBoxNavigation(IAnimationViewModel animation)
        {
            var animationIndex = viewModel.Animations.IndexOf(animation);
            var tabbingFromTop = Keyboard.Modifiers == ModifierKeys.Shift;

            var nextIndex = tabbingFromTop ? animationIndex - 1 : animationIndex + 1;

            if (viewModel.SelectedAnimations.Contains(animation))
            {
                viewModel.SelectedAnimations.Remove(animation);
            }

            if (animationIndex != -1 && nextIndex >= 0 && nextIndex < viewModel.Animations.Count)
            {
                var nextAnimation = viewModel.Animations.ElementAtOrDefault(nextIndex);
                // ContainerFromItem returns null for an item that has no generated container, and
                // then nothing moves.
                var nextAnimationElement = this.animationNamesListBox.ItemContainerGenerator.ContainerFromItem(nextAnimation) as FrameworkElement;
                if (nextAnimation != null && nextAnimationElement != null) 
                {
                    nextAnimation.IsNameBeingEdited = true;
                    viewModel.SelectedAnimations.Add(nextAnimation);

                    var nextAnimationEditTextBox = nextAnimationElement.FindChild<TextBox>();
                    if (nextAnimationEditTextBox != null && nextAnimationEditTextBox.Name == "editTextBox")
                    {
                        Keyboard.Focus(nextAnimationEditTextBox);
                        nextAnimationEditTextBox.SelectAll();
                        return true;
                    }
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Opens the edit panel without changing the selection.
        /// </summary>
        private void KeyFrameMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            viewModel.IsEditPanelOpen = true;
        }

        /// <summary>
        /// A double-click on a duration adds its animation to the current selection, keeping the
        /// others, and opens the edit panel.
        /// </summary>
        private void ElementDurationMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var animationPanel = sender as ElementDuration;
            if (animationPanel == null)
                return;

            var animation = animationPanel.DataContext as IAnimationViewModel;
            if (animation == null)
                return;

            if (!viewModel.SelectedAnimations.Contains(animation))
            {
                viewModel.SelectedAnimations.Add(animation);
            }
            viewModel.IsEditPanelOpen = true;
        }

        /// <summary>
        /// Handles only left and right presses on an ElementKeyFrame. Keyframes of locked
        /// animations are ignored before any selection or drag state is set. A right press selects
        /// only this keyframe unless it is already part of the selection, so a group stays intact
        /// for a context action; no drag is set up. A left press follows the Ctrl/Shift rules below
        /// and then prepares a possible drag.
        /// </summary>
        private void KeyFrameMouseDown(object sender, MouseButtonEventArgs e)
        {
            var keyframeElement = sender as ElementKeyFrame;
            if (keyframeElement == null ||
                (e.ChangedButton != MouseButton.Left && e.ChangedButton != MouseButton.Right))
            {
                return;
            }
            this.originalKeyframeElement = keyframeElement;

            // With no view model or no keyframe DataContext, selection handling is skipped, but
            // the drag setup below still runs.
            var keyframe = originalKeyframeElement.DataContext as IKeyframeViewModel;
            if (viewModel != null && keyframe != null)
            {
                var animationViewModel = viewModel.Animations.FirstOrDefault(x => x.Guid == keyframe.AnimationGuid);
                if (animationViewModel != null && animationViewModel.IsLocked)
                    return;

                if (e.ChangedButton == MouseButton.Right)
                {
                    if (viewModel.SelectedAnimations.Count > 0)
                    {
                        viewModel.SelectedAnimations.Clear();
                    }
                    if (viewModel.SelectedKeyframes.Count == 0)
                    {
                        viewModel.SelectedKeyframes.Add(keyframe);
                    }
                    else if (!viewModel.SelectedKeyframes.Contains(keyframe))
                    {
                        viewModel.SelectedKeyframes.Clear();
                        viewModel.SelectedKeyframes.Add(keyframe);
                    }
                    keyframeElement.Focus();
                    e.Handled = true;
                    return;
                }

                // A plain click on an already selected keyframe keeps the whole group so it can be
                // dragged together; KeyFrameMouseUp narrows the selection to this keyframe if no
                // drag follows.
                if (viewModel.SelectedKeyframes.Contains(keyframe))
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        viewModel.SelectedKeyframes.Remove(keyframe);
                    }
                }
                else
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        if (viewModel.SelectedAnimations.Count > 0)
                        {
                            viewModel.SelectedAnimations.Clear();
                        }
                        viewModel.SelectedKeyframes.Add(keyframe);
                    }
                    else
                    {
                        if (viewModel.SelectedAnimations.Count > 0)
                        {
                            viewModel.SelectedAnimations.Clear();
                        }
                        viewModel.SelectedKeyframes.Clear();
                        viewModel.SelectedKeyframes.Add(keyframe);
                    }
                }
                // Baseline that the first Dragging event measures its delta against.
                this.originalKeyframeTime = keyframe.FrameTime;
            }

            this.originalKeyframeDragPanel = keyframeElement.GetVisualAncestor<KeyframeDragPanel>();
            if (this.originalKeyframeDragPanel != null)
            {
                // Set the Background to a non-null value so the DragPanel can receive drag events.
                this.originalKeyframeDragPanel.Background = new SolidColorBrush(Colors.Transparent);
            }

            Keyboard.Focus(keyframeElement);

            // The start point, relative to this control, feeds the drag threshold; the offset
            // inside the element lets SetDragElement keep the grab point under the pointer.
            this.keyframeDragStartPoint = e.GetPosition(this);
            this.keyframeRelativeOffset = e.GetPosition(keyframeElement);

            this.isKeyframeMouseDown = true;
            e.Handled = true;
        }

        /// <summary>
        /// Does nothing until a keyframe mouse-down. Moves under the horizontal drag threshold are
        /// swallowed. Each later move sets the dragging flag, hands the element to the drag panel
        /// and raises AnimationElementDragStart, on every such move rather than only the first.
        /// </summary>
        private void KeyFrameMouseMove(object sender, MouseEventArgs e)
        {
            if (!this.isKeyframeMouseDown)
                return;

            var currentPoint = e.GetPosition(this);
            if (!DragDropController.IsMovementBigEnoughToDragHorizontally(this.keyframeDragStartPoint, currentPoint))
            {
                e.Handled = true;
                return;
            }

            this.isKeyframeDragging = true;

            if (this.originalKeyframeDragPanel != null)
            {
                this.originalKeyframeDragPanel.SetDragElement(this.originalKeyframeElement, this.keyframeRelativeOffset);
            }
            this.OnAnimationElementDragStart();
        }

        /// <summary>
        /// A release with no drag completes the click rule from KeyFrameMouseDown: a plain click on
        /// a keyframe that is still selected leaves it as the only selection. Clearing the panel
        /// background stops it from taking drag events, and the flags are reset so later mouse
        /// moves are ignored. AnimationElementDragEnd is not raised here.
        /// </summary>
        private void KeyFrameMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!this.isKeyframeMouseDown)
                return;
            
            if (!this.isKeyframeDragging)
            {
                var keyframe = (((FrameworkElement)sender).DataContext as IKeyframeViewModel);
                if (keyframe != null && viewModel.SelectedKeyframes.Contains(keyframe) && Keyboard.Modifiers != ModifierKeys.Control && Keyboard.Modifiers != ModifierKeys.Shift)
                {
                    viewModel.SelectedAnimations.Clear();
                    viewModel.SelectedKeyframes.Clear();
                    viewModel.SelectedKeyframes.Add(keyframe);
                }
            }

            if (this.originalKeyframeDragPanel != null)
            {
                this.originalKeyframeDragPanel.Background = null;
                this.originalKeyframeDragPanel = null;
            }

            this.isKeyframeDragging = false;
            this.isKeyframeMouseDown = false;
            e.Handled = true;
        }

        /// <summary>
        /// Runs when the drag panel reports the end of a drag that began with a keyframe
        /// mouse-down; it restores the background, raises AnimationElementDragEnd and resets the
        /// drag flags.
        /// </summary>
        private void KeyframeDragPanelDraggingDidEnd(object sender, RoutedEventArgs e)
        {
            if (!this.isKeyframeMouseDown)
                return;

            if (this.originalKeyframeDragPanel != null)
            {
                this.originalKeyframeDragPanel.Background = null;
                this.originalKeyframeDragPanel = null;
            }

            this.OnAnimationElementDragEnd();

            this.isKeyframeDragging = false;
            this.isKeyframeMouseDown = false;
        }
        
        /// <summary>
        /// With more than one keyframe selected, each Dragging event shifts the other selected
        /// keyframes by how far the dragged one moved since the last event. With a baseline of 10
        /// and a current time of 12, the delta is 2, and others at 5 and 20 move to 7 and 22. With
        /// a single selection nothing happens here.
        /// </summary>
        private void KeyframeDragPanelDragging(object sender, RoutedEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            if (element == null || this.originalKeyframeDragPanel == null || viewModel == null)
                return;

            if (viewModel.SelectedKeyframes.Count > 1)
            {
                IKeyframeViewModel keyframe = null;
                if (element is ContentPresenter)
                {
                    keyframe = ((ContentPresenter)element).Content as IKeyframeViewModel;
                }
                else
                {
                    keyframe = element.DataContext as IKeyframeViewModel;
                }

                if (keyframe == null)
                    return;

                var currentTime = HorizontalDragPanel.GetCurrentTime(element);
                var delta = currentTime - this.originalKeyframeTime;

                if (delta == 0)
                    return;

                // Lazy query, enumerated once for the check and once for the move; both passes see
                // the same selection because nothing changes it in between.
                var otherKeyframes = viewModel.SelectedKeyframes.Where(x => x != keyframe);
                // If any shifted time would fall below 0, none of them move and the panel is told
                // the time cannot change; for example a keyframe at 1 with a delta of -2 blocks
                // the whole step.
                var cantChangeKeyframeTime = otherKeyframes.Select(x => x.FrameTime + delta).Any(x => x < 0);
                this.originalKeyframeDragPanel.SetCanChangeKeyframeTime(!cantChangeKeyframeTime);
                if (!cantChangeKeyframeTime)
                {
                    foreach (var k in otherKeyframes)
                    {
                        k.FrameTime += delta;
                    }
                }
                // The new baseline is the dragged keyframe's own FrameTime, whatever the panel set
                // it to.
                this.originalKeyframeTime = keyframe.FrameTime;
            }
        }

        /// <summary>
        /// Uses the same scheme as KeyFrameMouseDown, but for ElementDuration and the animation
        /// selection: locked animations are ignored, and any change to the animation selection
        /// clears selected keyframes. Unlike the keyframe path, the drag panel background is not
        /// changed here.
        /// </summary>
        private void AnimationMouseDown(object sender, MouseButtonEventArgs e)
        {
            var animationElement = sender as ElementDuration;
            if (animationElement == null ||
                (e.ChangedButton != MouseButton.Left && e.ChangedButton != MouseButton.Right))
            {
                return;
            }
            this.originalAnimationElement = animationElement;

            var animation = originalAnimationElement.DataContext as IAnimationViewModel;
            if (viewModel != null && animation != null)
            {
                if (animation.IsLocked)
                    return;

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
                    else if (!viewModel.SelectedAnimations.Contains(animation))
                    {
                        if (viewModel.SelectedKeyframes.Count > 0)
                        {
                            viewModel.SelectedKeyframes.Clear();
                        }
                        viewModel.SelectedAnimations.Clear();
                        viewModel.SelectedAnimations.Add(animation);
                    }
                    Keyboard.Focus(animationElement);
                    e.Handled = true;
                    return;
                }

                if (viewModel.SelectedAnimations.Contains(animation))
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        viewModel.SelectedAnimations.Remove(animation);
                    }
                }
                else
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        if (viewModel.SelectedKeyframes.Count > 0)
                        {
                            viewModel.SelectedKeyframes.Clear();
                        }
                        viewModel.SelectedAnimations.Add(animation);
                    }
                    else
                    {
                        if (viewModel.SelectedKeyframes.Count > 0)
                        {
                            viewModel.SelectedKeyframes.Clear();
                        }
                        viewModel.SelectedAnimations.Clear();
                        viewModel.SelectedAnimations.Add(animation);
                    }
                }
                // Baseline for AnimationDragPanelDragging, taken from the first frame; First
                // throws InvalidOperationException when the animation has no frames.
                this.originalAnimationTime = animation.Frames.First().FrameTime;
            }

            this.originalAnimationDragPanel = animationElement.GetVisualAncestor<KeyframeDragPanel>();

            Keyboard.Focus(animationElement);

            this.animationDragStartPoint = e.GetPosition(this);
            this.animationRelativeOffset = e.GetPosition(animationElement);

            this.isAnimationMouseDown = true;
            e.Handled = true;
        }

        /// <summary>
        /// Same threshold and hand-off as KeyFrameMouseMove, using the animation drag state; past
        /// the threshold it repeats on every move.
        /// </summary>
        private void AnimationMouseMove(object sender, MouseEventArgs e)
        {
            if (!this.isAnimationMouseDown)
                return;

            var currentPoint = e.GetPosition(this);
            if (!DragDropController.IsMovementBigEnoughToDragHorizontally(this.animationDragStartPoint, currentPoint))
            {
                e.Handled = true;
                return;
            }

            this.isAnimationDragging = true;

            if (this.originalAnimationDragPanel != null)
            {
                this.originalAnimationDragPanel.SetDragElement(this.originalAnimationElement, this.animationRelativeOffset);
            }
            this.OnAnimationElementDragStart();
        }

        /// <summary>
        /// A release with no drag leaves a clicked, still-selected animation as the only selection
        /// when no Ctrl or Shift is held, and clears the keyframe selection. Only the panel
        /// reference is dropped, since no background was set for this path.
        /// </summary>
        private void AnimationMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!this.isAnimationMouseDown)
                return;
            
            if (!this.isAnimationDragging)
            {
                var animation = ((FrameworkElement)sender).DataContext as IAnimationViewModel;
                if (animation != null && viewModel.SelectedAnimations.Contains(animation) && Keyboard.Modifiers != ModifierKeys.Control && Keyboard.Modifiers != ModifierKeys.Shift)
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
        /// Ends a drag that began with an animation mouse-down: it raises AnimationElementDragEnd
        /// and resets the drag state.
        /// </summary>
        private void AnimationDragPanelDraggingDidEnd(object sender, RoutedEventArgs e)
        {
            if (!this.isAnimationMouseDown)
                return;

            this.OnAnimationElementDragEnd();

            this.originalAnimationDragPanel = null;

            this.isAnimationDragging = false;
            this.isAnimationMouseDown = false;
        }

        /// <summary>
        /// Shifts every frame of the other selected animations by the change in the dragged
        /// animation's first-frame time. This is not limited to multi-selection: with one animation
        /// selected the other set is empty, the check finds nothing and the panel is told the time
        /// can change. With a baseline of 4 and a current time of 7, the delta is 3, so another
        /// animation's frames at 0 and 6 move to 3 and 9.
        /// </summary>
        private void AnimationDragPanelDragging(object sender, RoutedEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            if (element == null || this.originalAnimationDragPanel == null || viewModel == null)
                return;

            IAnimationViewModel animation = null;
            if (element is ContentPresenter)
            {
                animation = ((ContentPresenter)element).Content as IAnimationViewModel;
            }
            else
            {
                animation = element.DataContext as IAnimationViewModel;
            }

            if (animation == null)
                return;

            {
                var currentTime = HorizontalDragPanel.GetCurrentTime(element);
                var delta = currentTime - this.originalAnimationTime;

                if (delta == 0)
                    return;

                var otherAnimations = viewModel.SelectedAnimations.Where(x => x != animation);
                // A single frame of any other selected animation that would fall below 0 blocks
                // the whole step.
                var cantChangeKeyframeTime = otherAnimations.SelectMany(x => x.Frames).Select(x => x.FrameTime + delta).Any(x => x < 0);
                this.originalAnimationDragPanel.SetCanChangeKeyframeTime(!cantChangeKeyframeTime);
                if (!cantChangeKeyframeTime)
                {
                    foreach (var k in otherAnimations.SelectMany(x => x.Frames))
                    {
                        k.FrameTime += delta;
                    }
                }
                // The new baseline is the dragged animation's current first-frame time.
                this.originalAnimationTime = animation.Frames.First().FrameTime;
            }
        }

        /// <summary>
        /// Ends a name-column resize by clearing the flag and releasing mouse capture; base
        /// handling runs first.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            if (!isDragging)
                return;

            isDragging = false;
            Mouse.Capture(null);
        }

        /// <summary>
        /// While the flag is set, the name column width follows the pointer X, but only when X lies
        /// between 0 and ActualWidth minus 400. With ActualWidth 1000, X from 0 to 600 is applied;
        /// at X 650 the move is ignored and the width stays.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (!isDragging)
                return;

            var point = e.GetPosition(this);
            if (point.X < 0 || point.X > ActualWidth - MIN_TIMELINE_WIDTH)
                return;

            this.nameColumn.Width = new GridLength(point.X);
        }

        /// <summary>
        /// Sets Cursor back to null when the pointer leaves the control.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            this.Cursor = null;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Starts a possible band selection. Without Shift both selections are cleared; with Shift
        /// they are kept, so the band adds to them. The snapshot, start point and outside-release
        /// handler are set up before the flag, and the handler ends the band even when the release
        /// happens away from the captured items control.
        /// </summary>
        private void AnimationKeyframesItemsControlMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.Shift)
            {
                if (viewModel.SelectedKeyframes.Count > 0)
                {
                    viewModel.SelectedKeyframes.Clear();
                }
                if (viewModel.SelectedAnimations.Count > 0)
                {
                    viewModel.SelectedAnimations.Clear();
                }
            }
            this.previouslySelectedKeyframes = new List<IKeyframeViewModel>(viewModel.SelectedKeyframes);

            this.startDragPoint = e.GetPosition(this.animationFramesItemsControl);
            Mouse.AddPreviewMouseUpOutsideCapturedElementHandler(
                this.animationFramesItemsControl,
                this.KeyframeSelectionPreviewMouseUpOutsideCapturedElementsHandler);

            this.isKeyframeSelectionMouseDown = true;
        }

        /// <summary>
        /// Ends the band through the normal release routine with null arguments, which it does not
        /// read, then removes itself so each registration fires once.
        /// </summary>
        private void KeyframeSelectionPreviewMouseUpOutsideCapturedElementsHandler(object sender, MouseButtonEventArgs e)
        {
            this.SelectAnimationFramesMouseLeftButtonUp(null, null);
            Mouse.RemovePreviewMouseUpOutsideCapturedElementHandler(
                this.animationFramesItemsControl,
                this.KeyframeSelectionPreviewMouseUpOutsideCapturedElementsHandler);
        }

        /// <summary>
        /// Band mode starts only when the pointer moves past the system minimum drag distance on
        /// either axis; it then captures the mouse to the items control and shows the rectangle.
        /// From then on every move resizes the rectangle and updates the selection.
        /// </summary>
        private void SelectAnimationFramesMouseMove(object sender, MouseEventArgs e)
        {
            if (!this.isKeyframeSelectionMouseDown)
                return;

            var currentDragPoint = e.GetPosition(this.animationFramesItemsControl);
            if (!this.isKeyframeSelectionMode)
            {
                var diffX = Math.Abs(currentDragPoint.X - this.startDragPoint.X);
                var diffY = Math.Abs(currentDragPoint.Y - this.startDragPoint.Y);
                if (diffX > SystemParameters.MinimumHorizontalDragDistance ||
                    diffY > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Enable selection.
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
        /// Resets the band: it clears the flags, releases capture, hides the rectangle at zero
        /// size, and drops the cached elements and snapshot so the next band finds fresh ones.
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
        /// Keeps the rectangle's width and height positive whichever way the pointer moves: start
        /// (100,50) and current (60,80) give left 60, width 40, top 50, height 30.
        /// </summary>
        private void UpdateSelectionRectangleBounds(Point currentDragPoint)
        {
            if (this.startDragPoint.X < currentDragPoint.X)
            {
                Canvas.SetLeft(this.selectionRectangle, this.startDragPoint.X);
                this.selectionRectangle.Width = currentDragPoint.X - this.startDragPoint.X;
            }
            else
            {
                Canvas.SetLeft(this.selectionRectangle, currentDragPoint.X);
                this.selectionRectangle.Width = this.startDragPoint.X - currentDragPoint.X;
            }

            if (this.startDragPoint.Y < currentDragPoint.Y)
            {
                Canvas.SetTop(this.selectionRectangle, this.startDragPoint.Y);
                this.selectionRectangle.Height = currentDragPoint.Y - this.startDragPoint.Y;
            }
            else
            {
                Canvas.SetTop(this.selectionRectangle, currentDragPoint.Y);
                this.selectionRectangle.Height = this.startDragPoint.Y - currentDragPoint.Y;
            }
        }

        /// <summary>
        /// The hit area is the band grown by 8 on each side horizontally and 24 on each side
        /// vertically. Start (100,50) and current (60,80) give x 52, y 26, width 56, height 78. A
        /// keyframe counts only when its whole transformed bounds fit inside that area. Keyframes
        /// of locked animations are skipped.
        /// </summary>
        private void UpdateSelectionRectangleSelection(Point currentDragPoint)
        {
            var selectionRectangleBounds = new Rect(this.startDragPoint, currentDragPoint);
            selectionRectangleBounds.Inflate(8, 24);
            if (this.keyframesForMultiSelect == null)
            {
                this.keyframesForMultiSelect = this.animationFramesItemsControl.FindChildren<ElementKeyFrame>();
            }
            foreach (var keyframeElement in this.keyframesForMultiSelect)
            {
                var contentBounds = VisualTreeHelper.GetDescendantBounds(keyframeElement);
                var actualBounds = keyframeElement.TransformToAncestor(this.animationFramesItemsControl).TransformBounds(contentBounds);
                if (keyframeElement.DataContext is IKeyframeViewModel)
                {
                    var keyframeViewModel = (IKeyframeViewModel)keyframeElement.DataContext;
                    var animationViewModel = viewModel.Animations.FirstOrDefault(x => x.Guid == keyframeViewModel.AnimationGuid);
                    if (animationViewModel != null && animationViewModel.IsLocked)
                        continue;

                    if (selectionRectangleBounds.Contains(actualBounds))
                    {
                        // Covering a keyframe clears the animation selection only when more than
                        // one animation is selected; a single selected animation stays.
                        if (viewModel.SelectedAnimations.Count > 1)
                        {
                            viewModel.SelectedAnimations.Clear();
                        }
                        // Keyframes that were already selected when the band started stay
                        // selected when the band covers them; removing them from the snapshot
                        // makes them count as band-selected from then on.
                        if (this.previouslySelectedKeyframes.Contains(keyframeViewModel))
                        {
                            this.previouslySelectedKeyframes.Remove(keyframeViewModel);
                        }
                        else if (!viewModel.SelectedKeyframes.Contains(keyframeViewModel))
                        {
                            viewModel.SelectedKeyframes.Add(keyframeViewModel);
                        }
                    }
                    else
                    {
                        // A keyframe that the band selected earlier and no longer covers is
                        // deselected; keyframes still in the snapshot stay selected.
                        if (!this.previouslySelectedKeyframes.Contains(keyframeViewModel) &&
                            viewModel.SelectedKeyframes.Contains(keyframeViewModel))
                        {
                            viewModel.SelectedKeyframes.Remove(keyframeViewModel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raised around element drags: start from the mouse-move handlers once the threshold is
        /// passed, end from the drag panels' DraggingDidEnd handlers.
        /// </summary>
        public event EventHandler<EventArgs> AnimationElementDragStart;

        public event EventHandler<EventArgs> AnimationElementDragEnd;

        /// <summary>
        /// Copies the delegate to a local before the null check, so an unsubscribe between the
        /// check and the call cannot turn it null.
        /// </summary>
        public void OnAnimationElementDragStart()
        {
            var handler = AnimationElementDragStart;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Same copy-then-invoke pattern as OnAnimationElementDragStart.
        /// </summary>
        public void OnAnimationElementDragEnd()
        {
            var handler = AnimationElementDragEnd;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
