/*
 * Carries a notice that a named property of one data model changed, holding the model, the
 * property name and a change type that falls back to NotApplicable when omitted.
 */
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Project
{
    public class DataModelPropertyChangedEventArgs : BaseChangeEventArgs
    {
        public IBaseDataModel DataModel { get; private set; }
        public string PropertyName { get; private set; }

        public DataModelPropertyChangedEventArgs(IBaseDataModel dataModel, string propertyName,
            ChangeType changeType = ChangeType.NotApplicable)
            : base(changeType)
        {
            DataModel = dataModel;
            PropertyName = propertyName;
        }
    }
}
