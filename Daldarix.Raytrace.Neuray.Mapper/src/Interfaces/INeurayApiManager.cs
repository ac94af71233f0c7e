namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Chooses, starts and shuts down the renderer api.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface INeurayApiManager : INeurayProvider
    {
        bool EnableStellar { get; set; }

        new bool EnableProRender { get; set; }

        /// <summary>
        /// Starts the chosen renderer on the devices of the configuration, or, when one is given, Iray for the
        /// MDL materials.
        /// </summary>
        void InitializeNeuray(INeurayDeviceConfiguration deviceConfig, bool allowAdminWebsite, bool gpuDetectionEnabled, INeurayApi irayForMdl = null);

        void ShutdownNeuray(bool dispose = true);
    }
}
