namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    /// <summary>
    /// View model of a selection of several parts.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IMultiPartViewModel : IMultiDataModelViewModel {
    }
}
