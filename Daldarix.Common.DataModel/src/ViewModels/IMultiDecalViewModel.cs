namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    /// <summary>
    /// View model of a selection of several decals.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IMultiDecalViewModel : IMultiDataModelViewModel {
    }
}
