namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    using System.Reflection;

    using Daldarix.Common.DataModel.ViewModels;

    /// <summary>
    /// View model of a vee pattern's settings.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IVeePatternDataVm : IPatternDataVm
    {
    }
}
