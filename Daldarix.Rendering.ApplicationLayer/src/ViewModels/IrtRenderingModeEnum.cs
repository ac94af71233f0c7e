namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    using System.Reflection;

    /// <summary>
    /// How the interactive renderer refines the view: continuously, or only between edits.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum IrtRenderingModeEnum
    {
        Continuous,
        Intermittent
    }
}
