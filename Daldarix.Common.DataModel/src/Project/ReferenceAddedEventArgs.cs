/*
 * Carries a notice that one data model now references another through a named property. The
 * referrer, referent, property name, index and data-reference flag are stored exactly as passed,
 * and the change type falls back to NotApplicable when omitted. Every value is fixed at
 * construction.
 */
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Project
{
    public class ReferenceAddedEventArgs : BaseChangeEventArgs
    {
        public IBaseDataModel Referrer { get; private set; }
        public IBaseDataModel Referent { get; private set; }
        public string PropertyName { get; private set; }
        public int Index { get; private set; }
        public bool IsDataReference { get; private set; }

        public ReferenceAddedEventArgs(IBaseDataModel referrer, IBaseDataModel referent, string propertyName,
            int index, bool isDataRef, ChangeType changeType = ChangeType.NotApplicable)
            : base(changeType)
        {
            Referrer = referrer;
            Referent = referent;
            PropertyName = propertyName;
            Index = index;
            IsDataReference = isDataRef;
        }
    }
}
