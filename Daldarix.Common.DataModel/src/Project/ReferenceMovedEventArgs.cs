/*
 * Carries a same-referrer reorder as read-only values set once in the constructor; unlike the
 * cross-referrer notice it holds a single Referrer, plus the DropTarget and ReorderType that say
 * where the moved referent lands.
 */
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;

namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// Notice that a link was reordered within the same referrer's PropertyName, placed relative to
    /// DropTarget according to ReorderType.
    /// </summary>
    public class ReferenceMovedEventArgs : BaseChangeEventArgs
    {
        public IBaseDataModel Referrer { get; private set; }
        public IBaseDataModel Referent { get; private set; }
        public string PropertyName { get; private set; }
        public IBaseDataModel DropTarget { get; private set; }
        public bool IsDataReference { get; private set; }
        public ReorderType ReorderType { get; private set; }

        /// <summary>
        /// The change type is the only optional argument and defaults to NotApplicable; no argument
        /// is checked, so a null DropTarget or Referent is stored as given.
        /// </summary>
        public ReferenceMovedEventArgs(IBaseDataModel referrer, IBaseDataModel referent, string propertyName,
            IBaseDataModel dropTarget, bool isDataReference, ReorderType reorderType,
            ChangeType changeType = ChangeType.NotApplicable)
            : base(changeType)
        {
            Referrer = referrer;
            Referent = referent;
            PropertyName = propertyName;
            DropTarget = dropTarget;
            IsDataReference = isDataReference;
            ReorderType = reorderType;
        }
    }
}
