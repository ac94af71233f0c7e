/*
 * Lets the user tear the document panel out of its dock by dragging on the main window's mode
 * control header. Initialize attaches the mouse handlers to that header. Pressing the left button
 * records the position and sets a flag, and moving far enough while the flag is set starts the
 * tear-off. Releasing the button or leaving the header clears the flag. The tear-off calls a
 * non-public drag method on the docking manager through reflection.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AvalonDock;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.UI.Main;
using Touch = Daldarix.Presentation.BasicControls.Touch;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
   public class PaletteDockingController
   {
      #region Fields

      private readonly MainWindow mainWindow;

      #endregion

      #region Constructor

      public PaletteDockingController(MainWindow mainWindow)
      {
         this.mainWindow = mainWindow;
      }

      #endregion

      /// <summary>
      /// Handlers are removed from the previous header before ModeControlContainer is taken, so
      /// repeated calls leave each header with a single set of handlers.
      /// </summary>
      public void Initialize()
      {
         if (headerControl != null)
         {
            headerControl.PreviewMouseLeftButtonDown -= HeaderControlPreviewMouseLeftButtonDown;
            headerControl.PreviewMouseMove -= HeaderControlPreviewMouseMove;
            headerControl.PreviewMouseLeftButtonUp -= HeaderControlOnPreviewMouseLeftButtonUp;
            headerControl.MouseLeave -= HeaderControlOnMouseLeave;
         }

         headerControl = mainWindow.ModeControlContainer;
         
         headerControl.PreviewMouseLeftButtonDown += HeaderControlPreviewMouseLeftButtonDown;
         headerControl.PreviewMouseMove += HeaderControlPreviewMouseMove;
         headerControl.PreviewMouseLeftButtonUp += HeaderControlOnPreviewMouseLeftButtonUp;
         headerControl.MouseLeave += HeaderControlOnMouseLeave;

      }

      #region Palette Animation

      private void HeaderControlPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         if (headerControl == null)
         {
            return;
         }

         // Recorded relative to the header; the move handler measures the drag distance from this
         // point.
         positionOfMouseDown = e.GetPosition(headerControl);
         mouseDownOnHeader = true;

         if (enableHoldMouseDownMechanism)
         {
            if (paletteUndockTimer == null)
            {
               paletteUndockTimer = new System.Windows.Threading.DispatcherTimer();
               paletteUndockTimer.Interval = TimeSpan.FromSeconds(1.2);
               paletteUndockTimer.Tick += (timerSender, timerArgs) =>
                  {
                     BeginPaletteTearOff(e);
                     paletteUndockTimer.Stop();
                  };
            }
            paletteUndockTimer.Start();
         }
      }

      /// <summary>
      /// Does nothing when touch is enabled or while the main window holds mouse capture. The
      /// threshold is 1.3 times the system drag distance on either axis: with a minimum of 4, a
      /// move of more than 5.2 units starts the tear-off. The flag is not cleared here, so further
      /// moves can call the tear-off again until the button is released or the mouse leaves.
      /// </summary>
      private void HeaderControlPreviewMouseMove(object sender, MouseEventArgs e)
      {
         if (headerControl == null || Touch.Instance.IsEnabled)
         {
            return;
         }

         if (mouseDownOnHeader && (!mainWindow.IsMouseCaptured))
         {
            Point position = e.GetPosition(headerControl);
            if ((Math.Abs(position.X - positionOfMouseDown.X) > (SystemParameters.MinimumHorizontalDragDistance * 1.3)) ||
                (Math.Abs(position.Y - positionOfMouseDown.Y) > (SystemParameters.MinimumVerticalDragDistance * 1.3)))
            {
               BeginPaletteTearOff(e);
            }
         }

      }

      private void HeaderControlOnMouseLeave(object sender, MouseEventArgs e)
      {
         if (headerControl == null)
         {
            return;
         }

         if (paletteUndockTimer != null)
         {
            paletteUndockTimer.Stop();
         }

         mouseDownOnHeader = false;
      }

      private void HeaderControlOnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
         if (headerControl == null)
         {
            return;
         }

         if (paletteUndockTimer != null)
         {
            paletteUndockTimer.Stop();
         }

         mouseDownOnHeader = false;
      }

      /// <summary>
      /// Acts only when the document panel's state is None and it sits inside a DockablePane. It
      /// looks up the non-public instance Drag(DockablePane, Point, Point) on DockingManager and
      /// does nothing if that method is not found. The call receives the DPI-adjusted screen
      /// position and the position relative to the pane.
      /// </summary>
      private void BeginPaletteTearOff(MouseEventArgs e)
      {
         if (mainWindow.DocumentPanel.State != DockableContentState.None)
         {
            return;
         }

         DockablePane parent =  mainWindow.DocumentPanel.FindParent<DockablePane>();
         if (parent != null)
         {
            Type[] argTypes = { typeof(DockablePane), typeof(Point), typeof(Point) };
          MethodInfo theMethod = typeof(DockingManager).GetMethod("Drag", BindingFlags.Instance | BindingFlags.NonPublic, null, argTypes, null) ;
            if (theMethod != null)
            {
               object[] args = new object[] { parent, parent.PointToScreenDPI(e.GetPosition(parent)), e.GetPosition(parent) };
               theMethod.Invoke(mainWindow.DockingManager, args);
            }
         }
      }

      #endregion

      #region Fields

      private DispatcherTimer paletteUndockTimer;
      private bool mouseDownOnHeader;
      private Point positionOfMouseDown;
      private FrameworkElement headerControl;
      private bool enableHoldMouseDownMechanism = false;
      #endregion
   }
}
