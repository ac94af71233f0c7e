/*
 * Wires the interactive behaviour of a 2D UV viewport next to a 3D viewport, with every handler
 * attached in the constructor. A thumb drag sets the UV viewport's width. Two toolbar controls
 * open pop-out canvases, and a timer closes them once the mouse is off the 2D toolbar. A
 * left-button drag on either viewport draws a rubber-band rectangle from a stored anchor point. On
 * the 3D side, a paint-brush circle follows the cursor, and add or subtract markers react to
 * Control and Shift. Each viewport keeps its own mouse-down flag and anchor, and the three grids
 * are exposed as properties.
 */
using Daldarix.Presentation.BasicControls;
using Daldarix.UI.Toolbar;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Daldarix.UI.UVEditing
{
    public partial class UvEditingV : UserControl
    {
        /// <summary>
        /// Ticks every two seconds while a 2D toolbar canvas is open.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// True from a left press on UvViewport until any button is released there; gates the
        /// rubber-band updates in MouseMove.
        /// </summary>
        private bool _mouseDown;
        /// <summary>
        /// Anchor corner of the UV selection box, in UvViewport coordinates.
        /// </summary>
        private Point _mouseDownPos;
        /// <summary>
        /// Toolbar canvas currently shown; null until one of the two toolbar controls is first
        /// entered.
        /// </summary>
        private UIElement _visibleControl;
        /// <summary>
        /// Same press flag and anchor pair as above, but for ThreeDViewport and its selection box.
        /// </summary>
        private bool _threeDmouseDown;
        private Point _threeDmouseDownPos;

        public UvEditingV()
        {
            InitializeComponent();
            ResizeThumb.DragDelta += ResizeThumbDragDelta;

            _dispatcherTimer = new DispatcherTimer(DispatcherPriority.DataBind);
            _dispatcherTimer.Interval = TimeSpan.FromSeconds(2);

            // Only the two mouse-enter handlers start the timer, and each sets _visibleControl
            // first, so it is non-null on every tick; the canvas stays open while the mouse is
            // anywhere over TwoDViewportToolbar.
            _dispatcherTimer.Tick += (s, e) =>
            {
                if (!TwoDViewportToolbar.IsMouseOver)
                {
                    _visibleControl.Visibility = Visibility.Hidden;
                    _dispatcherTimer.IsEnabled = false;
                    _dispatcherTimer.Stop();
                }
            };

            // Each mouse-enter handler hides the canvas opened before it, shows its own and starts
            // the close timer.
            UvEditorToolbarSelectionMode.MouseEnter += (s, e) =>
            {
                if (_visibleControl != null)
                {
                    _visibleControl.Visibility = Visibility.Hidden;
                }
                UvEditorToolbarSelectionMode.UvSelectionModeCanvas.Visibility = Visibility.Visible;
                _visibleControl = UvEditorToolbarSelectionMode.UvSelectionModeCanvas;
                _dispatcherTimer.Start();
            };

            UvEditorToolbarTransformMode.MouseEnter += (s, e) =>
            {
                if (_visibleControl != null)
                {
                    _visibleControl.Visibility = Visibility.Hidden;
                }
                UvEditorToolbarTransformMode.TransformModeCanvas.Visibility = Visibility.Visible;
                _visibleControl = UvEditorToolbarTransformMode.TransformModeCanvas;
                _dispatcherTimer.Start();
            };

            UvViewport.MouseDown += (s, e) =>
            {
                // Only the left button starts a selection; the box is collapsed to zero size at
                // the press point so it grows from there.
                if (e.ChangedButton != MouseButton.Left) return;
                _mouseDown = true;
                _mouseDownPos = e.GetPosition(UvViewport);
                Canvas.SetLeft(UvSelectionBox, _mouseDownPos.X);
                Canvas.SetTop(UvSelectionBox, _mouseDownPos.Y);
                UvSelectionBox.Width = 0;
                UvSelectionBox.Height = 0;
            };

            UvViewport.MouseUp += (s, e) =>
            {
                // Release of any button ends the drag and collapses the box; no selection is
                // computed here.
                _mouseDown = false;
                UvSelectionBox.Width = 0;
                UvSelectionBox.Height = 0;
            };

            UvViewport.MouseMove += (s, e) =>
            {
                if (!_mouseDown) return;
                var mousePos = e.GetPosition(UvViewport);
                // Keeps Left/Top at the smaller coordinate and Width/Height at the absolute
                // distance, since a Canvas box cannot have negative size; anchor (100,50) and
                // cursor (40,80) give Left 40, Width 60, Top 50, Height 30.
                if (_mouseDownPos.X < mousePos.X)
                {
                    Canvas.SetLeft(UvSelectionBox, _mouseDownPos.X);
                    UvSelectionBox.Width = mousePos.X - _mouseDownPos.X;
                }
                else
                {
                    Canvas.SetLeft(UvSelectionBox, mousePos.X);
                    UvSelectionBox.Width = _mouseDownPos.X - mousePos.X;
                }

                if (_mouseDownPos.Y < mousePos.Y)
                {
                    Canvas.SetTop(UvSelectionBox, _mouseDownPos.Y);
                    UvSelectionBox.Height = mousePos.Y - _mouseDownPos.Y;
                }
                else
                {
                    Canvas.SetTop(UvSelectionBox, mousePos.Y);
                    UvSelectionBox.Height = _mouseDownPos.Y - mousePos.Y;
                }
            };

            #region ThreeDViewport EventHandlers

            ThreeDViewport.MouseDown += (s, e) =>
            {
                if (e.ChangedButton != MouseButton.Left) return;
                _threeDmouseDown = true;
                _threeDmouseDownPos = e.GetPosition(ThreeDViewport);
                Canvas.SetLeft(ThreeDViewportDrawControlSelectionBox, _threeDmouseDownPos.X);
                Canvas.SetTop(ThreeDViewportDrawControlSelectionBox, _threeDmouseDownPos.Y);
                ThreeDViewportDrawControlSelectionBox.Width = 0;
                ThreeDViewportDrawControlSelectionBox.Height = 0;
            };

            ThreeDViewport.MouseUp += (s, e) =>
            {
                _threeDmouseDown = false;
                ThreeDViewportDrawControlSelectionBox.Width = 0;
                ThreeDViewportDrawControlSelectionBox.Height = 0;
            };

            ThreeDViewport.MouseMove += (s, e) =>
            {
                // The rubber band takes precedence: while it is visible, only the rectangle is
                // updated, or nothing if the button is up, and the paint brush is not moved.
                var mousePos = e.GetPosition(ThreeDViewport);
                if (ThreeDViewportDrawControl.RubberBandVisibility == Visibility.Visible)
                {
                    if (!_threeDmouseDown) return;
                    if (_threeDmouseDownPos.X < mousePos.X)
                    {
                        Canvas.SetLeft(ThreeDViewportDrawControlSelectionBox, _threeDmouseDownPos.X);
                        ThreeDViewportDrawControlSelectionBox.Width = mousePos.X - _threeDmouseDownPos.X;
                    }
                    else
                    {
                        Canvas.SetLeft(ThreeDViewportDrawControlSelectionBox, mousePos.X);
                        ThreeDViewportDrawControlSelectionBox.Width = _threeDmouseDownPos.X - mousePos.X;
                    }

                    if (_threeDmouseDownPos.Y < mousePos.Y)
                    {
                        Canvas.SetTop(ThreeDViewportDrawControlSelectionBox, _threeDmouseDownPos.Y);
                        ThreeDViewportDrawControlSelectionBox.Height = mousePos.Y - _threeDmouseDownPos.Y;
                    }
                    else
                    {
                        Canvas.SetTop(ThreeDViewportDrawControlSelectionBox, mousePos.Y);
                        ThreeDViewportDrawControlSelectionBox.Height = _threeDmouseDownPos.Y - mousePos.Y;
                    }
                    return;
                }

                if (ThreeDViewportDrawControl.PaintBrushVisibility == Visibility.Visible)
                {
                    // Centres the brush circle on the cursor; radius 10 at cursor (200,150) gives
                    // Left 190, Top 140 and a 20 by 20 size.
                    Canvas.SetLeft(ThreeDViewportDrawControlPaintBrush, mousePos.X - ThreeDViewportDrawControl.PaintBrushRadius);
                    Canvas.SetTop(ThreeDViewportDrawControlPaintBrush, mousePos.Y - ThreeDViewportDrawControl.PaintBrushRadius);
                    ThreeDViewportDrawControlPaintBrush.Width = ThreeDViewportDrawControlPaintBrush.Height = ThreeDViewportDrawControl.PaintBrushRadius * 2;

                    // Control is tested before Shift, so with both held only the add marker moves.
                    // Markers sit at cursor plus radius, the lower-right corner of the brush's
                    // box, and their visibility is left to the key handlers.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                    {
                        Canvas.SetLeft(ThreeDViewportDrawControlPaintBrushAdd, mousePos.X + ThreeDViewportDrawControl.PaintBrushRadius);
                        Canvas.SetTop(ThreeDViewportDrawControlPaintBrushAdd, mousePos.Y + ThreeDViewportDrawControl.PaintBrushRadius);
                        return;
                    }
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                    {
                        Canvas.SetLeft(ThreeDViewportDrawControlPaintBrushSubtract, mousePos.X + ThreeDViewportDrawControl.PaintBrushRadius);
                        Canvas.SetTop(ThreeDViewportDrawControlPaintBrushSubtract, mousePos.Y + ThreeDViewportDrawControl.PaintBrushRadius);
                    }
                }
            };

            ThreeDViewportDrawControl.PaintBrushChanged += (s, e) =>
            {
                // Reads the brush position before shifting it, so marker positions below start
                // from the old left/top.
                var oldLeft = Canvas.GetLeft(ThreeDViewportDrawControlPaintBrush);
                var oldTop = Canvas.GetTop(ThreeDViewportDrawControlPaintBrush);
                var oldAdd_Left = oldLeft + ThreeDViewportDrawControl.PaintBrushRadius;
                var oldAdd_Top = oldTop + ThreeDViewportDrawControl.PaintBrushRadius;
                // Shifts the brush by old minus new radius so its centre stays put; old 10, new 15
                // and Left 190 give Left 185, and a 30-wide circle centred at 200.
                Canvas.SetLeft(ThreeDViewportDrawControlPaintBrush, oldLeft + (int)e.OldValue - (int)e.NewValue);
                Canvas.SetTop(ThreeDViewportDrawControlPaintBrush, oldTop + (int)e.OldValue - (int)e.NewValue);
                ThreeDViewportDrawControlPaintBrush.Width = ThreeDViewportDrawControlPaintBrush.Height = ThreeDViewportDrawControl.PaintBrushRadius * 2;

                // Markers go to the old brush left/top plus twice the current PaintBrushRadius.
                Canvas.SetLeft(ThreeDViewportDrawControlPaintBrushAdd, oldAdd_Left + ThreeDViewportDrawControl.PaintBrushRadius);
                Canvas.SetTop(ThreeDViewportDrawControlPaintBrushAdd, oldAdd_Top + ThreeDViewportDrawControl.PaintBrushRadius);
                Canvas.SetLeft(ThreeDViewportDrawControlPaintBrushSubtract, oldAdd_Left + ThreeDViewportDrawControl.PaintBrushRadius);
                Canvas.SetTop(ThreeDViewportDrawControlPaintBrushSubtract, oldAdd_Top + ThreeDViewportDrawControl.PaintBrushRadius);
            };

            // Key events reach this handler only while the draw control or a descendant has
            // keyboard focus. Shift is tested before Control here, the reverse of MouseMove, so
            // with both held the subtract marker is shown. Brush left plus twice the radius equals
            // cursor plus radius, because MouseMove places the brush at cursor minus radius.
            Keyboard.AddKeyDownHandler(ThreeDViewportDrawControl, (sender, args) =>
            {
                if (ThreeDViewportDrawControl.PaintBrushVisibility == Visibility.Visible)
                {
                    if (((Keyboard.Modifiers & ModifierKeys.Shift) != 0)) //Remove from selection. Add the Remove Mode controls
                    {
                        ThreeDViewportDrawControlPaintBrushAdd.Visibility = Visibility.Hidden;
                        ThreeDViewportDrawControlPaintBrushSubtract.Visibility = Visibility.Visible;

                        var eLeft = Canvas.GetLeft(ThreeDViewportDrawControlPaintBrush);
                        var eTop = Canvas.GetTop(ThreeDViewportDrawControlPaintBrush);
                        var add_Left = eLeft + ThreeDViewportDrawControl.PaintBrushRadius;
                        var add_Top = eTop + ThreeDViewportDrawControl.PaintBrushRadius;

                        Canvas.SetLeft(ThreeDViewportDrawControlPaintBrushSubtract, add_Left + ThreeDViewportDrawControl.PaintBrushRadius);
                        Canvas.SetTop(ThreeDViewportDrawControlPaintBrushSubtract, add_Top + ThreeDViewportDrawControl.PaintBrushRadius);
                        return;
                    }
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) //Add to selection. Add the Add Mode controls
                    {
                        ThreeDViewportDrawControlPaintBrushAdd.Visibility = Visibility.Visible;
                        ThreeDViewportDrawControlPaintBrushSubtract.Visibility = Visibility.Hidden;

                        var eLeft = Canvas.GetLeft(ThreeDViewportDrawControlPaintBrush);
                        var eTop = Canvas.GetTop(ThreeDViewportDrawControlPaintBrush);
                        var add_Left = eLeft + ThreeDViewportDrawControl.PaintBrushRadius;
                        var add_Top = eTop + ThreeDViewportDrawControl.PaintBrushRadius;

                        Canvas.SetLeft(ThreeDViewportDrawControlPaintBrushAdd, add_Left + ThreeDViewportDrawControl.PaintBrushRadius);
                        Canvas.SetTop(ThreeDViewportDrawControlPaintBrushAdd, add_Top + ThreeDViewportDrawControl.PaintBrushRadius);
                    }
                }
            });

            Keyboard.AddKeyUpHandler(ThreeDViewportDrawControl, (sender, args) =>
            {
                // Hides each marker whose modifier is no longer held, whether or not the brush is
                // visible.
                if ((Keyboard.Modifiers & ModifierKeys.Control) == 0) ThreeDViewportDrawControlPaintBrushAdd.Visibility = Visibility.Hidden;
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0) ThreeDViewportDrawControlPaintBrushSubtract.Visibility = Visibility.Hidden;
            });

            #endregion ThreeDViewport EventHandlers
        }

        /// <summary>
        /// Expose the viewport grids and the resize grip for use outside this control.
        /// </summary>
        public Grid UvEditingViewportGrid
        {
            get { return UvViewport; }
        }

        public Grid MainViewportGrid
        {
            get { return ThreeDViewport; }
        }

        public Grid ResizingGrip
        {
            get { return ResizeGrip; }
        }

        private void ResizeThumbDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Clamped to at most this control's ActualWidth, then to at least MinWidth, so
            // MinWidth wins when larger; width 300, drag +50 and ActualWidth 320 give 320.
            var xValue = UvViewport.Width + e.HorizontalChange;
            xValue = Math.Max(Math.Min(xValue, ActualWidth), UvViewport.MinWidth);
            UvViewport.Width = xValue;
        }
    }
}
