namespace Daldarix.Common.Interfaces
{
    /// <summary>
    /// Base interface for all miscellaneous plugin manager classes
    /// </summary>
    /// <typeparam name="T">The class implemented by the plugin</typeparam>
    public interface IMiscPluginManager<out T>
    {
        /// <summary>
        /// Gets whether the plugin is available.
        /// </summary>
        bool IsPluginAvailable { get; }

        /// <summary>
        /// Gets an instance of the plugin.
        /// </summary>
        T Plugin { get; }
    }
}
