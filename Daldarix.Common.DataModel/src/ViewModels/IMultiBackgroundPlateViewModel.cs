namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    /// <summary>
    /// View model of a selection of several background plates.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IMultiBackgroundPlateViewModel : IMultiDataModelViewModel {
    }
}
