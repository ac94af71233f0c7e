/*
 * Wires a WPF element's mouse and keyboard input into a SimpleCameraController, relays that
 * controller's camera updates, and pushes framebuffer resizes to the renderer. Assigning Control
 * subscribes the input handlers. Mouse presses capture the pointer and forward position and
 * modifier state; moves and releases forward position; number keys 1 to 6 switch the controller's
 * mode. The inner controller's CameraUpdated is raised again with this object as sender.
 * ResizeFrameBuffer writes the new resolution and aspect into the shared camera, then applies the
 * camera and the render target size inside one renderer transaction.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Cloud.Common.Viewer;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Matrix34 = Daldarix.Common.Base.Types.Matrix34;

namespace Daldarix.Rendering.ApplicationLayer
{
    class SimpleViewController
    {
        private readonly SimpleCameraController simpleCameraController;
        private readonly IRendererApi rendererApi;
        private readonly Camera neurayCamera;
        private readonly IRenderTarget renderTarget;
        /// <summary>
        /// Element whose input drives the camera; null means no input is attached.
        /// </summary>
        private UIElement control;

        public UIElement Control
        {
            get { return control; } 
            set 
            {
                // Assigning the same element again returns here, so its handlers are never
                // subscribed twice.
                if (value == control)
                    return;

                // Handlers come off the previous element first, so a replaced element stops
                // driving the camera.
                if (control != null)
                {
                    control.MouseDown -= control_MouseDown;
                    control.MouseUp -= control_MouseUp;
                    control.MouseMove -= control_MouseMove;
                    control.KeyDown -= control_KeyDown;
                }
                control = value;

                if (control != null)
                {
                    control.MouseDown += control_MouseDown;
                    control.MouseUp += control_MouseUp;
                    control.MouseMove += control_MouseMove;
                    control.KeyDown += control_KeyDown;
                    // The element is made focusable and given focus so that it receives KeyDown
                    // for the mode keys.
                    control.Focusable = true; 
                    control.Focus();
                }
            }    
        }

        private void control_KeyDown(object sender, System.Windows.Input.KeyEventArgs eventArgs)
        {
            // Top-row digits D1 to D6 each select one mode. Any other key returns before the log
            // line, so only mode keys are printed.
            switch (eventArgs.Key)
            {
                case Key.D1:
                {
                    simpleCameraController.Mode = Modes.MoveCameraFocus;
                    break; 
                }
                case Key.D2:
                {
                    simpleCameraController.Mode = Modes.CameraAzimuthIncline;
                    break;
                }
                case Key.D3:
                {
                    simpleCameraController.Mode = Modes.CameraDistance;
                    break;
                }
                case Key.D4:
                {
                    simpleCameraController.Mode = Modes.CameraPerspective;
                    break;
                }
                case Key.D5:
                {
                    simpleCameraController.Mode = Modes.CameraTwist;
                    break;
                }
                case Key.D6:
                {
                    simpleCameraController.Mode = Modes.ObjectTumble;  
                    break;
                }
                default:
                    return;
            }
            Console.WriteLine("Mode is {0}", simpleCameraController.Mode);
        }

        /// <summary>
        /// rendererApi is read from the provider once and may be null, which ResizeFrameBuffer
        /// checks. Subscribing to the inner controller's CameraUpdated lets this class raise it
        /// again.
        /// </summary>
        public SimpleViewController(IRendererApiProvider rendererApiProvider, Camera neurayCamera, IRenderTarget renderTarget)
        {
            this.rendererApi = rendererApiProvider.RendererApi;
            this.neurayCamera = neurayCamera;
            this.renderTarget = renderTarget;
            simpleCameraController = new SimpleCameraController();
            simpleCameraController.CameraUpdated += simpleCameraController_CameraUpdated;
        }

        /// <summary>
        /// Passes the starting pose, focus, viewport size and field of view straight to the inner
        /// controller.
        /// </summary>
        public void Initialize(Matrix34 worldMatrix, Float3 focus, Size size, float perspectiveFOV)
        {
            simpleCameraController.Initialize(worldMatrix, focus, size, perspectiveFOV);
        }

        private void control_MouseMove(object sender, MouseEventArgs e)
        {
            // Position is taken relative to the attached control, the same frame used for presses
            // and releases.
            simpleCameraController.HandleMouseMove(e.GetPosition(control));
        }

        private void control_MouseDown(object sender, MouseButtonEventArgs eventArgs)
        {
            // Only the left, right and middle buttons start a drag; other buttons are ignored and
            // take no capture.
            if (eventArgs.ChangedButton == MouseButton.Left)
            {
                // Capture keeps MouseMove and MouseUp arriving even when the pointer leaves the
                // element during a drag.
                control.CaptureMouse();

                // Modifier state is sampled once, at press time; the inner controller receives it
                // only here, not on move.
                var alt = (Keyboard.Modifiers & ModifierKeys.Alt) != 0;
                var ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
                var shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
                simpleCameraController.HandleLeftMouseDown(eventArgs.GetPosition(control), alt, ctrl, shift);
            }
            else if (eventArgs.ChangedButton == MouseButton.Right)
            {
                control.CaptureMouse();
                simpleCameraController.HandleRightMouseDown(eventArgs.GetPosition(control));
            }
            else if (eventArgs.ChangedButton == MouseButton.Middle)
            {
                control.CaptureMouse();
                simpleCameraController.HandleMiddleMouseDown(eventArgs.GetPosition(control));
            }            
        }

        private void control_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release of any button ends the drag and releases capture, whichever button
            // pressed.
            simpleCameraController.HandleMouseUp(e.GetPosition(control));
            this.control.ReleaseMouseCapture();
        }

        public event EventHandler<CameraUpdatedEventArgs> CameraUpdated;

        private void simpleCameraController_CameraUpdated(object sender, CameraUpdatedEventArgs eventArgs)
        {
            // Raised again with this object as sender; nothing happens when there are no
            // subscribers.
            if (CameraUpdated != null)
                CameraUpdated(this, eventArgs);
        }

        public void ResizeFrameBuffer(int width, int height)
        {
            using (new FunctionTimer("ResizeFrameBuffer", 33.0f))
            {
                if (rendererApi == null)
                    return;

                // An unchanged size returns early, so repeated resize notifications open no
                // transaction.
                if ((neurayCamera.ResolutionX == width) && (neurayCamera.ResolutionY == height))
                    return;
                neurayCamera.ResolutionX = width;
                neurayCamera.ResolutionY = height;
                // The float cast avoids integer division: 1920 by 1080 gives about 1.778 instead
                // of 1. A height of zero gives an infinite aspect, or NaN when the width is zero
                // too.
                neurayCamera.Aspect = width / (float)height;
                // The camera change and the render target resize share one transaction, which is
                // disposed when the block ends.
                using (var transactionApi = rendererApi.CreateTransaction())
                {
                    transactionApi.ModifyCamera("camera", neurayCamera);
                    renderTarget.SetSize(width, height);
                }
            }
        }
    }
}
