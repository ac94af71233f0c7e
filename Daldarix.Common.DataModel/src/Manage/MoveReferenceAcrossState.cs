/*
 * Records, as an IUndoRedoState, the data model that serves as drop target; it is passed in on
 * construction and can be reassigned later.
 */
namespace Daldarix.Common.DataModel.Manage
{
    using Daldarix.Common.DataModel.DataModels;

    public class MoveReferenceAcrossState : IUndoRedoState
    {
        #region Constructors and Destructors

        public MoveReferenceAcrossState(IBaseDataModel dropTarget)
        {
            this.DropTarget = dropTarget;
        }

        #endregion

        #region Public Properties

        public IBaseDataModel DropTarget { get; set; }

        #endregion
    }
}
