/*
 * Carries a notice that one data model no longer references another through a named property. Its
 * fields mirror the reference-added notice: referrer, referent, property name, index and
 * data-reference flag are kept as given, and the change type defaults to NotApplicable.
 */
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Project
{
    public class ReferenceRemovedEventArgs : BaseChangeEventArgs
    {
        public IBaseDataModel Referrer { get; private set; }
        public IBaseDataModel Referent { get; private set; }
        public string PropertyName { get; private set; }
        public int Index { get; private set; }
        public bool IsDataReference { get; private set; }

        public ReferenceRemovedEventArgs(IBaseDataModel referrer, IBaseDataModel referent, string propertyName,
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
