namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    /// <summary>
    /// View model of a decal.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDecalViewModel {
    }
}
