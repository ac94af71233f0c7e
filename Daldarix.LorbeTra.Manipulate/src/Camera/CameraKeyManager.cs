/*
 * Chooses which camera and background actors the mouse buttons and wheel drive, based on the
 * viewport navigation mode in user settings, the held Alt, Ctrl and Shift keys, and the current
 * camera's type. The constructor subscribes to the mouse actor manager's mouse-down and wheel
 * events. Each mouse-down refreshes the walking-camera flag from the settings and then rebinds
 * Left, Middle and Right; each wheel event rebinds the wheel. Bindings are made and cleared
 * through the mouse actor manager under fixed tokens. Spherical cameras get a reduced set, often
 * by binding actors and then removing some of them again.
 */
using System.Diagnostics;
using System.Windows.Input;

using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel;
using Daldarix.LorbeTra.Manipulate.Background;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class CameraKeyManager : ICameraKeyManager
    {
        /// <summary>
        /// Every button binding set or removed here passes MouseActorToken, and every wheel binding
        /// passes WheelActorToken, so all bindings this class touches are addressed by these two
        /// tokens.
        /// </summary>
        private const int MouseActorToken = 4;
        private const int WheelActorToken = 2;

        private readonly IMouseActorManager mouseActorManager;

        public CameraActors CameraActors { get { return cameraActors; } }
        private readonly CameraActors cameraActors;

        private readonly IKeyActorManager keyActorManager;

        public BackgroundActors BackgroundActors { get { return backgroundActors; } }
        private readonly BackgroundActors backgroundActors;
        private readonly ICameraManipulationManager cameraManipulationManager;
        private readonly IUserSettings userSettings;

        /// <summary>
        /// Starts true and changes only in the mouse-down handler, and only when user settings
        /// exist. It decides whether Alt+Shift binds PolarMoveAround to the left button or clears
        /// it.
        /// </summary>
        bool walkingCamera = true;

        /// <summary>
        /// Construct the CameraKeyManager with references to the other actor manager components.
        /// </summary>
        /// <param name="mouseActorManager"></param>
        /// <param name="cameraActors"></param>
        /// <param name="backgroundActors"></param>
        /// <param name="keyActorManager"></param>
        /// <param name="cameraManipulationManager"></param>
        /// <param name="userSettings"></param>
        public CameraKeyManager(IMouseActorManager mouseActorManager,
            CameraActors cameraActors,
            BackgroundActors backgroundActors,
            IKeyActorManager keyActorManager,
            ICameraManipulationManager cameraManipulationManager,
            IUserSettings userSettings)
        {
            this.mouseActorManager = mouseActorManager;
            this.keyActorManager = keyActorManager;
            this.cameraActors = cameraActors;
            this.backgroundActors = backgroundActors;
            this.cameraManipulationManager = cameraManipulationManager;
            this.userSettings = userSettings;

            // From here on, each mouse-down and wheel event on the mouse actor manager reruns the
            // binding logic below.
            mouseActorManager.MouseDownEvent += cameraManager_MouseDownEvent;
            mouseActorManager.MouseWheelEvent += cameraManager_MouseWheelEvent;
        }

        /// <summary>
        /// Responds to a MouseWheel event by updating the MouseActorManager based on the current modifiers pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        void cameraManager_MouseWheelEvent(object sender, MouseWheelEventArgs eventArgs)
        {
            // The event arguments are not used; the wheel binding depends only on the current
            // modifiers, the settings and the camera type.
            UpdateWheelActors();
        }

        /// <summary>
        /// Called when a MouseDownEvent occurs in the mouse actor manager.  Reads the navigation
        /// mode from the user settings to decide whether alt-shift walks the camera, then updates
        /// the active camera actors.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        void cameraManager_MouseDownEvent(object sender, MouseButtonEventArgs eventArgs)
        {
            // With no user settings the flag keeps its last value, which starts as true. It is set
            // before UpdateCameraActors so that the Alt+Shift case sees the mode in force for this
            // click.
            if (userSettings != null)
            {
                if (userSettings.ViewportNavigationMode == ViewportNavigationModes.WalkingCamera)
                {
                    Trace.WriteLine("Alt-Shift Walking camera on");
                    walkingCamera = true;
                }
                else
                {
                    Trace.WriteLine("Alt-Shift Walking camera OFF");
                    walkingCamera = false;
                }
            }

            UpdateCameraActors();
        }

        /// <summary>
        /// Updates the currently active camera actors.  Futher checks to see if the user wants to use
        /// a walking actor or a panning actor.
        /// </summary>
        private void UpdateCameraActors()
        {
            if (mouseActorManager == null)
                return;

            // Null settings compare unequal to SYLERIXCad, so without settings the camera-rotating
            // branch is used.
            var isModelRotating = userSettings?.ViewportNavigationMode == ViewportNavigationModes.SYLERIXCad;

            // Modifiers are sampled when the click happens, so pressing or releasing a key changes
            // the button bindings only on the next mouse-down.
            bool keyAlt = (Keyboard.Modifiers & ModifierKeys.Alt) != 0;
            bool keyCtrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            bool keyShift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

            // Model-rotating branch. The else-if order sets precedence: two-key pairs are tested
            // before single keys. For example, Alt+Ctrl+Shift falls into the Alt+Ctrl case, and
            // Alt+Shift never reaches the Shift-only case.
            if (isModelRotating)
            {
                if (keyAlt && keyCtrl)
                {
                    mouseActorManager.SetMouseActor(MouseButton.Left, MouseActorToken, BackgroundActors.RotateBackground);
                    mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.PolarLookAround);
                    mouseActorManager.SetMouseActor(MouseButton.Right, MouseActorToken, cameraActors.LookAt);

                    // For a spherical camera only Left and Right are cleared, which leaves
                    // PolarLookAround on Middle.
                    if (cameraManipulationManager.CurrentCamera.CameraType == CameraTypes.Spherical)
                    {
                        mouseActorManager.RemoveMouseActor(MouseButton.Left, MouseActorToken);
                        mouseActorManager.RemoveMouseActor(MouseButton.Right, MouseActorToken);
                    }
                }
                else if (keyCtrl && keyShift)
                {
                    mouseActorManager.SetMouseActor(MouseButton.Left, MouseActorToken, cameraActors.LookatAndZoomToPickedCameraActor);
                    mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.TwistAbsolute);
                    mouseActorManager.SetMouseActor(MouseButton.Right, MouseActorToken, cameraActors.LookAtObjectCenter);

                    // For Ctrl+Shift, a spherical camera ends up with no actor on any of the three
                    // buttons under this token.
                    if (cameraManipulationManager.CurrentCamera.CameraType == CameraTypes.Spherical)
                    {
                        mouseActorManager.RemoveMouseActor(MouseButton.Left, MouseActorToken);
                        mouseActorManager.RemoveMouseActor(MouseButton.Middle, MouseActorToken);
                        mouseActorManager.RemoveMouseActor(MouseButton.Right, MouseActorToken);
                    }
                }
                else if (keyAlt && keyShift)
                {
                    // Unlike the other pairs, this case has no spherical check, so Middle and
                    // Right stay bound for spherical cameras too.
                    if (walkingCamera) {
                        mouseActorManager.SetMouseActor(MouseButton.Left, MouseActorToken, cameraActors.PolarMoveAround);
                    } else {
                        mouseActorManager.RemoveMouseActor(MouseButton.Left, MouseActorToken);
                    }
                    mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.PolarLookAround);
                    mouseActorManager.SetMouseActor(MouseButton.Right, MouseActorToken, cameraActors.SetCameraFocus);
                }
                else if (keyShift)
                {
                    // The single-key cases touch only the Middle button; Left and Right keep
                    // whatever this token held from an earlier click.
                    if (cameraManipulationManager.CurrentCamera.CameraType == CameraTypes.Spherical)
                    {
                        // While PreviewProjectedImage is on, a spherical camera gets no
                        // middle-button actor for Shift; otherwise Middle flies the camera.
                        if (cameraManipulationManager.CurrentCamera.PreviewProjectedImage)
                        {
                            mouseActorManager.RemoveMouseActor(MouseButton.Middle, MouseActorToken);
                        }
                        else
                        {
                            mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.SphericalFly);
                        }
                    }
                    else
                    {
                        mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.DollyZoom);
                    }
                }
                else if (keyCtrl)
                {
                    // Same pattern as Shift: spherical cameras pan spherically unless the
                    // projected image is being previewed, and other cameras dolly-pan.
                    if (cameraManipulationManager.CurrentCamera.CameraType == CameraTypes.Spherical)
                    {
                        if (cameraManipulationManager.CurrentCamera.PreviewProjectedImage)
                        {
                            mouseActorManager.RemoveMouseActor(MouseButton.Middle, MouseActorToken);
                        }
                        else
                        {
                            mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.SphericalPan);
                        }
                    }
                    else
                    {
                        mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.DollyPan);
                    }
                }
                else if (keyAlt)
                {
                    // Alt alone twists only non-spherical cameras; spherical cameras lose the
                    // middle binding.
                    if (cameraManipulationManager.CurrentCamera.CameraType == CameraTypes.Spherical)
                    {
                        mouseActorManager.RemoveMouseActor(MouseButton.Middle, MouseActorToken);
                    }
                    else
                    {
                        mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.TwistAbsolute);
                    }
                }
                else
                {
                    // With no modifiers, Middle orbits or looks around, chosen by camera type,
                    // preview state and match-camera mode. Left and Right are cleared, so plain
                    // clicks on those buttons have no actor under this token.
                    if (cameraManipulationManager.CurrentCamera.CameraType == CameraTypes.Spherical)
                    {
                        if (cameraManipulationManager.CurrentCamera.PreviewProjectedImage)
                        {
                            mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.PolarLookAround);
                        }
                        else
                        {
                            mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.SphericalLookAround);
                        }
                    }
                    else
                    {
                        // IsMatchCameraMode selects the azimuthal rotate instead of the plain
                        // polar rotate.
                        if (cameraManipulationManager.IsMatchCameraMode)
                        {
                            mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.PolarAzimuthalRotate);
                        }
                        else
                        {
                            mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.PolarRotate);
                        }
                    }

                    mouseActorManager.RemoveMouseActor(MouseButton.Left, MouseActorToken);
                    mouseActorManager.RemoveMouseActor(MouseButton.Right, MouseActorToken);
                }
            }
            else // Camera rotating
            {
                // Camera-rotating branch, used for every other navigation mode and when settings
                // are null. It has no Shift-only or Ctrl-only case; those combinations, like no
                // modifiers at all, reach the final else and clear all three buttons.
                if (keyAlt && keyCtrl)
                {
                    mouseActorManager.SetMouseActor(MouseButton.Left, MouseActorToken, BackgroundActors.RotateBackground);
                    mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.PanMoveAround);
                    mouseActorManager.SetMouseActor(MouseButton.Right, MouseActorToken, cameraActors.LookAt);

                    // In this mode Alt+Ctrl gives a spherical camera nothing, whereas the
                    // model-rotating branch keeps Middle bound.
                    if (cameraManipulationManager.CurrentCamera.CameraType == CameraTypes.Spherical)
                    {
                        mouseActorManager.RemoveMouseActor(MouseButton.Left, MouseActorToken);
                        mouseActorManager.RemoveMouseActor(MouseButton.Middle, MouseActorToken);
                        mouseActorManager.RemoveMouseActor(MouseButton.Right, MouseActorToken);
                    }
                }
                else if (keyCtrl && keyShift)
                {
                    mouseActorManager.SetMouseActor(MouseButton.Left, MouseActorToken, cameraActors.LookatAndZoomToPickedCameraActor);
                    mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.TwistAbsolute);
                    mouseActorManager.SetMouseActor(MouseButton.Right, MouseActorToken, cameraActors.LookAtObjectCenter);

                    if (cameraManipulationManager.CurrentCamera.CameraType == CameraTypes.Spherical)
                    {
                        mouseActorManager.RemoveMouseActor(MouseButton.Left, MouseActorToken);
                        mouseActorManager.RemoveMouseActor(MouseButton.Middle, MouseActorToken);
                        mouseActorManager.RemoveMouseActor(MouseButton.Right, MouseActorToken);
                    }
                }
                else if (keyAlt && keyShift)
                {
                    // Walking mode decides Left as in the model-rotating branch, but here a
                    // spherical camera then loses Left and Right and keeps only PolarLookAround on
                    // Middle.
                    if (walkingCamera)
                    {
                        mouseActorManager.SetMouseActor(MouseButton.Left, MouseActorToken, cameraActors.PolarMoveAround);
                    }
                    else
                    {
                        mouseActorManager.RemoveMouseActor(MouseButton.Left, MouseActorToken);
                    }
                    mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.PolarLookAround);
                    mouseActorManager.SetMouseActor(MouseButton.Right, MouseActorToken, cameraActors.SetCameraFocus);

                    if (cameraManipulationManager.CurrentCamera.CameraType == CameraTypes.Spherical)
                    {
                        mouseActorManager.RemoveMouseActor(MouseButton.Left, MouseActorToken);
                        mouseActorManager.RemoveMouseActor(MouseButton.Right,MouseActorToken);
                    }
                }
                else if (keyAlt)
                {
                    // Alt alone carries the main navigation set in this mode. For example, a
                    // spherical camera that is not previewing gets look-around, pan and fly on
                    // Left, Middle and Right; while previewing, only Left looks around.
                    if (cameraManipulationManager?.CurrentCamera.CameraType == CameraTypes.Spherical)
                    {
                        if (cameraManipulationManager.CurrentCamera.PreviewProjectedImage)
                        {
                            mouseActorManager.SetMouseActor(MouseButton.Left, MouseActorToken, cameraActors.PolarLookAround);
                            mouseActorManager.RemoveMouseActor(MouseButton.Middle, MouseActorToken);
                            mouseActorManager.RemoveMouseActor(MouseButton.Right, MouseActorToken);
                        }
                        else
                        {
                            mouseActorManager.SetMouseActor(MouseButton.Left, MouseActorToken, cameraActors.SphericalLookAround);
                            mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.SphericalPan);
                            mouseActorManager.SetMouseActor(MouseButton.Right, MouseActorToken, cameraActors.SphericalFly);
                        }
                    }
                    else
                    {
                        // Non-spherical cameras rotate on Left, dolly-pan on Middle and dolly-zoom
                        // on Right.
                        if (cameraManipulationManager.IsMatchCameraMode)
                        {
                            mouseActorManager.SetMouseActor(MouseButton.Left, MouseActorToken, cameraActors.PolarAzimuthalRotate);
                        }
                        else
                        {
                            mouseActorManager.SetMouseActor(MouseButton.Left, MouseActorToken, cameraActors.PolarRotate);
                        }

                        mouseActorManager.SetMouseActor(MouseButton.Middle, MouseActorToken, cameraActors.DollyPan);
                        mouseActorManager.SetMouseActor(MouseButton.Right, MouseActorToken, cameraActors.DollyZoom);
                    }
                }
                else
                {
                    // Clearing all three buttons means that plain, Shift-only or Ctrl-only clicks
                    // drive no camera actor under this token.
                    mouseActorManager.RemoveMouseActor(MouseButton.Left, MouseActorToken);
                    mouseActorManager.RemoveMouseActor(MouseButton.Middle, MouseActorToken);
                    mouseActorManager.RemoveMouseActor(MouseButton.Right, MouseActorToken);
                }
            }
        }

        /// <summary>
        /// Rebinds the wheel on each wheel event using the same mode and modifier tests as the
        /// button bindings. A spherical check at the end overrides whichever branch ran.
        /// </summary>
        private void UpdateWheelActors()
        {
            if (mouseActorManager == null)
                return;

            var isModelRotating = userSettings?.ViewportNavigationMode == ViewportNavigationModes.SYLERIXCad;

            bool keyAlt = (Keyboard.Modifiers & ModifierKeys.Alt) != 0;
            bool keyCtrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            bool keyShift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

            // In model-rotating mode the wheel always has an actor before the spherical check.
            // Alt+Ctrl twists, Alt with or without Shift dollies with angle zoom, and anything
            // else, including Ctrl or Shift alone, uses the Solidworks-style zoom.
            if (isModelRotating)
            {
                if (keyAlt && keyCtrl)
                {
                    mouseActorManager.SetWheelActor(WheelActorToken, cameraActors.TwistAbsolute);
                }
                else if (keyAlt)
                {
                    mouseActorManager.SetWheelActor( WheelActorToken, cameraActors.DollyAndAngleZoom);
                }
                else
                {
                    mouseActorManager.SetWheelActor(WheelActorToken, cameraActors.SolidworksZoomActor);
                }
            }
            else
            {
                // All three keys are tested first, because otherwise Alt+Ctrl+Shift would be
                // caught by the Alt+Ctrl case.
                if (keyAlt && keyCtrl && keyShift)
                {
                    mouseActorManager.SetWheelActor(WheelActorToken, cameraActors.DollyWheel);
                }
                else if (keyAlt && keyCtrl)
                {
                    mouseActorManager.SetWheelActor(WheelActorToken, cameraActors.TwistAbsolute);
                }
                else if (keyAlt)
                {
                    mouseActorManager.SetWheelActor(WheelActorToken, cameraActors.DollyAndAngleZoom);
                }
                else
                {
                    // In camera-rotating mode without Alt the wheel is left unbound, for example
                    // with Ctrl or Shift alone.
                    mouseActorManager.RemoveWheelActor(WheelActorToken);
                }
            }

            // Runs after either branch, so a spherical camera never keeps a wheel actor. For
            // example, SYLERIXCad with no keys sets the Solidworks zoom, and this line removes it
            // at once.
            if (cameraManipulationManager.CurrentCamera.CameraType == CameraTypes.Spherical)
                mouseActorManager.RemoveWheelActor( WheelActorToken);
        }
    }
}
