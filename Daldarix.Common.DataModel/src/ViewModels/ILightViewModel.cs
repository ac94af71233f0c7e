namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    /// <summary>
    /// View model of a light.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ILightViewModel {
    }
}
