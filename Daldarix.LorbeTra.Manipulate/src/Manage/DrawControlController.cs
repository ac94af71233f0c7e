/*
 * Routes mouse and keyboard input from one attached draw control through a chain of handlers:
 * mouse actors first, then the manipulator manager, and last this class's own picking and
 * selection logic. A set of click flags and mouse-down points is shared across the handlers.
 * Presses set the flags, moves may turn a left press into a drag, and releases read and reset
 * them. A left click selects the node under the cursor, a left drag picks every node inside a
 * rubber band, a right click selects and may open a context menu, and a middle click clears the
 * selection. Assigning DrawControl moves all handlers from the old control to the new one, and
 * Ctrl+C and Ctrl+V copy and paste when no other handler takes the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Interaction.WPF;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Presentation.Interfaces;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Controls;
using Daldarix.LorbeTra.ProjectDrawing.Controls;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Manage;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
  public class DrawControlController
  {
    /// <summary>
    /// Only stops the timer one double-click interval after a single press; isDoubleClick itself
    /// comes from ClickCount, not from this tick.
    /// </summary>
    private void DoubleClickDoubleClickTimerTick(object sender, EventArgs e)
    {
      _doubleClickTimer.Stop();
    }


    #region Dependencies

    /// <summary>
    /// Its interval is set in the constructor to the system double-click time.
    /// </summary>
    private readonly DispatcherTimer _doubleClickTimer = new DispatcherTimer();
    private readonly Interfaces.IDrawControlManager drawControlManager;
    private readonly ICopyPasteManager copyPasteManager;
    private readonly IDrawingManager drawingManager;
    private readonly ISelectingMode selectingMode;
    private readonly IProgressManager progressManager;
    private readonly IMouseActorManager mouseActorManager;
    private readonly IKeyActorManager keyActorManager;
    private readonly IManipulatorManager manipulatorManager;
    private readonly IFrameQueueing frameQueueing;
    private readonly IWPFInputManager wpfInputManager;
    private readonly IProjectDrawingManager projectDrawingManager;
    private readonly IProjectViewDrawingControllerSettings projectViewDrawingControllerSettings;
    private readonly IContextMenuController contextMenuController;
    private readonly IAnimationCurrents animationCurrents;
    private readonly IAnimationSelections animationSelections;
    private readonly IAnimationAssetAccessor animationAssetAccessor;

    #endregion


    #region Properties

    /// <summary>
    /// Handlers are attached only while this is non-null, so every handler below assumes a control
    /// is present.
    /// </summary>
    private IDrawControl drawControl;
    private bool rightClicking;
    /// <summary>
    /// Press position of the right button, compared on release to decide whether the context menu
    /// opens.
    /// </summary>
    private Point rightMouseDownPoint;
    private bool middleClicking;
    private bool leftClicking;
    private bool leftDragging;
    /// <summary>
    /// Press position of the left button; it anchors the drag threshold and one corner of the
    /// rubber-band pick rectangle.
    /// </summary>
    private Point mouseDownPoint;
    /// <summary>
    /// Recomputed on every press; read on left release to pick with Part mode instead of Face, Edge
    /// or Mesh.
    /// </summary>
    private bool isDoubleClick;

    #endregion

    public IDrawControl DrawControl
    {
      get { return drawControl; }
      // Returning on the same instance keeps handlers from being attached twice; detaching first
      // stops the old control from driving selection. Null is accepted on either side.
      set
      {
        if (drawControl == value)
          return;
        DetachDrawcontrolEvents(drawControl);
        drawControl = value;
        AttachDrawControlEvents(drawControl);
      }
    }


    #region Constructors

    public DrawControlController(Interfaces.IDrawControlManager drawControlManager, ICopyPasteManager copyPasteManager,
                                 IDrawingManager drawingManager,
                                 ISelectingMode selectingMode, IProgressManager progressManager,
                                 IMouseActorManager mouseActorManager,
                                 IManipulatorManager manipulatorManager, IFrameQueueing frameQueueing,
                                 IWPFInputManager wpfInputManager, IKeyActorManager keyActorManager,
                                 IProjectDrawingManager projectDrawingManager,
                                 IProjectViewDrawingControllerSettings projectViewDrawingControllerSettings,
                                 IContextMenuController contextMenuController,
                                 IAnimationCurrents animationCurrents,
                                 IAnimationSelections animationSelections,
                                 IAnimationAssetAccessor animationAssetAccessor)
    {
      this.projectViewDrawingControllerSettings = projectViewDrawingControllerSettings;
      this.animationAssetAccessor = animationAssetAccessor;
      this.animationSelections = animationSelections;
      this.animationCurrents = animationCurrents;
      this.keyActorManager = keyActorManager;
      this.drawControlManager = drawControlManager;
      this.copyPasteManager = copyPasteManager;
      this.drawingManager = drawingManager;
      this.selectingMode = selectingMode;
      this.progressManager = progressManager;
      this.mouseActorManager = mouseActorManager;
      this.manipulatorManager = manipulatorManager;
      this.frameQueueing = frameQueueing;
      this.wpfInputManager = wpfInputManager;
      this.projectDrawingManager = projectDrawingManager;
      this.contextMenuController = contextMenuController;
      // Uses the Windows Forms double-click time in milliseconds, so a 500 ms system setting gives
      // a 500 ms tick.
      _doubleClickTimer.Interval = TimeSpan.FromMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime);
      _doubleClickTimer.Tick += DoubleClickDoubleClickTimerTick;
    }

    #endregion


    #region Mouse and Keyboard

    void WpfElementMouseUp(object sender, MouseButtonEventArgs e)
    {
      // The release is processed before capture is released, because the capture taken on press is
      // what delivers this event when the pointer has left the control.
      DrawControlMouseUp(e);
      if (drawControl.IsMouseCaptured)
        drawControl.ReleaseMouseCapture();
    }

    void WpfElementMouseDown(object sender, MouseButtonEventArgs e)
    {
      // Focus lets the control receive the key events attached to it; capture keeps move and
      // release events arriving during a drag that leaves the control.
      DrawControlMouseDown(e);
      if (drawControl.Focusable)
        drawControl.Focus();

      drawControl.CaptureMouse();
    }


    void WpfElementLostMouseCapture(object sender, MouseEventArgs e)
    {
      if (drawControl.IsMouseCaptured)
        drawControl.ReleaseMouseCapture();
    }

    void OnContextMenu(Point location)
    {
      contextMenuController.ShowContextMenu(location);
    }

    private void Invalidate()
    {
      // Called at the start of every mouse release, so a frame is queued even when a handler
      // consumes the release.
      frameQueueing.QueueFrame();
    }

    private void DrawControlMouseDown(MouseButtonEventArgs eventArgs)
    {
      // A ClickCount of 2 marks a double click; any other count, including 1 or a triple click's
      // 3, clears the flag and restarts the timer.
      if (eventArgs.ClickCount == 2)
      {
        _doubleClickTimer.Stop();
        isDoubleClick = true;
      }
      else
      {
        isDoubleClick = false;
        _doubleClickTimer.Start();
      }

      // The control is made current before any handler runs, so actors and manipulators see it as
      // the active one.
      drawControlManager.SetCurrent(drawControl);

      if (mouseActorManager != null)
      {
        var viewPort = new ControlToViewPortAdapter(drawControl);
        // Mouse actors get the first chance; a consumed press returns before any click flag is
        // set, so the matching release does no picking here.
        var manipulated = mouseActorManager.OnMouseDown(viewPort, eventArgs);
        if (manipulated)
          return;
      }

      if (manipulatorManager != null)
      {
        var manipulated = manipulatorManager.OnMouseDown(drawControl, eventArgs);
        if (manipulated)
          return;
      }

      // A left press only records state; selection is decided on release, once it is known whether
      // the press became a drag.
      if (eventArgs.ChangedButton == MouseButton.Left)
      {
        rightClicking = false;
        middleClicking = false;
        leftClicking = true;
        mouseDownPoint = eventArgs.GetPosition(drawControl);

        if (manipulatorManager != null)
        {
          // Manipulators that need a target get whatever lies under the cursor at press time; an
          // empty pick is not passed on.
          if (manipulatorManager.CurrentManipulatorRequiresPicking())
          {
            IPickable pickedObject = PickManipulator(eventArgs);
            if (pickedObject != null)
            {
              manipulatorManager.OnPicked(pickedObject, drawControl, eventArgs);
            }
          }
        }
      }
      else
      {
        if (eventArgs.ChangedButton == MouseButton.Right)
        {
          // A right press picks at once, with the same steps as PickManipulator, so a manipulator
          // can react before the release.
          rightMouseDownPoint = eventArgs.GetPosition(drawControl);

          var documentDrawingBridgeContext = projectDrawingManager.InitializeDocumentDrawingContextForDrawControl(drawControl);
          var drawingStrategy = documentDrawingBridgeContext.Get<ManipulatorDrawingStrategy>();
          drawingStrategy.Initialize(animationCurrents, animationSelections, animationAssetAccessor);
          var frameContext = new BaseFrameContext();
          frameContext.DrawIntoDrawControlWithoutDisplaying(drawControl);
          frameContext.DrawingStrategy = drawingStrategy;
          IPickable pickedThing;
          using (var state = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
          {
            var mousePosition = drawControl.GetPixelPosition(eventArgs);
            pickedThing = drawingManager.PickObject(
              frameContext, ConvertSelectingModeToPickTarget(selectingMode.CurrentMode), mousePosition, null, true,
              state);
          }
          // When the manipulator consumes the pick, rightClicking stays unset and
          // HandleRightMouseUp later shows no menu.
          if (pickedThing != null && manipulatorManager != null)
          {
            var manipulated = manipulatorManager.OnPicked(pickedThing, drawControl, eventArgs);
            if (manipulated)
              return;
          }
          leftClicking = false;
          middleClicking = false;
          rightClicking = true;
        }
        else
        {
          if (eventArgs.ChangedButton == MouseButton.Middle)
          {
            leftClicking = false;
            middleClicking = true;
            rightClicking = false;
          }
        }
      }
    }

    /// <summary>
    /// The release follows the same order as the press: actors, then manipulators, then this
    /// class's selection handling.
    /// </summary>
    private void DrawControlMouseUp(MouseButtonEventArgs eventArgs)
    {
      Invalidate();

      if (mouseActorManager != null)
      {
        var viewPort = new ControlToViewPortAdapter(drawControl);
        var manipulated = mouseActorManager.OnMouseUp(viewPort, eventArgs);
        // An actor that consumed the release also cancels the manipulator and ends any left click
        // or drag, hiding the rubber band.
        if (manipulated)
        {
          if (eventArgs.ChangedButton == MouseButton.Left)
          {
            manipulatorManager.OnCancel();
            leftClicking = false;
            leftDragging = false;

            if (drawControl.RubberBandVisibility == Visibility.Visible)
            {
              drawControl.RubberBandVisibility = Visibility.Collapsed;
            }
          }
          else if (eventArgs.ChangedButton == MouseButton.Right)
          {
            rightClicking = false;
          }
          return;
        }
      }

      if (manipulatorManager != null)
      {
        var manipulated = manipulatorManager.OnMouseUp(drawControl, eventArgs);
        if (manipulated)
        {
          if (eventArgs.ChangedButton == MouseButton.Left)
          {
            leftClicking = false;
            leftDragging = false;
          }
          else if (eventArgs.ChangedButton == MouseButton.Right)
          {
            rightClicking = false;
          }
          return;
        }
      }

      if (eventArgs.ChangedButton == MouseButton.Left)
      {
        // Rubber-band pick over the rectangle from mouseDownPoint to the release point, drawn with
        // animation paths, lights and cameras turned off.
        if (leftDragging)
        {
          ICollection<IPickable> foundNodes;
          using (var state = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
          {
            var mousePosition = eventArgs.GetPosition(drawControl);
            var pickTarget = ConvertSelectingModeToPickTarget(selectingMode.CurrentMode);
            var drawingSettings = new DrawingSettings()
            {
              ShowAnimationPath = false,
              ShowLights = false,
              ShowCameras = false
            };
            foundNodes = projectDrawingManager.PickNodesWithDepthPeeling(animationCurrents, animationAssetAccessor,
              drawControl, mouseDownPoint, mousePosition, pickTarget, drawingSettings, state);
          }
          // Only pickables that carry a document data model are kept; the count is printed to the
          // console.
          var foundDataModels = foundNodes.OfType<IDocumentPickable>().Select(x => x.DataModel).ToList();
          ConsoleOutput.Print("Picked " + foundDataModels.Count + " nodes.");
          // Ctrl toggles each found model; without Ctrl the selection is replaced, and an empty
          // result clears it.
          if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
          {
            animationSelections.ToggleSelectionOf(foundDataModels);
          }
          else
          {
            animationSelections.SetSelection(foundDataModels);
          }
          if (drawControl.RubberBandVisibility == Visibility.Visible)
          {
            drawControl.RubberBandVisibility = Visibility.Collapsed;
          }

          leftClicking = false;
          leftDragging = false;
        }
        else
        {
          // Set only when the press reached this class's own handling, so releases of consumed
          // presses select nothing.
          if (leftClicking)
          {
            leftClicking = false;

            // If control is not held down, get the first selected object (or pick nothing)
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
              IBaseDataModel model;
              // The user's mode is saved here and written back after the pick, so the double-click
              // switch below lasts for this one pick.
              var pickTarget = selectingMode.CurrentMode;
              using (var state = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
              {
                // A double click in Face, Edge or Mesh mode picks with Part mode, which maps to
                // the Decals target.
                if (selectingMode.CurrentMode == SelectingModes.Face || selectingMode.CurrentMode == SelectingModes.Edge || selectingMode.CurrentMode == SelectingModes.Mesh)
                {
                  if (isDoubleClick)
                  {
                    selectingMode.CurrentMode = SelectingModes.Part;
                  }
                }
                
                Point position = eventArgs.GetPosition(drawControl);
                IPickable pickableObject = projectDrawingManager.PickNode(animationCurrents, animationAssetAccessor, drawControl, position,
                           ConvertSelectingModeToPickTarget(selectingMode.CurrentMode), true, null, state);
                model = pickableObject is IDocumentPickable ? (pickableObject as IDocumentPickable).DataModel : null;

                // In Face or Mesh mode a picked decal is replaced by its part. After the
                // double-click switch the mode is Part, so this step does not apply then.
                if (selectingMode.CurrentMode == SelectingModes.Face || selectingMode.CurrentMode == SelectingModes.Mesh)
                {
                  if (model is IDecalDataModel)
                  {
                    DecalDataModel decal = model as DecalDataModel;
                    model = decal.Part;
                  }
                }              
              }
              // A click on empty space clears the selection.
              if (model != null)
              {
                animationSelections.SetSelection(new[] { model });
              }
              else
              {
                animationSelections.Clear();
              }

              selectingMode.CurrentMode = pickTarget;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
              // With Ctrl held, the picked model is toggled, and a click on empty space leaves the
              // selection unchanged.
              IBaseDataModel model;
              using (var state = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
              {
                Point position = eventArgs.GetPosition(drawControl);
                IPickable pickableObject = projectDrawingManager.PickNode(animationCurrents, animationAssetAccessor, drawControl, position,
                           ConvertSelectingModeToPickTarget(selectingMode.CurrentMode), true, null, state);
                model = pickableObject is IDocumentPickable ? (pickableObject as IDocumentPickable).DataModel : null;
              }
              if (model != null)
              {
                animationSelections.ToggleSelectionOf(model);
              }
            }
          }
        }
      }
      else if (eventArgs.ChangedButton == MouseButton.Right)
      {
        // A right release picks again at the release point, separately from the pick done on
        // press.
        IBaseDataModel model;
        using (var state = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
        {
          Point position = eventArgs.GetPosition(drawControl);
          IPickable pickableObject = projectDrawingManager.PickNode(animationCurrents, animationAssetAccessor, drawControl, position,
                     ConvertSelectingModeToPickTarget(selectingMode.CurrentMode), true, null, state);
          model = pickableObject is IDocumentPickable ? (pickableObject as IDocumentPickable).DataModel : null;
        }
        if (model != null)
        {
          // A model already in the selection keeps the whole selection, so a multi-selection
          // survives a right click; otherwise it becomes the only selected model.
          if (!animationSelections.Contains(model))
          {
            animationSelections.SelectOnly(model);
          }
        }
        else
        {
          animationSelections.Clear();
        }
        // Runs after the selection change, so the menu opens over the updated selection.
        HandleRightMouseUp(drawControl, eventArgs);
      }
      else
      {
        // Only a middle press that reached this class clears the selection.
        if (middleClicking)
        {
          animationSelections.Clear();
          middleClicking = false;
        }
      }
    }

    private void DrawControlMouseMove(object sender, MouseEventArgs eventArgs)
    {
      if (mouseActorManager != null)
      {
        var viewPort = new ControlToViewPortAdapter(drawControl);
        var manipulated = mouseActorManager.OnMouseMove(viewPort, eventArgs);
        // A consumed move ends all click and drag state, so the next release is not taken as a
        // click or drag; actors also cancel the manipulator.
        if (manipulated)
        {
          leftDragging = false;
          leftClicking = false;
          rightClicking = false;
          middleClicking = false;
          manipulatorManager.OnCancel();
          return;
        }
      }

      if (manipulatorManager != null)
      {
        var manipulated = manipulatorManager.OnMouseMove(drawControl, eventArgs);
        if (manipulated)
        {
          leftDragging = false;
          leftClicking = false;
          rightClicking = false;
          middleClicking = false;
          return;
        }
      }

      // Before the control is loaded, moves only reset the flags.
      if (!drawControl.IsLoaded)
      {
        leftDragging = false;
        leftClicking = false;
        rightClicking = false;
        middleClicking = false;
        return;
      }

      Point mousePos = eventArgs.GetPosition(drawControl);
      // Sum of the horizontal and vertical distances from the left press point; moving 10 right
      // and 7 down gives 17, which is over 16 and starts a drag if a left click is in progress.
      double color = Math.Abs(mousePos.X - mouseDownPoint.X) + Math.Abs(mousePos.Y - mouseDownPoint.Y);
      const double dragThreshold = 16;
      if (color > dragThreshold)
      {
        if (leftClicking)
        {
          leftDragging = true;
          drawControl.RubberBandVisibility = Visibility.Visible;
        }
      }
      else
      {
        // At 16 or less the drag ends and the band hides, so returning near the press point turns
        // the gesture back into a click.
        leftDragging = false;
        drawControl.RubberBandVisibility = Visibility.Collapsed;
      }

      // Hover for picking
      if (manipulatorManager.CurrentManipulatorRequiresPicking())
      {
        // Hover picking runs only with every button released; the result, which may be null, goes
        // to the manipulator.
        if (eventArgs.RightButton == MouseButtonState.Released && eventArgs.MiddleButton == MouseButtonState.Released &&
            eventArgs.LeftButton == MouseButtonState.Released && eventArgs.XButton1 == MouseButtonState.Released && eventArgs.XButton2 == MouseButtonState.Released)
        {
          manipulatorManager.OnMouseOver(PickManipulator(eventArgs));
        }
      }
    }

    private void DrawControlMouseWheel(object sender, MouseWheelEventArgs eventArgs)
    {
      if (mouseActorManager != null)
      {
        var viewPort = new ControlToViewPortAdapter(drawControl);
        // Actors see the wheel first; otherwise the manipulator gets it and its result is not
        // used.
        var manipulated = mouseActorManager.OnMouseWheel(viewPort, eventArgs);
        if (manipulated)
          return;
      }

      if (manipulatorManager != null)
      {
        var manipulated = manipulatorManager.OnMouseWheel(drawControl, eventArgs);
        return;
      }
    }

    /// <summary>
    /// Keys go to the manipulator first, then to key actors, then to the built-in copy and paste
    /// shortcuts.
    /// </summary>
    private void DrawControlKeyDown(object sender, KeyEventArgs eventArgs)
    {
      if (manipulatorManager != null)
      {
        bool manipulated = manipulatorManager.OnKeyDown(drawControl, eventArgs);
        if (manipulated)
        {
          eventArgs.Handled = true;
          return;
        }
      }

      if (keyActorManager != null)
      {
        bool keyHandled = keyActorManager.OnKeyDown(eventArgs);
        if (keyHandled)
        {
          eventArgs.Handled = true;
          return;
        }
      }

      // Skips keys already marked handled when they arrive at this control.
      if (eventArgs.Handled)
        return;

      switch (eventArgs.Key)
      {
        // The modifier test is exact equality, so Ctrl+Shift+C or Ctrl+Alt+V does not copy or
        // paste.
        case Key.C when Keyboard.Modifiers == ModifierKeys.Control:
          copyPasteManager.CopySelectedToClipboard();
          eventArgs.Handled = true;
          break;
        case Key.V when Keyboard.Modifiers == ModifierKeys.Control:
          copyPasteManager.PasteClipboardToSelected();
          eventArgs.Handled = true;
          break;
      }
    }

    private void DrawControlKeyUp(object sender, KeyEventArgs eventArgs)
    {
      // Releases go only to key actors; the manipulator does not receive key-up events.
      if (keyActorManager != null)
      {
        keyActorManager.OnKeyUp(eventArgs);
      }
    }

    private void HandleRightMouseUp(IInputElement inputElement, MouseEventArgs eventArgs)
    {
      // Only a right press that was not consumed can open the menu; the flag is cleared either
      // way.
      if (!rightClicking)
        return;

      // Squared distance between press and release; below 2.0 means a move under about 1.41
      // pixels, so a move of one pixel in each direction gives exactly 2.0 and no menu.
      double radiusObj = Distance2(rightMouseDownPoint, eventArgs.GetPosition(inputElement));

      if (radiusObj < 2.0)
      {
        OnContextMenu(eventArgs.GetPosition(inputElement));
      }

      rightClicking = false;
    }
    #endregion


    #region Events

    /// <summary>
    /// Must remove exactly the handlers that AttachDrawControlEvents adds; a null control is
    /// skipped.
    /// </summary>
    private void DetachDrawcontrolEvents(IDrawControl control)
    {
      if (control == null)
        return;

      control.KeyDown -= DrawControlKeyDown;
      control.KeyUp -= DrawControlKeyUp;
      control.MouseMove -= DrawControlMouseMove;
      control.MouseWheel -= DrawControlMouseWheel;
      control.MouseDown -= WpfElementMouseDown;
      control.MouseUp -= WpfElementMouseUp;
      control.LostMouseCapture -= WpfElementLostMouseCapture;
    }

    private void AttachDrawControlEvents(IDrawControl control)
    {
      if (control == null)
        return;

      control.KeyDown += DrawControlKeyDown;
      control.KeyUp += DrawControlKeyUp;
      control.MouseMove += DrawControlMouseMove;
      control.MouseWheel += DrawControlMouseWheel;
      control.MouseDown += WpfElementMouseDown;
      control.MouseUp += WpfElementMouseUp;
      control.LostMouseCapture += WpfElementLostMouseCapture;
    }

    #endregion


    #region Utility Methods

    /// <summary>
    /// Face and Part both map to Decals; any mode not listed gives None.
    /// </summary>
    static public PickTarget ConvertSelectingModeToPickTarget(SelectingModes selectingMode)
    {
      switch (selectingMode)
      {
        case SelectingModes.Face:
          return PickTarget.Decals;
        case SelectingModes.Edge:
          return PickTarget.Edge;
        case SelectingModes.Part:
          return PickTarget.Decals;
        case SelectingModes.Mesh:
          return PickTarget.Mesh;
      }
      return PickTarget.None;
    }

    /// <summary>
    /// Returns the squared distance without a square root; points (0,0) and (3,4) give 25.
    /// </summary>
    private static double Distance2(Point l, Point r)
    {
      return ((l.X - r.X) * (l.X - r.X) + (l.Y - r.Y) * (l.Y - r.Y));
    }

    #endregion


    #region Manipulators

    /// <summary>
    /// Builds a drawing context with the manipulator drawing strategy, draws the frame into the
    /// control without displaying it, and picks at the pixel position under the cursor. Returns
    /// null when nothing is hit.
    /// </summary>
    private IPickable PickManipulator(MouseEventArgs eventArgs)
    {
      var documentDrawingBridgeContext = projectDrawingManager.
        InitializeDocumentDrawingContextForDrawControl(drawControl);
      var drawingStrategy = documentDrawingBridgeContext.Get<ManipulatorDrawingStrategy>();
      drawingStrategy.Initialize(animationCurrents, animationSelections,
        animationAssetAccessor);
      var frameContext = new BaseFrameContext();
      frameContext.DrawIntoDrawControlWithoutDisplaying(drawControl);
      frameContext.DrawingStrategy = drawingStrategy;
      IPickable pickedThing;
      using (var state = progressManager.CreateJob("Picking", ProgressCategories.Drawing))
      {
        var mousePosition = drawControl.GetPixelPosition(eventArgs);
        pickedThing = drawingManager.PickObject(
          frameContext, ConvertSelectingModeToPickTarget(selectingMode.CurrentMode), mousePosition, null, true, state);
      }
      return pickedThing;
    }
    #endregion
  }
}
