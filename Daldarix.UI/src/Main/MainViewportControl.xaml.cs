using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Daldarix.Presentation.BasicControls;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.UI.Helpers;
using Daldarix.Common.Project;
using Daldarix.UI.CameraMatching;
using Daldarix.Common.Interfaces;
using System.Windows.Input;
using Daldarix.UI.Hotkeys;
using Daldarix.Common;
using Daldarix.UI.Palette.EasyMode;

// Introduce Type Resolving aliases for Daldarix.Int3d.EasyMode...
using Materials = Daldarix.UI.Palette.EasyMode.Materials;

namespace Daldarix.UI.Main
{
    /// <summary>
    /// This control contains most of the "viewport-related" UI elements, and holds one or more instances
    /// of Daldarix.Presentation.BasicControls.DrawControl to display 3d content.
    /// 
    /// (The Main Window contains a MainViewportView, so MainViewportView must be contained within one of the main window's viewport panes to
    /// be instantiated)
    /// 
    /// Unless you are creating multiple toplevel viewports or otherwise require one of these controls to display 3d content, you
    /// probably want to control the contents of the DrawControl elsewhere.
    /// </summary>
    public partial class MainViewportControl :  UserControl
    {
        List<DrawControlContainer> subViewportDrawControls;
        public IList<DrawControlContainer> SubViewportDrawControls
        {
            get
            {
                if (subViewportDrawControls == null)
                {
                    // The order of this list is fixed on first access and matches the six
                    // sub-viewport containers declared in the XAML; callers indexing it depend on
                    // that order.
                    subViewportDrawControls = new List<DrawControlContainer>() { OriginalQuadOrthoSubViewport, TopQuadOrthoSubViewport, MiddleQuadOrthoSubViewport, BottomQuadOrthoSubViewport, MiddleQuadSubViewport, BottomQuadSubViewport };
                }
                return subViewportDrawControls;
            }
        }

        bool mouseDown;
        /// <summary>
        /// Stores the (x,y) coordinates when the mouse is pressed
        /// </summary>
        private Point mouseDownPos;

        /// <summary>
        /// Grid within MainViewportControl used for positioning floating items
        /// </summary>
        public FrameworkElement DrawControlRoot
        {
            get { return drawControlRoot; }
        }

        /// <summary>
        /// Grid within MainViewportControl without the toolbar, counter and other stuff.
        /// Used as a container for the DrawControl
        /// </summary>
        public FrameworkElement DrawControlContainer
        {
            get { return drawControlContainer; }
        }

        /// <summary>
        /// Default DrawControl instance from Daldarix.Presentation.BasicControls
        /// </summary>
        public DrawControl DrawControl
        {
            get { return drawControl; }
        }

        /// <summary>
        /// Materials palette in EasyMode
        /// </summary>
        public Daldarix.UI.Palette.EasyMode.Materials EasyModeMaterialsPalette
        {
            get { return easyModeMaterialsPalette; }
        }

        /// <summary>
        /// Scenes palette in EasyMode
        /// </summary>
        public Daldarix.UI.Palette.EasyMode.Scenes EasyModeScenePalette
        {
            get { return easyModeScenePalette; }
        }

        /// <summary>
        /// EasyModeViewModel as found in this control's DataContext.
        /// Typed to object to support back-compatibility.
        /// </summary>
        public object EasyModeViewModel
        {
            get
            {
                // Found by reflection so any DataContext type exposing an EasyModeViewModel
                // property works. Throws if DataContext is null or has no such property.
                return DataContext.GetType().GetProperty("EasyModeViewModel").GetGetMethod().Invoke(DataContext, null);
            }
        }

        /// <summary>
        /// Holds the MainWindow instance to which this viewport displays within
        /// </summary>
        public object MainWindow
        {
            get;
            set;
        }

        /// <summary>
        /// Pin or Unpin of the viewport toolbar
        /// </summary>
        public Boolean ToolbarPinned
        {
            get { return toolbar.Pinned; }
            set { toolbar.Pinned = value; }
        }

        public MainViewportControl()
        {
            InitializeComponent();
            // When the radius changes, the old center is kept: left and top shift by old minus new
            // radius. Example: left 100, radius 10 to 15 gives left 95, so the center stays at
            // 110.
            this.DrawControl.PaintBrushChanged += (s, e) =>
            {
                var left = Canvas.GetLeft(PaintBrush);
                var top = Canvas.GetTop(PaintBrush);

                // This center is computed before the move, using the radius as it is now, which is
                // already the new value when the event fires.
                var centerX = left + DrawControl.PaintBrushRadius;
                var centerY = top + DrawControl.PaintBrushRadius;


                Canvas.SetLeft(PaintBrush, left + (int)e.OldValue - (int)e.NewValue);
                Canvas.SetTop(PaintBrush, top + (int)e.OldValue - (int)e.NewValue);


                // The ellipse is sized from the new radius only after it has been moved, so the
                // diameter and position agree.
                PaintBrush.Width = PaintBrush.Height = DrawControl.PaintBrushRadius * 2;

                // The markers sit one radius below and to the right of the center, at the lower
                // right of the brush.
                Canvas.SetLeft(PaintBrushAdd, centerX + drawControl.PaintBrushRadius);
                Canvas.SetTop(PaintBrushAdd, centerY + drawControl.PaintBrushRadius);

                Canvas.SetLeft(PaintBrushSubtract, centerX + drawControl.PaintBrushRadius);
                Canvas.SetTop(PaintBrushSubtract, centerY + drawControl.PaintBrushRadius);
            };


            // Shift takes precedence over Control: with both held, only the subtract marker shows.
            Keyboard.AddKeyDownHandler(this.drawControl, (sender, args) =>
            {
                if (this.DrawControl.PaintBrushVisibility == System.Windows.Visibility.Visible)
                {
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.None)
                    {
                        this.PaintBrushAdd.Visibility = System.Windows.Visibility.Hidden;
                        this.PaintBrushSubtract.Visibility = System.Windows.Visibility.Visible;

                        var left = Canvas.GetLeft(PaintBrush);
                        var top = Canvas.GetTop(PaintBrush);

                        var centerX = left + DrawControl.PaintBrushRadius;
                        var centerY = top + DrawControl.PaintBrushRadius;


                        Canvas.SetLeft(PaintBrushSubtract, centerX + drawControl.PaintBrushRadius);
                        Canvas.SetTop(PaintBrushSubtract, centerY + drawControl.PaintBrushRadius);
                    }
                    else if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None)
                    {
                        this.PaintBrushAdd.Visibility = System.Windows.Visibility.Visible;
                        this.PaintBrushSubtract.Visibility = System.Windows.Visibility.Hidden;


                        var left = Canvas.GetLeft(PaintBrush);
                        var top = Canvas.GetTop(PaintBrush);

                        var centerX = left + DrawControl.PaintBrushRadius;
                        var centerY = top + DrawControl.PaintBrushRadius;


                        Canvas.SetLeft(PaintBrushAdd, centerX + drawControl.PaintBrushRadius);
                        Canvas.SetTop(PaintBrushAdd, centerY + drawControl.PaintBrushRadius);
                    }

                }
            });
            // Each marker is hidden only when its own modifier is released, so releasing an
            // unrelated key leaves it visible.
            Keyboard.AddKeyUpHandler(this.drawControl, (sender, args) =>
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.None)
                {
                    this.PaintBrushAdd.Visibility = System.Windows.Visibility.Hidden;
                }

                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.None)
                {
                    this.PaintBrushSubtract.Visibility = System.Windows.Visibility.Hidden;
                }
            });
        }

        /// <summary>
        /// Focus is forwarded so keyboard input, including the brush modifier handlers, reaches the
        /// DrawControl.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            if (e.OriginalSource == this)
                this.DrawControl.Focus();
        }

        /// <summary>
        /// Snaps the rectangular marquee selection to the rubber bend upon mouse click press, if RubberBandVisibility == Visibility.Visible
        /// </summary>
        /// <param name="sender">Sender that triggers the event</param>
        /// <param name="e">The MouseButtonEventArgs event (including press of the mouse's left, right, or middle data)</param>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.mouseDown = true;
            this.mouseDownPos = e.GetPosition(this.DrawControlGrid);

            // Capture keeps move and up events coming while the drag leaves the grid, so the
            // rubber band can finish outside it.
            DrawControlGrid.CaptureMouse();
            Point drawControlCorner = this.drawControl.TransformToAncestor(this.DrawControlContainer).Transform(new Point(0, 0));
            // The box starts at zero size; the Math.Min against the DrawControl corner keeps the
            // starting corner from lying below or right of that corner.
            Canvas.SetLeft(selectionBox, Math.Min(mouseDownPos.X, drawControlCorner.X));
            Canvas.SetTop(selectionBox, Math.Min(mouseDownPos.Y, drawControlCorner.Y));

            selectionBox.Width = 0;
            selectionBox.Height = 0;
        }

        /// <summary>
        /// Ends the marquee selection and releases the mouse capture
        /// </summary>
        /// <param name="sender">Sender that triggers the event</param>
        /// <param name="e">The MouseButtonEventArgs event (including press of the mouse's left, right, or middle data)</param>
        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the flag stops the box from tracking further moves; the last box stays as
            // drawn.
            this.mouseDown = false;

            DrawControlGrid.ReleaseMouseCapture();
        }


        /// <summary>
        /// Checks the location of the mouse as it moves across the DrawControlGrid and either creates a marquee
        /// selection box (if a mouse button is pressed) or a paint brush (if a button is not pressed and the radius of the paintbrush is greater than 0)
        /// via rubberband and paintbrush selection, respectively.
        /// </summary>
        /// <param name="sender">Sender that triggers the event</param>
        /// <param name="e">The MouseButtonEventArgs event (including press of the mouse's left, right, or middle data)</param>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            var pos = e.GetPosition(DrawControlGrid);
            if (this.drawControl.RubberBandVisibility == System.Windows.Visibility.Visible)
            {
                if (mouseDown)
                {
                    // The left edge and width are taken from whichever point is smaller, so
                    // dragging up or left still gives a positive size. Example: down at X 200,
                    // move to 150 gives left 150, width 50.
                    if (mouseDownPos.X < pos.X)
                    {
                        Canvas.SetLeft(selectionBox, mouseDownPos.X);
                        selectionBox.Width = pos.X - mouseDownPos.X;
                    }
                    else
                    {
                        Canvas.SetLeft(selectionBox, pos.X);
                        selectionBox.Width = mouseDownPos.X - pos.X;
                    }

                    if (mouseDownPos.Y < pos.Y)
                    {
                        Canvas.SetTop(selectionBox, mouseDownPos.Y);
                        selectionBox.Height = pos.Y - mouseDownPos.Y;
                    }
                    else
                    {
                        Canvas.SetTop(selectionBox, pos.Y);
                        selectionBox.Height = mouseDownPos.Y - pos.Y;
                    }
                }
            }
            else
            {
                // The brush follows the cursor only while no rubber band is shown; the two
                // overlays never update on the same move.
                if(this.drawControl.PaintBrushVisibility == System.Windows.Visibility.Visible)
                {
                    // Offset by the radius so the cursor is at the ellipse center.
                    Canvas.SetLeft(PaintBrush, pos.X - drawControl.PaintBrushRadius);
                    Canvas.SetTop(PaintBrush, pos.Y - drawControl.PaintBrushRadius);

                    PaintBrush.Width = PaintBrush.Height = drawControl.PaintBrushRadius * 2;

                    // Control is tested before Shift here, the reverse of the key-down handler, so
                    // with both held the add marker moves while only the subtract marker is
                    // visible.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None)
                    {
                        Canvas.SetLeft(PaintBrushAdd, pos.X + drawControl.PaintBrushRadius);
                        Canvas.SetTop(PaintBrushAdd, pos.Y + drawControl.PaintBrushRadius);
                    }
                    else if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.None)
                    {
                        Canvas.SetLeft(PaintBrushSubtract, pos.X + drawControl.PaintBrushRadius);
                        Canvas.SetTop(PaintBrushSubtract, pos.Y + drawControl.PaintBrushRadius);
                    }
                }
            }
        }
    }
}
