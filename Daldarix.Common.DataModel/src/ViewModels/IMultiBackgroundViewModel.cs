namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    /// <summary>
    /// View model of a selection of several backgrounds.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IMultiBackgroundViewModel : IMultiDataModelViewModel {
    }
}
