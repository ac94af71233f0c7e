namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    using Daldarix.Common.Interfaces.Raytrace;
    using Daldarix.Raytrace.Stellar.Adapter.Api;

    /// <summary>
    /// Provides a method for initializing the concrete renderer apis that our Bridge (MappingAPI)
    /// is meant to bridge the DataModel to, and a method to query for such renderer apis instances.
    /// 
    /// The renderer provider provides access to the renderer specifically,
    /// but no methods.
    /// 
    /// This allows us to extract some of the conditional initialization code that goes 
    /// in with configuration.
    /// Initially this is to support Function Configuration but, Studio and Distiller also need access 
    /// to the RendererApi
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IRendererApiManager : IRendererApiProvider
    {
        /// <summary>
        /// Initializes the RendererApi implementation for the given app(default config)
        /// </summary>
        /// <param name="allowAdminWebsite">so called Admin Site we want to expose for hostname mapping, turn off for webfarm
        /// At the renderer application level to start up the rendering component.</param>
        void InitializeRenderer(bool allowAdminWebsite);

        /// <summary>
        /// Initializes the RendererApi implementation for the given app(custom config)
        /// </summary>
        /// <param name="deviceConfig">An IRENDERER-able implementation of IRenderStudioConfiguration,
        /// We had a major problem with inheritance+cast with certain configurations
        /// I turned whatever the IRenderStudioConfiguration thing was into an interface
        /// this seems to work.</param>
        /// <param name="allowAdminWebsite">so called Admin Site we want to expose for hostname mapping, turn off for webfarm
        /// At the renderer application level to start up the rendering component.</param>
        /// <param name="gpuDetectionEnabled">true to enable GPU detection, false to disable it</param>
        /// <param name="stellarForMdl">provide it with an alternative stellar for MDL brick evaluation</param>
        void InitializeRenderer(IRenderDeviceConfiguration deviceConfig, bool allowAdminWebsite, bool gpuDetectionEnabled, IStellarApi stellarForMdl = null);

        /// <summary>
        /// Shutdown and releases the resources for the current renderer in use.
        /// </summary>
        /// <param name="dispose">Whether or not to call dispose on the renderer api</param>
        void ShutdownRenderer(bool dispose = true);
    }
}
