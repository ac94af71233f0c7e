/*
 * Holds the drop-target data model for the undo/redo system as an IUndoRedoState; the constructor
 * stores it and the public setter can replace it.
 */
namespace Daldarix.Common.DataModel.Manage
{
    using Daldarix.Common.DataModel.DataModels;

    public class MoveReferenceState : IUndoRedoState
    {
        #region Constructors and Destructors

        public MoveReferenceState(IBaseDataModel dropTarget)
        {
            this.DropTarget = dropTarget;
        }

        #endregion

        #region Public Properties

        public IBaseDataModel DropTarget { get; set; }

        #endregion
    }
}
