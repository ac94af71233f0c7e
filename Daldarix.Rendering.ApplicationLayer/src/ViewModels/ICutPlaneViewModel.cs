namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    using System.Reflection;

    /// <summary>
    /// View model of a cut plane.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ICutPlaneViewModel
    {
    }
}
