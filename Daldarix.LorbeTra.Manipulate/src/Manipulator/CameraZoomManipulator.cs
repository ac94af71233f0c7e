/*
 * Binds zoom actors by camera type on activation. A spherical camera gets SphericalFly on the left
 * button and nothing on the right; any other camera gets DollyZoom on the left and AngleZoom on
 * the right. Deactivation clears both buttons and leaves the middle button and the wheel alone.
 */
using Daldarix.Common.Interfaces.Progress;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using ManipulateResources = Daldarix.LocalizationResources.ManipulateResources.ManipulateResource;
using System.Windows.Input;

namespace Daldarix.LorbeTra.Manipulate.Manipulator {

    public class CameraZoomManipulator : MouseActorManipulator {

        /// <summary>
        /// Fetched once at construction; a null value skips the spherical check.
        /// </summary>
        private readonly ICameraManipulationManager _cameraManipulationManager;

        public CameraZoomManipulator(IHierarchicalContext context) : base(context) {
            _cameraManipulationManager = context.Get<ICameraManipulationManager>();
        }

        protected override void SetMouseActors(IMouseActorManager mouseActorManager, IProgressState progressState) {
            if (_cameraManipulationManager?.CurrentCamera != null && _cameraManipulationManager.CurrentCamera.CameraType == Common.Base.Types.CameraTypes.Spherical) {
                mouseActorManager.SetMouseActor(MouseButton.Left, 1, CameraActors.SphericalFly);
                // Removed rather than left alone, so no right-button zoom stays bound while a
                // spherical camera is current.
                mouseActorManager.RemoveMouseActor(MouseButton.Right, 1);
            } else {
                mouseActorManager.SetMouseActor(MouseButton.Left, 1, CameraActors.DollyZoom);
                mouseActorManager.SetMouseActor(MouseButton.Right, 1, CameraActors.AngleZoom);
            }

            
        }

        protected override void UnsetMouseActors(IMouseActorManager mouseActorManager) {
            mouseActorManager.RemoveMouseActor(MouseButton.Left, 1);
            mouseActorManager.RemoveMouseActor(MouseButton.Right, 1);
        }
    }
}
