namespace Daldarix.Rendering.ApplicationLayer.Interfaces
{
    using System.Reflection;

    /// <summary>
    /// View model of a configuration.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IConfigurationViewModel
    {
    }
}
