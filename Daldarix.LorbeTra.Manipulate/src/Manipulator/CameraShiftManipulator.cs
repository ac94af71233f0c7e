/*
 * Binds pan-style camera actors at activation, choosing them by camera type. A spherical camera
 * gets SphericalPan on the left button and SphericalFly on the middle button. Any other camera,
 * including a missing manager or camera, gets DollyPan, ScreenZoom and ScreenShift on left, middle
 * and right. Deactivation removes all three button bindings.
 */
using Daldarix.Common.Interfaces.Progress;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using ManipulateResources = Daldarix.LocalizationResources.ManipulateResources.ManipulateResource;
using System.Windows.Input;


namespace Daldarix.LorbeTra.Manipulate.Manipulator {

    public class CameraShiftManipulator : MouseActorManipulator {

        /// <summary>
        /// Looked up once in the constructor; null is allowed and sends activation to the
        /// non-spherical branch.
        /// </summary>
        private readonly ICameraManipulationManager _cameraManipulationManager;

        public CameraShiftManipulator(IHierarchicalContext context) : base(context) {
            _cameraManipulationManager = context.Get<ICameraManipulationManager>();
        }

        protected override void SetMouseActors(IMouseActorManager mouseActorManager, IProgressState progressState) {
            // The right button is neither set nor removed in the spherical branch, so whatever it
            // was bound to before activation stays bound.
            if (_cameraManipulationManager?.CurrentCamera != null && _cameraManipulationManager.CurrentCamera.CameraType == Common.Base.Types.CameraTypes.Spherical) {
                mouseActorManager.SetMouseActor(MouseButton.Left, 1, CameraActors.SphericalPan);
                mouseActorManager.SetMouseActor(MouseButton.Middle, 1, CameraActors.SphericalFly);
            } else {
                mouseActorManager.SetMouseActor(MouseButton.Left, 1, CameraActors.DollyPan);
                mouseActorManager.SetMouseActor(MouseButton.Middle, 1, CameraActors.ScreenZoom);
                mouseActorManager.SetMouseActor(MouseButton.Right, 1, CameraActors.ScreenShift);
            }
        }

        protected override void UnsetMouseActors(IMouseActorManager mouseActorManager) {
            mouseActorManager.RemoveMouseActor(MouseButton.Left, 1);
            mouseActorManager.RemoveMouseActor(MouseButton.Middle, 1);
            mouseActorManager.RemoveMouseActor(MouseButton.Right, 1);
        }
    }
}
