namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    using Daldarix.Common.AppFramework.Modes;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.ObjectPanarchy.Panarchy;
    using Daldarix.LorbeTra.Drawing.Interfaces;
    using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

    /// <summary>
    /// Moves and rotates a spherical (360 degree, mono or stereo) camera. The aim-and-rotate
    /// manipulator leaves such cameras out, as they have no aim to keep.
    /// </summary>
    public class SteroMoveAndRotateManipulator : MoveAndRotateManipulator
    {
        public SteroMoveAndRotateManipulator(
            IHierarchicalContext context,
            IManipulatorDrawingToolkit manipulatorDrawingToolkit,
            ITransformMath transformMath,
            IDrawingManager drawingManager,
            IProgressManager progressManager,
            IProjectDrawingManager projectDrawingManager,
            IManipulateMode manipulateMode)
            : base(context, manipulatorDrawingToolkit, transformMath, drawingManager, progressManager, projectDrawingManager, manipulateMode)
        {
        }

        /// <summary>
        /// Only spherical cameras that can be moved and rotated are editable here.
        /// </summary>
        public override bool CanManipulatorEdit(IBaseDataModel dataModel)
        {
            return (dataModel as ICameraDataModel)?.CameraType == CameraTypes.Spherical && base.CanManipulatorEdit(dataModel);
        }
    }
}
