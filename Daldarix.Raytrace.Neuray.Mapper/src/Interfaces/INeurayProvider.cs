namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Provides the started renderer api.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface INeurayProvider
    {
        /// <summary>
        /// Gets a value indicating whether the renderer was started.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Gets the chosen renderer.
        /// </summary>
        INeurayApi Neuray { get; }

        /// <summary>
        /// Gets Iray, which serves the MDL materials beside another renderer.
        /// </summary>
        INeurayApi IRayApi { get; }

        /// <summary>
        /// Gets a value indicating whether ProRender is the chosen renderer.
        /// </summary>
        bool EnableProRender { get; }
    }
}
