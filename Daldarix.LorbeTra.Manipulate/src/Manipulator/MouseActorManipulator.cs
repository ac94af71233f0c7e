/*
 * Base for manipulators whose whole effect is binding camera actors to mouse buttons. On
 * activation it sets Active and, when the context provides an IMouseActorManager, lets the
 * subclass bind its actors inside a UI progress job. On deactivation it clears Active and lets the
 * subclass unbind them. The editing and picking hooks do nothing.
 */
using Daldarix.Common.Interfaces.Progress;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using ManipulateResources = Daldarix.LocalizationResources.ManipulateResources.ManipulateResource;

namespace Daldarix.LorbeTra.Manipulate.Manipulator {
    public abstract class MouseActorManipulator : Manipulator {
        /// <summary>
        /// Resolved once from the context in the constructor and only read afterwards.
        /// </summary>
        private readonly CameraActors _cameraActors;

        protected IProgressManager ProgressManager { get; }

        public CameraActors CameraActors => _cameraActors;

        protected MouseActorManipulator(IHierarchicalContext context) : base(context) {
            ProgressManager = context.Get<IProgressManager>();
            _cameraActors = context.Get<CameraActors>();
        }

        /// <summary>
        /// Active is set even when no actor manager service exists; in that case nothing is bound.
        /// </summary>
        public override void OnActivate() {
            Active = true;
            var mouseActorManager = Context.GetService<IMouseActorManager>();
            if (mouseActorManager != null) {
                // The using block disposes the progress job as soon as SetMouseActors returns or
                // throws.
                using (var progressState = ProgressManager.CreateJob(ManipulateResources.MouseActorManipulator_Activating_Manipulators_ProgressState, ProgressCategories.UI)) {
                    SetMouseActors(mouseActorManager, progressState);
                }
            }
        }

        public override void OnDeactivate() {
            Active = false;
            var mouseActorManager = Context.GetService<IMouseActorManager>();
            if (mouseActorManager != null) {
                UnsetMouseActors(mouseActorManager);
            }
        }

        public override void OnBeginEdit() {
        }

        public override void OnCommitEdit() {
        }

        public override void OnCancelEdit() {
        }

        /// <summary>
        /// Returns false, and so does IsEditingOrCommittingChanges, so callers see no need for
        /// picking and no pending edit.
        /// </summary>
        public override bool RequiresPicking() {
            return false;
        }

        public override bool IsEditingOrCommittingChanges() {
            return false;
        }

        protected abstract void SetMouseActors(IMouseActorManager mouseActorManager, IProgressState progressState);
        protected abstract void UnsetMouseActors(IMouseActorManager mouseActorManager);
    }
}
