/*
 * Declares the shared contract for editing data models. It sets a named property and adds,
 * inserts, removes or reorders references held under a referrer's named property. It can also move
 * a reference across to another referrer.
 */
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Manage
{
    public interface IChanger
    {
        void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue);
        void AddReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference);
        void InsertReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference, int index);
        void RemoveReference(IBaseDataModel referrer, string propertyName, int index);
        void RemoveReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference);
        /// <summary>
        /// reorderType places the moved reference relative to dropTarget, using a ReorderType value
        /// such as Above, Before or Inside.
        /// </summary>
        void MoveReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference, IBaseDataModel dropTarget, ReorderType reorderType);

        void MoveReferenceAcross(IBaseDataModel destinationReferrer, IBaseDataModel sourceReferrer, string propertyName,
            IBaseDataModel referentToBeMoved);

        /// <summary>
        /// The helper returned here is what EndCompositeCommand takes back, so the two calls
        /// bracket the edits grouped into one composite command.
        /// </summary>
        ICompositeCommandHelper BeginCompositeCommand();
        void EndCompositeCommand(ICompositeCommandHelper compositeCommandHelper);
        bool UseExactMatrixCompare();
    }
}
