/*
 * Owns one instance of each mouse-actor manipulator, hands one out per manipulate mode and keeps
 * all of them pointed at the draw control manager's current view context. The constructor stores
 * the injected manipulators and subscribes to CurrentChanged. Once the manipulator array exists,
 * it pushes the current view context through the CurrentViewContext setter. Each later
 * CurrentChanged event repeats that push. AcquireManipulator only selects a stored instance and
 * does not activate it.
 */
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System;

namespace Daldarix.LorbeTra.Manipulate.Manipulator {
    public class MouseActorManipulatorManager : IMouseActorManipulatorManager {

        /// <summary>
        /// Kept so the change handler can reread CurrentViewContext each time the current draw
        /// control changes.
        /// </summary>
        private readonly IDrawControlManager drawControlManager;

        // camera manipulator.
        private readonly CameraShiftManipulator cameraShiftManipulator;
        private readonly CameraPolarManipulator cameraPolarManipulator;
        private readonly CameraZoomManipulator cameraZoomManipulator;
        private readonly CameraTwistManipulator cameraTwistManipulator;
        private readonly CameraLookAtManipulator cameraLookAtManipulator;
        private readonly PaintBucketManipulator paintBucketManipulator;
        private readonly PartSplittingManipulator partSplittingManipulator;

        /// <summary>
        /// Every manipulator that must follow the current view context. A manipulator added to the
        /// constructor must also be added here, or it keeps a stale context.
        /// </summary>
        private readonly MouseActorManipulator[] AllManipulators;

        /// <summary>
        /// Last context pushed to the manipulators; the property below is write-only, so this field
        /// is the only readable copy.
        /// </summary>
        IViewBaseContext currentViewContext;

        IViewBaseContext CurrentViewContext {
            // Storing and broadcasting happen in one setter, so after any set the field and every
            // manipulator's CurrentViewContext hold the same value.
            set {
                currentViewContext = value;
                foreach (MouseActorManipulator ma in AllManipulators) {
                    ma.CurrentViewContext = this.currentViewContext;
                }
            }
        }

        public MouseActorManipulatorManager(IDrawControlManager drawControlManager,
            CameraShiftManipulator cameraShiftManipulator, 
            CameraPolarManipulator cameraPolarManipulator,
            CameraZoomManipulator cameraZoomManipulator,
            CameraTwistManipulator cameraTwistManipulator,
            CameraLookAtManipulator cameraLookAtManipulator, 
            PaintBucketManipulator paintBucketManipulator,
            PartSplittingManipulator partSplittingManipulator
            ) {
            this.drawControlManager = drawControlManager;
            this.partSplittingManipulator = partSplittingManipulator;
            this.cameraShiftManipulator = cameraShiftManipulator;
            this.cameraPolarManipulator = cameraPolarManipulator;
            this.cameraZoomManipulator = cameraZoomManipulator;
            this.cameraTwistManipulator = cameraTwistManipulator;
            this.cameraLookAtManipulator = cameraLookAtManipulator;
            this.paintBucketManipulator = paintBucketManipulator;
            
            drawControlManager.CurrentChanged += drawControlManager_CurrentChanged;

            // initialize after properties, etc. are initialized.
            currentViewContext = drawControlManager.CurrentViewContext;
            // This assigns the backing field; the manipulators receive it through the
            // CurrentViewContext setter once AllManipulators is built.
            AllManipulators = new MouseActorManipulator[]
                {
                    cameraShiftManipulator,
                    cameraPolarManipulator,
                    cameraZoomManipulator,
                    cameraTwistManipulator,
                    cameraLookAtManipulator,
                    
                    paintBucketManipulator,
                    
                    partSplittingManipulator
                }; 
            // Self-assignment that exists only to run the setter; AllManipulators must already be
            // non-null here because the setter iterates over it.
            CurrentViewContext = currentViewContext;
        }

        /// <summary>
        /// Returns the shared stored instance, so repeated calls for one mode give the same object.
        /// Any mode that falls to the default branch returns null, so the caller must check for it.
        /// </summary>
        public Manipulator AcquireManipulator(ManipulateModes manipulateMode) {
            Manipulator selectedManipulator = null;
            switch (manipulateMode) {
                case ManipulateModes.ShiftCamera:
                    selectedManipulator = cameraShiftManipulator;
                    break;
                case ManipulateModes.PolarCamera:
                    selectedManipulator = cameraPolarManipulator;
                    break;
                case ManipulateModes.ZoomCamera:
                    selectedManipulator = cameraZoomManipulator;
                    break;
                case ManipulateModes.TwistCamera:
                    selectedManipulator = cameraTwistManipulator;
                    break;
                case ManipulateModes.LookAtCamera:
                    selectedManipulator = cameraLookAtManipulator;
                    break;
                case ManipulateModes.PartSplitting:
                    selectedManipulator = partSplittingManipulator;
                    break;

                default:
                    selectedManipulator =  null;
                    break;
            }

            return selectedManipulator;
        }

        /// <summary>
        /// Rereads the context from the draw control manager rather than from the event arguments,
        /// then rebroadcasts it to every manipulator.
        /// </summary>
        private void drawControlManager_CurrentChanged(object sender, EventArgs eventArgs) {
            CurrentViewContext = drawControlManager.CurrentViewContext;
        }
    }
}
