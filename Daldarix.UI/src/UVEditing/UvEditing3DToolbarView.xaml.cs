/*
 * Shows one pop-out canvas at a time for three toolbar controls and hides it once the mouse has
 * left the whole view. The three controls share one mouse-enter handler. It hides the canvas shown
 * before, shows the sender's canvas, records it in _visibleControl and starts the timer. The timer
 * ticks every two seconds and keeps ticking until a tick finds the mouse outside this view; that
 * tick hides the recorded canvas and stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Daldarix.UI.UvEditing
{
    public partial class UvEditing3DToolbarView
    {
        private DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// Canvas currently shown, shared by both handlers; null until the first mouse enter on a
        /// toolbar control.
        /// </summary>
        private UIElement _visibleControl;

        public UvEditing3DToolbarView()
        {
            InitializeComponent();
            _dispatcherTimer = new DispatcherTimer(DispatcherPriority.DataBind);
            _dispatcherTimer.Interval = TimeSpan.FromSeconds(2);

            ToolbarTransformMode.MouseEnter += ToolbarRenderMethodMode_MouseEnter;
            ToolbarCameraMode.MouseEnter += ToolbarRenderMethodMode_MouseEnter;
            ToolbarViewPresets.MouseEnter += ToolbarRenderMethodMode_MouseEnter;

            _dispatcherTimer.Tick += DispatcherTimer_Tick;
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Tests the whole view, not one toolbar control, so moving the mouse between controls
            // or onto an open canvas keeps it shown.
            if (!IsMouseOver)
            {
                if (_visibleControl != null)
                {
                    _visibleControl.Visibility = System.Windows.Visibility.Hidden;
                }
                _dispatcherTimer.IsEnabled = false;
                _dispatcherTimer.Stop();
            }
        }

        private void ToolbarRenderMethodMode_MouseEnter(object sender, MouseEventArgs e)
        {
            // Reset the _visibleControl; make it invisible....because we are mousing over different controls
            if (_visibleControl != null)
            {
                _visibleControl.Visibility = System.Windows.Visibility.Hidden;
            }

            // Show the canvas of the control that raised the mouse enter event
            if (sender is Toolbar.CameraMode)
            {
                // If the sender matches none of these types, the previous canvas stays hidden and
                // _visibleControl still refers to it.
                ToolbarCameraMode.CameraModeCanvas.Visibility = System.Windows.Visibility.Visible;
                _visibleControl = ToolbarCameraMode.CameraModeCanvas;
            }
            else if (sender is Toolbar.ToolbarViewPresets)
            {
                ToolbarViewPresets.ViewPresetsCanvas.Visibility = System.Windows.Visibility.Visible;
                _visibleControl = ToolbarViewPresets.ViewPresetsCanvas;
            }
            else if (sender is Toolbar.TransformMode)
            {
                ToolbarTransformMode.TransformModeCanvas.Visibility = System.Windows.Visibility.Visible;
                _visibleControl = ToolbarTransformMode.TransformModeCanvas;
            }

            _dispatcherTimer.IsEnabled = true;
            _dispatcherTimer.Start();
        }
    }
}
