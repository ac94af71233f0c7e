/*
 * Shows one hover panel at a time for the toolbar's mode controls and hides it once the pointer
 * has left the toolbar. Entering any registered control hides the previous panel, closes the smart
 * combo box popup, shows that control's canvas, records it in _visibleControl and restarts a
 * two-second timer. Each tick hides the recorded panel and stops the timer, unless the pointer is
 * still over the toolbar, in which case it checks again on the next tick. Separate combo box
 * handlers close drop-downs that have no items.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Daldarix.UI.Toolbar
{
    /// <summary>
    /// Interaction logic for ToolbarView.xaml
    /// </summary>
    public partial class ToolbarView : UserControl
    {
        DispatcherTimer _dispatcherTimer;

        public ToolbarView()
        {
            InitializeComponent();

            // The timer is created stopped and only runs after a mouse-enter starts it. Its ticks
            // are queued on the UI dispatcher at DataBind priority, so the tick handler can change
            // control visibility directly.
            _dispatcherTimer = new DispatcherTimer(DispatcherPriority.DataBind);
            _dispatcherTimer.Interval = TimeSpan.FromSeconds(2);

            // All nine controls share one handler, which chooses the panel from the sender's type.
            // A sender matching none of the type checks only hides the current panel, and
            // _visibleControl keeps its old reference.
            ToolbarRenderMethodMode.MouseEnter += new MouseEventHandler(ToolbarRenderMethodMode_MouseEnter);
            ToolbarTurntableMode.MouseEnter += new MouseEventHandler(ToolbarRenderMethodMode_MouseEnter);
            ToolbarSelectionMode.MouseEnter += new MouseEventHandler(ToolbarRenderMethodMode_MouseEnter);
            ToolbarTransformMode.MouseEnter += new MouseEventHandler(ToolbarRenderMethodMode_MouseEnter);
            ToolbarCameraMode.MouseEnter += new MouseEventHandler(ToolbarRenderMethodMode_MouseEnter);
            ToolbarViewPresets.MouseEnter += new MouseEventHandler(ToolbarRenderMethodMode_MouseEnter);
            CaptureModeOptions.MouseEnter += new MouseEventHandler(ToolbarRenderMethodMode_MouseEnter);
            SmartComboBox.MouseEnter += new MouseEventHandler(ToolbarRenderMethodMode_MouseEnter);
            DenoiserToggleButton.MouseEnter += new MouseEventHandler(ToolbarRenderMethodMode_MouseEnter);

            _dispatcherTimer.Tick += _dispatcherTimer_Tick;
        }

        void _dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // While the pointer is anywhere over the toolbar, the timer keeps running. For
            // example, if the pointer enters at t=0 and leaves the toolbar at t=3, the panel is
            // hidden by the tick at t=4.
            if (IsMouseOver)
            {
                return;
            }
            if (_visibleControl != null)
            {
                _visibleControl.Visibility = Visibility.Hidden;
            }
            _dispatcherTimer.IsEnabled = false;
            _dispatcherTimer.Stop();
        }

        /// <summary>
        /// The canvas currently shown, or null. It is shared by the mouse-enter, tick and
        /// lock/unlock handlers.
        /// </summary>
        UIElement _visibleControl = null;
        void ToolbarRenderMethodMode_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_visibleControl != null)
            {
                _visibleControl.Visibility = Visibility.Hidden;
            }
            // An open smart combo box popup is closed on every hover so it does not stay open
            // beside the newly shown panel.
            SmartComboBox.SetSmartComboBoxPopupIsOpenToFalse();

            if (sender is RenderingMethodMode)
            {
                ToolbarRenderMethodMode.RenderOptionsCanvas.Visibility = Visibility.Visible;
                _visibleControl = ToolbarRenderMethodMode.RenderOptionsCanvas;
            }

            if (sender is TurntableMode)
            {
                ToolbarTurntableMode.TurntableModeCanvas.Visibility = Visibility.Visible;
                _visibleControl = ToolbarTurntableMode.TurntableModeCanvas;
            }

            if (sender is SelectionMode)
            {
                ToolbarSelectionMode.SelectionModeCanvas.Visibility = Visibility.Visible;
                _visibleControl = ToolbarSelectionMode.SelectionModeCanvas;
            }

            if (sender is CameraMode)
            {
                ToolbarCameraMode.CameraModeCanvas.Visibility = Visibility.Visible;
                _visibleControl = ToolbarCameraMode.CameraModeCanvas;
            }

            if (sender is ToolbarViewPresets)
            {
                ToolbarViewPresets.ViewPresetsCanvas.Visibility = Visibility.Visible;
                _visibleControl = ToolbarViewPresets.ViewPresetsCanvas;
            }

            if (sender is TransformMode)
            {
                ToolbarTransformMode.TransformModeCanvas.Visibility = Visibility.Visible;
                _visibleControl = ToolbarTransformMode.TransformModeCanvas;
            }

            // The denoiser toggle has no panel of its own: it hides any shown panel and clears the
            // reference. The timer still starts below, and its tick then finds nothing to hide.
            if (sender is DenoiserToggle)
            {
                if (_visibleControl != null)
                {
                    _visibleControl.Visibility = Visibility.Hidden;
                }
                _visibleControl = null;
            }

            // Start resets the two-second countdown, so moving from one control to another
            // postpones the hide.
            _dispatcherTimer.IsEnabled = true;
            _dispatcherTimer.Start();
        }


        /// <summary>
        /// Closes the drop-down of a combo box that has no items, so an empty popup is not left
        /// open. Senders that are not a ComboBox are ignored.
        /// </summary>
        private void OnConfigComboBoxDropDownOpened(object sender, EventArgs e)
        {
            ComboBox target = (sender as ComboBox);
            if (target != null)
            {
                if (target.Items.Count < 1) // Remove combo box background.
                {
                    target.IsDropDownOpen = false;
                    return;
                }
            }
        }
        
        /// <summary>
        /// Applies the same empty-list check when the selection changes.
        /// </summary>
        private void OnConfigurationSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox target = (sender as ComboBox);
            if (target != null)
            {
                if (target.Items.Count < 1) // Remove combo box background.
                {
                    target.IsDropDownOpen = false;
                    return;
                }
            }
        }
        
        /// <summary>
        /// Applies the same empty-list check when visibility changes.
        /// </summary>
        private void OnLockIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ComboBox target = (sender as ComboBox);
            if (target != null)
            {
                if (target.Items.Count < 1) // Remove combo box background.
                {
                    target.IsDropDownOpen = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Applies the same empty-list check on every mouse move over the combo box.
        /// </summary>
        private void OnConfigComboBoxMouseMove(object sender, MouseEventArgs e)
        {
            ComboBox target = (sender as ComboBox);
            if (target != null)
            {
                if (target.Items.Count < 1) // Remove combo box background.
                {
                    target.IsDropDownOpen = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Hides the current hover panel when the smart combo box lock is toggled. The timer and
        /// _visibleControl are left unchanged, so a later tick only hides the panel again.
        /// </summary>
        private void SmartComboBox_OnLockUnlockClicked(object sender, EventArgs e)
        {
            if (_visibleControl != null)
            {
                _visibleControl.Visibility = Visibility.Hidden;
            }
        }
    }
}
