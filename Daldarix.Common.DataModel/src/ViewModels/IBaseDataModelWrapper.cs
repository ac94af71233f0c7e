namespace Daldarix.Common.DataModel.ViewModels {
    using Daldarix.Common.DataModel.DataModels;

    /// <summary>
    /// Anything that stands for one data model node, such as a tree or palette view model.
    /// </summary>
    public interface IBaseDataModelWrapper {
        IBaseDataModel BaseDataModel { get; }
    }
}
