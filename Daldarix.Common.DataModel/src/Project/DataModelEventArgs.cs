using Daldarix.Common.Base;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// Notice about a single data model as a whole, with the change type defaulting to NotApplicable.
    /// </summary>
    public class DataModelEventArgs : BaseChangeEventArgs
    {
        public IBaseDataModel DataModel { get; private set; }

        public DataModelEventArgs(IBaseDataModel dataModel, ChangeType changeType = ChangeType.NotApplicable)
            : base(changeType)
        {
            DataModel = dataModel;
        }
    }
}
