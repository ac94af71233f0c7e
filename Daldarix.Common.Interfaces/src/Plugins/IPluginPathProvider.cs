namespace Daldarix.Common.Interfaces.Plugins
{
    using global::System.Reflection;

    /// <summary>
    /// Tells you where plugins of different types are stored
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IPluginPathProvider
    {
        /// <summary>
        /// Folders where plugins are stored.
        /// </summary>
        string PluginPath { get; }
        /// <summary>
        /// Folder for platform connector plugins.
        /// </summary>
        string PlatformConnectorPluginPath { get; }
    }
}
