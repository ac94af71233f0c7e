namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    /// <summary>
    /// View model of a selection of several cameras.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IMultiCameraViewModel : IMultiDataModelViewModel {
    }
}
