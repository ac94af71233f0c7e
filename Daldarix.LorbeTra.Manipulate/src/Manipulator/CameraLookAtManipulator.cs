/*
 * Binds the LookAt, DollyPan and LookAtObjectCenter camera actors to the left, middle and right
 * mouse buttons when the base class activates this manipulator, and removes those three bindings
 * again on deactivation.
 */
using Daldarix.Common.Interfaces.Progress;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using ManipulateResources = Daldarix.LocalizationResources.ManipulateResources.ManipulateResource;
using System.Windows.Input;

namespace Daldarix.LorbeTra.Manipulate.Manipulator {
    public class CameraLookAtManipulator : MouseActorManipulator {

        public CameraLookAtManipulator(IHierarchicalContext context) : base(context) {
        }

        /// <summary>
        /// No camera state is consulted, so the bindings are the same for every camera type.
        /// </summary>
        protected override void SetMouseActors(IMouseActorManager mouseActorManager, IProgressState progressState) {
            mouseActorManager.SetMouseActor(MouseButton.Left, 1, CameraActors.LookAt);
            mouseActorManager.SetMouseActor(MouseButton.Middle, 1, CameraActors.DollyPan);
            mouseActorManager.SetMouseActor(MouseButton.Right, 1, CameraActors.LookAtObjectCenter);
            
        }

        /// <summary>
        /// Clears only the three button bindings made above; this manipulator neither sets nor
        /// removes a wheel binding.
        /// </summary>
        protected override void UnsetMouseActors(IMouseActorManager mouseActorManager) {
            mouseActorManager.RemoveMouseActor(MouseButton.Left, 1);
            mouseActorManager.RemoveMouseActor(MouseButton.Middle, 1);
            mouseActorManager.RemoveMouseActor(MouseButton.Right, 1);
            
        }
    }
}
