namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    using Daldarix.Common.Project.Base;

    /// <summary>
    /// View model of a background (environment).
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IBackgroundViewModel {
        BackgroundMode BackgroundMode { get; }
    }
}
