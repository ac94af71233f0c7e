namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    /// <summary>
    /// View model of a background plate.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IBackgroundPlateViewModel {
    }
}
