namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    using System;
    using System.Collections.Generic;
    using Daldarix.Common.Interfaces.Raytrace;
    using Daldarix.Raytrace.Stellar.Adapter.Api;

    /// <summary>
    /// Provides access to the renderer to allow external subscription to it's events / properties
    /// and ability to abstract the Renderer for it's initial instantiation and shutdown.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IRendererApiProvider
    {
        /// <summary>
        /// Returns true if the renderer is initialized
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Use proRender as the renderer, if available
        /// </summary>
        bool EnableProRender { get; set; }

        /// <summary>
        /// Use Stellar as the renderer, if available
        /// </summary>
        bool EnableStellar { get; set; }

        /// <summary>
        /// Provides the previously initialized IRendererApi implementation.
        /// </summary>
        IRendererApi RendererApi { get; }

        /// <summary>
        /// Provides the previously initialized IRendererApi implementations.
        /// </summary>
        IEnumerable<IRendererApi> AllRendererApis { get; }

        /// <summary>
        /// Provides the stellar viz Api, which is a separated, kind of wrap of the StellarApi we are already using.
        /// </summary>
        IStellarApi StellarVizApi { get; }

        /// <summary>
        /// An event to alert subscribers that a new renderer has been initialized.
        /// </summary>
        event EventHandler RendererInitialized;
    }
}
