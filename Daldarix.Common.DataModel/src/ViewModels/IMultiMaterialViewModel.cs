namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    /// <summary>
    /// View model of a selection of several materials.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IMultiMaterialViewModel : IMultiDataModelViewModel {
    }
}
