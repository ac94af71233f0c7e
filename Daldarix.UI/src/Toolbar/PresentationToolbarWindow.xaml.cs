/*
 * Runs a floating toolbar window that hosts nine widgets in the gridControls grid, taking each
 * widget's visibility flag and column order from IUserSettings and writing them, with the window
 * position, back when the window closes. After the mouse leaves VisibleWindowArea, fadeTimer waits
 * FadeDelay and then fades the window to 30% opacity; entering the area fades it back to full.
 * Widgets are reordered by dragging: mouse-down arms a candidate cell, mouse-move starts the drag
 * once the system drag threshold is passed and then shifts Grid.Column values as the pointer
 * crosses other cells, and mouse-up ends the drag. Dragging a widget outside the visible area
 * turns it off through its Show* property, found by reflection. Hovering certain mode widgets
 * shows their option canvas, which a second timer hides once the pointer has left the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Daldarix.Common.Interfaces.System;
using Daldarix.Presentation.BasicControls;
using Point = System.Windows.Point;
using SystemParameters = System.Windows.SystemParameters;

namespace Daldarix.UI.Toolbar {
    public partial class PresentationToolbarWindow {
        #region Construction

        /// <summary>
        /// Becomes true only after the pointer has moved past the drag threshold with a cell armed;
        /// while true, leaving the window does not schedule a fade.
        /// </summary>
        public bool IsDragging { get; set; }
        /// <summary>
        /// Armed by a left press over a draggable cell and cleared on every left release;
        /// OnWindowMouseMove does nothing unless this is set and the left button is still down.
        /// </summary>
        public FrameworkElement DraggedGridCell { get; set; }

        /// <summary>
        /// Fires at most once per start, because FadeOut disables it on its first tick.
        /// </summary>
        private readonly DispatcherTimer fadeTimer = new DispatcherTimer();

        /// <summary>
        /// Keys are the set of draggable widgets, used for hit-testing and column shifting; the
        /// ControlOrder values are only read when the window is built, and after that the live
        /// order is each key's Grid.Column.
        /// </summary>
        private Dictionary<FrameworkElement, ControlInfo> draggableGridCells = new Dictionary<FrameworkElement, ControlInfo>();

        /// <summary>
        /// The option canvas currently shown by OnMouseEnter, hidden when another one is shown or
        /// when _dispatcherTimer finds the pointer outside the window.
        /// </summary>
        private UIElement _visibleControl;
        /// <summary>
        /// Hides the hover canvas two seconds after a widget is entered, provided the pointer has
        /// left the window by then.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;

        private IUserSettings userSettings;

        /// <summary>
        /// True while the dragged widget is hidden because the pointer left VisibleWindowArea, so
        /// the hide and re-show each run once per crossing rather than on every mouse move.
        /// </summary>
        private bool isDraggingOutsideWindow = false;

        /// <summary>
        /// Press position relative to gridControls; movement from it is measured against the system
        /// drag distance to decide whether a press becomes a drag.
        /// </summary>
        private Point dragStartPointGridRelative;

        /// <summary>
        /// InitializeComponent must run before Construct, because Construct registers the named
        /// XAML elements and hooks events on them.
        /// </summary>
        public PresentationToolbarWindow(IUserSettings userSettings) {
            this.userSettings = userSettings;

            InitializeComponent();

            Construct();

            // The saved position is reused only if that point lies inside some screen's working
            // area; a position saved on a display that is no longer attached falls back to
            // centering on the owner.
            if (IsOnScreen(userSettings.PresentationToolbarPosition)) {
                Left = userSettings.PresentationToolbarPosition.X;
                Top = userSettings.PresentationToolbarPosition.Y;
            } else {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            // Created here but not started; OnMouseEnter starts it.
            _dispatcherTimer = new DispatcherTimer(DispatcherPriority.DataBind);
            _dispatcherTimer.Interval = TimeSpan.FromSeconds(2);
            _dispatcherTimer.Tick += _dispatcherTimer_Tick;
        }

        /// <summary>
        /// If the pointer is still over the window, the tick changes nothing and the timer keeps
        /// firing every two seconds until a tick finds the pointer outside.
        /// </summary>
        private void _dispatcherTimer_Tick(object sender, EventArgs e) {
            if (!this.IsMouseOver) {
                if(_visibleControl != null)
                    _visibleControl.Visibility = Visibility.Hidden;

                _dispatcherTimer.IsEnabled = false;
                _dispatcherTimer.Stop();
            }
        }

        /// <summary>
        /// Truncates the coordinates to int and tests only this single point against each screen's
        /// working area, which excludes the taskbar.
        /// </summary>
        private bool IsOnScreen(Point p) {
            foreach (var screen in System.Windows.Forms.Screen.AllScreens) {
                if (screen.WorkingArea.Contains(new System.Drawing.Point((int)p.X, (int)p.Y))) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Because every Show* setter also writes into userSettings, copying the values in here
        /// writes the same values back.
        /// </summary>
        private void SetWidgetsVisibility() {
            ShowRenderingMode = userSettings.PresentationRenderingMode;
            ShowConfigurationNavigator = userSettings.PresentationConfigurationNavigator;
            ShowModelSetNavigator = userSettings.PresentationModelSetNavigator;
            ShowCameraNavigator = userSettings.PresentationCameraNavigator;
            ShowSelectionMode = userSettings.PresentationSelectionMode;
            ShowTransformMode = userSettings.PresentationTransformMode;
            ShowCameraMode = userSettings.PresentationCameraMode;
            ShowTurntableNavigator = userSettings.PresentationTurntableNavigator;
            ShowAnimationNavigator = userSettings.PresentationAnimationNavigator;
        }

        /// <summary>
        /// Puts each widget in the column given by its saved order; two widgets with equal saved
        /// orders land in the same column, since nothing here renumbers them.
        /// </summary>
        private void SetWidgetsOrder() {
            foreach (var item in draggableGridCells.Keys) {
                item.SetValue(Grid.ColumnProperty, draggableGridCells[item].ControlOrder);
            }
        }

        /// <summary>
        /// Each entry holds the widget's saved column, the name shown in DraggedItemName while it
        /// is dragged, and the name of the Show* property that SetControlVisibility looks up by
        /// reflection, so that string must match the property name exactly.
        /// </summary>
        private void Construct() {
            draggableGridCells.Add(PresentationCameraMode, new ControlInfo(userSettings.PresentationCameraModeOrder, "Camera Tools", "ShowCameraMode"));
            draggableGridCells.Add(PresentationRenderMethodMode, new ControlInfo(userSettings.PresentationRenderingModeOrder, "Render Mode", "ShowRenderingMode"));
            draggableGridCells.Add(PresentationSelectionMode, new ControlInfo(userSettings.PresentationSelectionModeOrder, "Selection Mode", "ShowSelectionMode"));
            draggableGridCells.Add(PresentationTransformMode, new ControlInfo(userSettings.PresentationTransformModeOrder, "Manipulator", "ShowTransformMode"));
            draggableGridCells.Add(AnimationNavigator, new ControlInfo(userSettings.PresentationAnimationNavigatorOrder, "Animations", "ShowAnimationNavigator"));
            draggableGridCells.Add(ModelSetNavigator, new ControlInfo(userSettings.PresentationModelSetNavigatorOrder, "Model Sets", "ShowModelSetNavigator"));
            draggableGridCells.Add(CameraNavigator, new ControlInfo(userSettings.PresentationCameraNavigatorOrder, "Cameras", "ShowCameraNavigator"));
            draggableGridCells.Add(TurntableNavigator, new ControlInfo(userSettings.PresentationTurntableNavigatorOrder, "Turntables", "ShowTurntableNavigator"));
            draggableGridCells.Add(ConfigurationNavigator, new ControlInfo(userSettings.PresentationConfigurationNavigatorOrder, "Configurations", "ShowConfigurationNavigator"));

            // Visibility comes from settings first, then the saved columns are applied.
            SetWidgetsVisibility();
            SetWidgetsOrder();

            // The fade timer stays disabled until StartFadeTimer is called; FadeOut is its only
            // tick handler.
            fadeTimer.Interval = Palette.EasyMode.Timing.FadeDelay;
            fadeTimer.IsEnabled = false;
            fadeTimer.Tick += FadeOut;

            VisibleWindowArea.MouseEnter += VisibleWindowArea_OnMouseEnter;
            VisibleWindowArea.MouseLeave += VisibleWindowArea_OnMouseLeave;
            // DisplayOptionsButton must already have a ContextMenu from the XAML here, since its
            // Closed event is hooked without a null check.
            DisplayOptionsButton.ContextMenu.Closed += DisplayOptionsMenu_OnClosed;
        }

        /// <summary>
        /// Reads each widget's current Grid.Column, which dragging may have changed, into the order
        /// settings and stores the window position, then saves the settings before the base close
        /// logic runs.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            userSettings.PresentationCameraModeOrder = (int)PresentationCameraMode.GetValue(Grid.ColumnProperty);
            userSettings.PresentationRenderingModeOrder = (int)PresentationRenderMethodMode.GetValue(Grid.ColumnProperty);
            userSettings.PresentationSelectionModeOrder = (int)PresentationSelectionMode.GetValue(Grid.ColumnProperty);
            userSettings.PresentationTransformModeOrder = (int)PresentationTransformMode.GetValue(Grid.ColumnProperty);
            userSettings.PresentationAnimationNavigatorOrder = (int)AnimationNavigator.GetValue(Grid.ColumnProperty);
            userSettings.PresentationModelSetNavigatorOrder = (int)ModelSetNavigator.GetValue(Grid.ColumnProperty);
            userSettings.PresentationCameraNavigatorOrder = (int)CameraNavigator.GetValue(Grid.ColumnProperty);
            userSettings.PresentationTurntableNavigatorOrder = (int)TurntableNavigator.GetValue(Grid.ColumnProperty);
            userSettings.PresentationConfigurationNavigatorOrder = (int)ConfigurationNavigator.GetValue(Grid.ColumnProperty);
            userSettings.PresentationToolbarPosition = new Point(Left, Top);

            userSettings.Save();

            base.OnClosed(e);
        }

        #endregion


        /// <summary>
        /// Setting PlacementTarget makes the menu open relative to the clicked button instead of
        /// the default placement target.
        /// </summary>
        private void DisplayOptionsButton_Click(object sender, RoutedEventArgs e) {
            var cmdBtn = sender as Button;
            if (cmdBtn != null) {
                if (cmdBtn.ContextMenu != null) {
                    cmdBtn.ContextMenu.PlacementTarget = cmdBtn;
                    cmdBtn.ContextMenu.IsOpen = true;
                }
            }
        }


        /// <summary>
        /// Closes the drop-down at once when the configuration list is empty, so an empty popup
        /// never stays open.
        /// </summary>
        private void OnConfigComboBoxDropDownOpened(object sender, EventArgs e) {
            var cmb = sender as ComboBox;
            if (cmb != null && cmb.Items.Count < 1)
                cmb.IsDropDownOpen = false;
        }

        /// <summary>
        /// Applies the same empty-list check whenever the configuration selection changes.
        /// </summary>
        private void OnConfigurationSelectionChanged(object sender, SelectionChangedEventArgs e) {
            var cmb = sender as ComboBox;
            if (cmb != null && cmb.Items.Count < 1)
                cmb.IsDropDownOpen = false;
        }

        /// <summary>
        /// A fade is scheduled only when the options menu is closed and no drag is running; in
        /// those cases DisplayOptionsMenu_OnClosed or OnMouseLeftButtonUp starts the timer later if
        /// the pointer is still outside.
        /// </summary>
        private void VisibleWindowArea_OnMouseLeave(object sender, MouseEventArgs e) {
            if (!DisplayOptionsButton.ContextMenu.IsOpen) {
                if (!IsDragging) {
                    StartFadeTimer();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Covers a mouse-leave that was skipped because the menu was open: once the menu closes
        /// with the pointer outside, the fade is scheduled.
        /// </summary>
        private void DisplayOptionsMenu_OnClosed(object sender, RoutedEventArgs e) {
            if (!VisibleWindowArea.IsMouseOver) {
                StartFadeTimer();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Cancels any pending fade, then animates from whatever opacity the window has now,
        /// possibly partway through a fade-out, up to 1 over 0.3 s.
        /// </summary>
        private void VisibleWindowArea_OnMouseEnter(object sender, MouseEventArgs e) {
            StopFadeTimer();

            var fadeInAnimation = new DoubleAnimation {
                From = Opacity,
                To = 1,
                Duration = new Duration(TimeSpan.FromSeconds(.3))
            };
            BeginAnimation(OpacityProperty, fadeInAnimation);
            e.Handled = true;
        }

        /// <summary>
        /// Stopping first restarts the countdown, so the full FadeDelay is counted again from this
        /// call.
        /// </summary>
        private void StartFadeTimer() {
            StopFadeTimer();
            fadeTimer.Start();
        }

        private void StopFadeTimer() {
            fadeTimer.Stop();
            fadeTimer.IsEnabled = false;
        }

        /// <summary>
        /// Disabling the timer makes the fade one-shot; the window goes to 0.3 opacity over 0.7 s
        /// rather than disappearing, and a later fade-in animation started with BeginAnimation
        /// replaces this one.
        /// </summary>
        private void FadeOut(object sender, EventArgs e) {
            fadeTimer.IsEnabled = false;

            var fadeOutAnimation = new DoubleAnimation {
                From = Opacity,
                To = 0.3,
                Duration = new Duration(TimeSpan.FromSeconds(.7))
            };
            BeginAnimation(OpacityProperty, fadeOutAnimation);
        }

        /// <summary>
        /// Close raises OnClosed, so closing through this handler also saves order, visibility and
        /// position.
        /// </summary>
        protected virtual void CloseClicked(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Moves the window by the title bar thumb's change in each axis.
        /// </summary>
        protected void TitleBar_OnDragDelta(object sender, DragDeltaEventArgs e) {
            Top += e.VerticalChange;
            Left += e.HorizontalChange;
        }

        /// <summary>
        /// Only arms a drag: the first registered widget whose bounds contain the pointer is
        /// remembered with the press point, and a press outside every widget leaves DraggedGridCell
        /// unchanged.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            var clickedControl = draggableGridCells.Keys.FirstOrDefault(control => IsMouseOverControl(e, control));

            if (clickedControl != null) {
                DraggedGridCell = clickedControl;
                dragStartPointGridRelative = e.GetPosition(gridControls);
            }
        }

        /// <summary>
        /// Hides the previously shown canvas, then shows the canvas for the sender's type; a sender
        /// of any other type only hides the old canvas, and the hide timer is enabled either way.
        /// </summary>
        private void OnMouseEnter(object sender, MouseEventArgs e) {
            if (_visibleControl != null) {
                _visibleControl.Visibility = Visibility.Hidden;
            }

            // The canvas shown belongs to the named element ToolbarRenderMethodMode, whichever
            // RenderingMethodMode instance raised the event; the three checks below follow the
            // same pattern.
            if (sender is RenderingMethodMode) {
                ToolbarRenderMethodMode.RenderOptionsCanvas.Visibility = Visibility.Visible;
                _visibleControl = ToolbarRenderMethodMode.RenderOptionsCanvas;
            }

            if (sender is SelectionMode) {
                ToolbarSelectionMode.SelectionModeCanvas.Visibility = Visibility.Visible;
                _visibleControl = ToolbarSelectionMode.SelectionModeCanvas;
            }

            if (sender is CameraMode) {
                ToolbarCameraMode.CameraModeCanvas.Visibility = Visibility.Visible;
                _visibleControl = ToolbarCameraMode.CameraModeCanvas;
            }

            if (sender is TransformMode) {
                ToolbarTransformMode.TransformModeCanvas.Visibility = Visibility.Visible;
                _visibleControl = ToolbarTransformMode.TransformModeCanvas;
            }

            _dispatcherTimer.IsEnabled = true;
            _dispatcherTimer.Start();
        }

        /// <summary>
        /// A plain click also clears DraggedGridCell here; the rest only runs when a drag actually
        /// started, releasing the capture taken in OnWindowMouseMove and resetting the cursor and
        /// DraggedItemName.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            DraggedGridCell = null;

            if (IsMouseCaptured)
                ReleaseMouseCapture();

            // A widget hidden because it was dropped outside the window stays hidden, since its
            // Show* property was already set to false and written to settings.
            if (IsDragging) {
                IsDragging = false;
                DraggedItemName = string.Empty;
                Cursor = Cursors.Arrow;

                if (!VisibleWindowArea.IsMouseOver) {
                    StartFadeTimer();
                }
            }
        }

        /// <summary>
        /// Runs in two phases: before the threshold is crossed it only watches distance, and after
        /// that it reorders widgets and tracks whether the pointer is outside the visible area.
        /// </summary>
        private void OnWindowMouseMove(object sender, MouseEventArgs e) {
            if (DraggedGridCell == null || e.LeftButton != MouseButtonState.Pressed) return;

            Point currentMousePos = e.GetPosition(gridControls);

            if (!IsDragging) {
                // Either axis alone can start the drag; with a threshold of 4, a press at (10,5)
                // moved to (13,5) stays a click, while a move to (15,5) starts dragging.
                if (Math.Abs(currentMousePos.X - dragStartPointGridRelative.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(currentMousePos.Y - dragStartPointGridRelative.Y) > SystemParameters.MinimumVerticalDragDistance) {

                    if (draggableGridCells.ContainsKey(DraggedGridCell)) {
                        DraggedItemName = draggableGridCells[DraggedGridCell].ControlDisplayName;
                    }
                    // Capturing the mouse keeps move events arriving after the pointer leaves the
                    // window, which the outside-window check below depends on.
                    IsDragging = true;
                    isDraggingOutsideWindow = false;
                    Cursor = Cursors.SizeAll;
                    CaptureMouse();
                }

            } else {
                // Swapping logic while dragging
                var targetGridCell = draggableGridCells.Keys.FirstOrDefault(control => IsMouseOverControl(e, control));

                // A swap is only considered when the pointer is over a different widget from the
                // one being dragged.
                if (targetGridCell != null && targetGridCell != DraggedGridCell) {
                    // Get the mouse position within the target grid cell
                    var mousePos = e.GetPosition(targetGridCell);

                    // Get the current column positions of the dragged item and the target grid cell
                    int draggedIndex = (int)DraggedGridCell.GetValue(Grid.ColumnProperty);
                    // Comparing the two columns tells whether the drag is heading left (dragged
                    // column greater) or right.
                    int targetIndex = (int)targetGridCell.GetValue(Grid.ColumnProperty);

                    // Improved swapping logic: Check if the mouse is crossing the midpoint of the grid cell
                    bool swapConditionMet = false;

                    // When dragging to the left, ensure the mouse crosses past the middle of the target item before swapping
                    if (draggedIndex > targetIndex && mousePos.X < targetGridCell.ActualWidth / 2 + 10) // Mouse moves left past middle
                        swapConditionMet = true;

                    // When dragging to the right, ensure the mouse crosses past the middle of the target item before swapping
                    if (draggedIndex < targetIndex && mousePos.X >= targetGridCell.ActualWidth / 2 - 10) // Mouse moves right past middle
                        swapConditionMet = true;

                    // With a target 80 wide, a left drag swaps once the pointer is left of x = 50
                    // and a right drag once it reaches x = 30, so each direction triggers 10 units
                    // before the exact middle.
                    if (swapConditionMet) {
                        // Swap the items' grid positions
                        SwapGridCellPositions(DraggedGridCell, targetGridCell);

                        // Shift focus to the newly swapped item
                        targetGridCell.Focus();
                    }

                    // The widget hidden after leaving the window is switched back on once the
                    // pointer is over another draggable widget again.
                    if (isDraggingOutsideWindow) {
                        isDraggingOutsideWindow = false;
                        SetControlVisibility(DraggedGridCell, true);
                    }
                }

                // Handle dragging outside the window
                if (!IsMouseOverControl(e, VisibleWindowArea) && !isDraggingOutsideWindow) {
                    // Hides the dragged widget through its Show* property, which also writes false
                    // into the user settings.
                    isDraggingOutsideWindow = true;
                    SetControlVisibility(DraggedGridCell, false);
                }
            }
        }

        /// <summary>
        /// Finds the Show* property named in ControlInfo and calls its CLR setter, so the change
        /// also reaches userSettings; an unknown name does nothing, while an element that is not a
        /// key throws from the dictionary lookup.
        /// </summary>
        private void SetControlVisibility(FrameworkElement item, bool visible) {
            string propName = draggableGridCells[item].VisibilityPropName;

            PropertyInfo propertyInfo = GetType().GetProperty(propName);

            if (propertyInfo != null)
                propertyInfo.GetSetMethod().Invoke(this, new object[] { visible });
        }

        /// <summary>
        /// Moves the source to the target's column and shifts everything in between one step toward
        /// the source's old column. Right drag, source 1 and target 4: source goes to 4, target to
        /// 3, and the widgets at 2 and 3 move to 1 and 2. Adjacent columns reduce to a plain swap.
        /// </summary>
        private void SwapGridCellPositions(DependencyObject sourceItem, DependencyObject targetItem) {
            // Get current column positions
            var sourceColumn = (int)sourceItem.GetValue(Grid.ColumnProperty);
            var targetColumn = (int)targetItem.GetValue(Grid.ColumnProperty);

            // Determine the range of columns between the source and target
            int minColumn = Math.Min(sourceColumn, targetColumn);
            int maxColumn = Math.Max(sourceColumn, targetColumn);

            // Identify the controls between the source and target
            var controlsBetween = new List<FrameworkElement>();
            // The widgets in between are collected before any column is changed, so the moves
            // below cannot pull the source or target into this list.
            foreach (var control in draggableGridCells.Keys) {
                int controlColumn = (int)control.GetValue(Grid.ColumnProperty);
                if (controlColumn > minColumn && controlColumn < maxColumn)
                    controlsBetween.Add(control);
            }

            // Swap columns
            sourceItem.SetValue(Grid.ColumnProperty, targetColumn);
            // The target always ends next to the source's new column, on the side the source came
            // from.
            targetItem.SetValue(Grid.ColumnProperty, sourceColumn > targetColumn ? targetColumn + 1 : targetColumn - 1);

            // Shift the controls between to ensure proper ordering
            foreach (var control in controlsBetween) {
                int currentColumn = (int)control.GetValue(Grid.ColumnProperty);

                // If dragging to the right, shift the controls between to the left
                // If dragging to the left, shift the controls between to the right
                control.SetValue(Grid.ColumnProperty, sourceColumn > targetColumn ? currentColumn + 1 : currentColumn - 1);
            }
        }

        /// <summary>
        /// Converts the pointer into the control's own coordinates and tests it against its size;
        /// Rect.Contains includes the edges, so on a shared border both neighbours match and the
        /// caller's FirstOrDefault takes the first in key order.
        /// </summary>
        private bool IsMouseOverControl(MouseEventArgs e, FrameworkElement control) {
            Point mousePos = e.GetPosition(control);
            var controlBounds = new Rect(0, 0, control.ActualWidth, control.ActualHeight);
            return controlBounds.Contains(mousePos);
        }

        #region Dependency Properties

        /// <summary>
        /// Name of the widget being dragged, set when a drag starts and reset to empty when it
        /// ends.
        /// </summary>
        public static readonly DependencyProperty DraggedItemNameProperty = DependencyProperty.Register(
            "DraggedItemName", typeof(string), typeof(PresentationToolbarWindow), new PropertyMetadata(""));

        public string DraggedItemName {
            get { return (string)GetValue(DraggedItemNameProperty); }
            set { SetValue(DraggedItemNameProperty, value); }
        }


        /// <summary>
        /// Each Show* property pairs a dependency property with a CLR wrapper whose setter also
        /// writes the flag into userSettings.
        /// </summary>
        public static readonly DependencyProperty ShowConfigurationNavigatorProperty = DependencyProperty.Register(
            "ShowConfigurationNavigator", typeof(bool), typeof(PresentationToolbarWindow), new PropertyMetadata(false));

        /// <summary>
        /// Only assignments through this wrapper reach userSettings; a binding or a direct SetValue
        /// on ShowConfigurationNavigatorProperty changes the value without writing it through. The
        /// same holds for every Show* property below.
        /// </summary>
        public bool ShowConfigurationNavigator {
            get { return (bool)GetValue(ShowConfigurationNavigatorProperty); }
            set {
                SetValue(ShowConfigurationNavigatorProperty, value);
                userSettings.PresentationConfigurationNavigator = value;
            }
        }


        public static readonly DependencyProperty ShowSelectionModeProperty = DependencyProperty.Register(
            "ShowSelectionMode", typeof(bool), typeof(PresentationToolbarWindow), new PropertyMetadata(false));

        public bool ShowSelectionMode {
            get { return (bool)GetValue(ShowSelectionModeProperty); }
            set {
                SetValue(ShowSelectionModeProperty, value);
                userSettings.PresentationSelectionMode = value;
            }
        }


        public static readonly DependencyProperty ShowTransformModeProperty = DependencyProperty.Register(
            "ShowTransformMode", typeof(bool), typeof(PresentationToolbarWindow), new PropertyMetadata(false));

        public bool ShowTransformMode {
            get { return (bool)GetValue(ShowTransformModeProperty); }
            set {
                SetValue(ShowTransformModeProperty, value);
                userSettings.PresentationTransformMode = value;
            }
        }


        public static readonly DependencyProperty ShowCameraModeProperty = DependencyProperty.Register(
            "ShowCameraMode", typeof(bool), typeof(PresentationToolbarWindow), new PropertyMetadata(false));

        public bool ShowCameraMode {
            get { return (bool)GetValue(ShowCameraModeProperty); }
            set {
                SetValue(ShowCameraModeProperty, value);
                userSettings.PresentationCameraMode = value;
            }
        }


        public static readonly DependencyProperty ShowRenderingModeProperty = DependencyProperty.Register(
            "ShowRenderingMode", typeof(bool), typeof(PresentationToolbarWindow), new PropertyMetadata(false));

        public bool ShowRenderingMode {
            get { return (bool)GetValue(ShowRenderingModeProperty); }
            set {
                SetValue(ShowRenderingModeProperty, value);
                userSettings.PresentationRenderingMode = value;
            }
        }

        public static readonly DependencyProperty ShowModelSetNavigatorProperty = DependencyProperty.Register(
            "ShowModelSetNavigator", typeof(bool), typeof(PresentationToolbarWindow), new PropertyMetadata(false));

        public bool ShowModelSetNavigator {
            get { return (bool)GetValue(ShowModelSetNavigatorProperty); }
            set {
                SetValue(ShowModelSetNavigatorProperty, value);
                userSettings.PresentationModelSetNavigator = value;
            }
        }


        public static readonly DependencyProperty ShowCameraNavigatorProperty = DependencyProperty.Register(
            "ShowCameraNavigator", typeof(bool), typeof(PresentationToolbarWindow), new PropertyMetadata(false));

        public bool ShowCameraNavigator {
            get { return (bool)GetValue(ShowCameraNavigatorProperty); }
            set {
                SetValue(ShowCameraNavigatorProperty, value);
                userSettings.PresentationCameraNavigator = value;
            }
        }


        public static readonly DependencyProperty ShowTurntableNavigatorProperty = DependencyProperty.Register(
            "ShowTurntableNavigator", typeof(bool), typeof(PresentationToolbarWindow), new PropertyMetadata(false));

        public bool ShowTurntableNavigator {
            get { return (bool)GetValue(ShowTurntableNavigatorProperty); }
            set {
                SetValue(ShowTurntableNavigatorProperty, value);
                userSettings.PresentationTurntableNavigator = value;
            }
        }


        public static readonly DependencyProperty ShowAnimationNavigatorProperty = DependencyProperty.Register(
            "ShowAnimationNavigator", typeof(bool), typeof(PresentationToolbarWindow), new PropertyMetadata(false));

        public bool ShowAnimationNavigator {
            get { return (bool)GetValue(ShowAnimationNavigatorProperty); }
            set {
                SetValue(ShowAnimationNavigatorProperty, value);
                userSettings.PresentationAnimationNavigator = value;
            }
        }


        /// <summary>
        /// Each toggle command is created on first access and cached in its backing field, so
        /// repeated reads return the same instance.
        /// </summary>
        private RelayCommand _toggleConfigCmd;
        public System.Windows.Input.ICommand ToggleConfigurationsCommand {
            // Flips the flag through the CLR setter, so every toggle is also written into
            // userSettings; the other toggle commands below work the same way.
            get { return _toggleConfigCmd ?? (_toggleConfigCmd = new RelayCommand(o => { ShowConfigurationNavigator = !ShowConfigurationNavigator; })); }
        }

        private RelayCommand _toggleModelSetsCmd;
        public System.Windows.Input.ICommand ToggleModelSetsCommand {
            get { return _toggleModelSetsCmd ?? (_toggleModelSetsCmd = new RelayCommand(o => { ShowModelSetNavigator = !ShowModelSetNavigator; })); }
        }

        private RelayCommand _toggleSelectionModeCommand;
        public System.Windows.Input.ICommand ToggleSelectionModeCommand {
            get { return _toggleSelectionModeCommand ?? (_toggleSelectionModeCommand = new RelayCommand(o => { ShowSelectionMode = !ShowSelectionMode; })); }
        }

        private RelayCommand _toggleTransformModeCommand;
        public System.Windows.Input.ICommand ToggleTransformModeCommand {
            get { return _toggleTransformModeCommand ?? (_toggleTransformModeCommand = new RelayCommand(o => { ShowTransformMode = !ShowTransformMode; })); }
        }

        private RelayCommand _toggleCameraModeCommand;
        public System.Windows.Input.ICommand ToggleCameraModeCommand {
            get { return _toggleCameraModeCommand ?? (_toggleCameraModeCommand = new RelayCommand(o => { ShowCameraMode = !ShowCameraMode; })); }
        }

        private RelayCommand _toggleCameraNavigatorCommand;
        public System.Windows.Input.ICommand ToggleCameraNavigatorCommand {
            get { return _toggleCameraNavigatorCommand ?? (_toggleCameraNavigatorCommand = new RelayCommand(o => { ShowCameraNavigator = !ShowCameraNavigator; })); }
        }

        private RelayCommand _toggleTurntableNavigatorCommand;
        public System.Windows.Input.ICommand ToggleTurntableNavigatorCommand {
            get { return _toggleTurntableNavigatorCommand ?? (_toggleTurntableNavigatorCommand = new RelayCommand(o => { ShowTurntableNavigator = !ShowTurntableNavigator; })); }
        }

        private RelayCommand _toggleRenderingModeCommand;
        public System.Windows.Input.ICommand ToggleRenderingModeCommand {
            get { return _toggleRenderingModeCommand ?? (_toggleRenderingModeCommand = new RelayCommand(o => { ShowRenderingMode = !ShowRenderingMode; })); }
        }

        private RelayCommand _toggleAnimationNavigatorCommand;
        public System.Windows.Input.ICommand ToggleAnimationNavigatorCommand {
            get { return _toggleAnimationNavigatorCommand ?? (_toggleAnimationNavigatorCommand = new RelayCommand(o => { ShowAnimationNavigator = !ShowAnimationNavigator; })); }
        }

        #endregion

        /// <summary>
        /// Unlike the configuration list, the model set list stays closed with one entry as well as
        /// with none, since there is nothing else to pick.
        /// </summary>
        private void OnModelSetComboBoxDropDownOpened(object sender, EventArgs e) {
            var cmb = sender as ComboBox;
            if (cmb != null && cmb.Items.Count < 2)
                cmb.IsDropDownOpen = false;
        }

        /// <summary>
        /// Applies the same fewer-than-two rule to the camera list.
        /// </summary>
        private void OnCameraComboDropDown(object sender, EventArgs e) {
            var cmb = sender as ComboBox;
            if (cmb != null && cmb.Items.Count < 2)
                cmb.IsDropDownOpen = false;
        }

        /// <summary>
        /// Per-widget data for draggableGridCells: ControlOrder is the column read once at startup,
        /// ControlDisplayName is shown while dragging, and VisibilityPropName names the Show*
        /// property used for hiding.
        /// </summary>
        private class ControlInfo {
            public ControlInfo(int order, string displayName, string visibilityPropName) {
                ControlOrder = order;
                ControlDisplayName = displayName;
                VisibilityPropName = visibilityPropName;
            }

            public int ControlOrder { get; set; }
            public string ControlDisplayName { get; set; }
            public string VisibilityPropName { get; set; }
        }
    }
}
