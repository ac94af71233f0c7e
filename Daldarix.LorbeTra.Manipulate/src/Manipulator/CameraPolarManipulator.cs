/*
 * Chooses mouse and wheel bindings from the current camera's state each time the manipulator is
 * activated. A spherical camera gets one of two setups, and both remove its wheel actor. While its
 * projected image is previewed, it gets only a left-button PolarLookAround actor. Otherwise it
 * gets look-around, pan and fly actors on the three buttons. Any other camera, and also a missing
 * manager or camera, gets a left-button rotation chosen by match-camera mode, plus shared dolly
 * pan, dolly zoom and wheel zoom actors. Deactivation clears all three buttons and the wheel.
 */
using Daldarix.Common.Interfaces.Progress;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using ManipulateResources = Daldarix.LocalizationResources.ManipulateResources.ManipulateResource;
using System.Windows.Input;

namespace Daldarix.LorbeTra.Manipulate.Manipulator {
    public class CameraPolarManipulator : MouseActorManipulator {

        /// <summary>
        /// Read once in the constructor and may be null; every use goes through ?., so a null
        /// manager ends in the PolarRotate branch.
        /// </summary>
        private readonly ICameraManipulationManager _cameraManipulationManager;

        public CameraPolarManipulator(IHierarchicalContext context) : base(context) {
            _cameraManipulationManager = context.Get<ICameraManipulationManager>();
        }

        protected override void SetMouseActors(IMouseActorManager mouseActorManager, IProgressState progressState) {
            if (_cameraManipulationManager?.CurrentCamera != null && _cameraManipulationManager.CurrentCamera.CameraType == Common.Base.Types.CameraTypes.Spherical) {
                if (_cameraManipulationManager.CurrentCamera.PreviewProjectedImage) {
                    mouseActorManager.SetMouseActor(MouseButton.Left, 1, CameraActors.PolarLookAround);
                    mouseActorManager.RemoveMouseActor(MouseButton.Middle, 1);
                    mouseActorManager.RemoveMouseActor(MouseButton.Right, 1);
                } else {
                    mouseActorManager.SetMouseActor(MouseButton.Left, 1, CameraActors.SphericalLookAround);
                    mouseActorManager.SetMouseActor(MouseButton.Middle, 1, CameraActors.SphericalPan);
                    mouseActorManager.SetMouseActor(MouseButton.Right, 1, CameraActors.SphericalFly);
                }
                mouseActorManager.RemoveWheelActor(1); // remove mouse wheel.
                return;
            } else if (_cameraManipulationManager?.IsMatchCameraMode == true) {
                mouseActorManager.SetMouseActor(MouseButton.Left, 1, CameraActors.PolarAzimuthalRotate);
            } else {
                mouseActorManager.SetMouseActor(MouseButton.Left, 1, CameraActors.PolarRotate);
            }

            // Reached from both non-spherical branches; the spherical path returned above, so it
            // keeps its own middle, right and wheel state.
            mouseActorManager.SetMouseActor(MouseButton.Middle, 1, CameraActors.DollyPan);
            mouseActorManager.SetMouseActor(MouseButton.Right, 1, CameraActors.DollyZoom);
            
            mouseActorManager.SetWheelActor(1, CameraActors.DollyAndAngleZoom);

        }

        protected override void UnsetMouseActors(IMouseActorManager mouseActorManager) {
            mouseActorManager.RemoveMouseActor(MouseButton.Left, 1);
            mouseActorManager.RemoveMouseActor(MouseButton.Middle, 1);
            mouseActorManager.RemoveMouseActor(MouseButton.Right, 1);
            mouseActorManager.RemoveWheelActor(1);
        }
    }
}
