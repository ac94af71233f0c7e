/*
 * An immutable pair holding a child data model and an insert target, both set once by the
 * constructor.
 */
namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    public class ListUndoHistoryData
    {
        public IBaseDataModel Child { get; }
        public IBaseDataModel InsertTarget { get; }

        public ListUndoHistoryData(IBaseDataModel child, IBaseDataModel insertTarget)
        {
            Child = child;
            InsertTarget = insertTarget;
        }
    }
}
