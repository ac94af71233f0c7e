/*
 * Binds twist actors to the left and right mouse buttons on activation for non-spherical cameras,
 * and removes both bindings again on deactivation; the middle button and the wheel are never
 * touched.
 */
using Daldarix.Common.Interfaces.Progress;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using ManipulateResources = Daldarix.LocalizationResources.ManipulateResources.ManipulateResource;
using System.Windows.Input;

namespace Daldarix.LorbeTra.Manipulate.Manipulator {
    public class CameraTwistManipulator : MouseActorManipulator {

        /// <summary>
        /// Read once from the context; a null manager or camera counts as non-spherical.
        /// </summary>
        private readonly ICameraManipulationManager _cameraManipulationManager;

        public CameraTwistManipulator(IHierarchicalContext context) : base(context) {
            _cameraManipulationManager = context.Get<ICameraManipulationManager>();
        }

        protected override void SetMouseActors(IMouseActorManager mouseActorManager, IProgressState progressState) {
            // Spherical cameras get no twist at all: both buttons are cleared at activation
            // instead of bound, and the later unset call removes them again.
            if (_cameraManipulationManager?.CurrentCamera != null && _cameraManipulationManager.CurrentCamera.CameraType == Common.Base.Types.CameraTypes.Spherical) {
                mouseActorManager.RemoveMouseActor(MouseButton.Left, 1);
                mouseActorManager.RemoveMouseActor(MouseButton.Right, 1);
            } else {
                mouseActorManager.SetMouseActor(MouseButton.Left, 1, CameraActors.TwistRotationally);
                mouseActorManager.SetMouseActor(MouseButton.Right, 1, CameraActors.TwistAbsolute);
            }
        }

        protected override void UnsetMouseActors(IMouseActorManager mouseActorManager) {
            mouseActorManager.RemoveMouseActor(MouseButton.Left, 1);
            mouseActorManager.RemoveMouseActor(MouseButton.Right, 1);
        }
    }
}
