using Daldarix.VizBoost.Common.Config;

namespace Daldarix.VizBoost.Common.Interfaces
{
    /// <summary>
    /// The Iray Bridge server of the VizBoost service, configured from Settings.Default.
    /// </summary>
    public interface IBoostIrayAdapter
    {
        bool IsRunning { get; }

        void Initialize();

        void Shutdown();

        /// <summary>
        /// Restarts the server so that changed settings take effect.
        /// </summary>
        void RefreshConfig();

        BoostIrayStatus GetCurrentStatus();
    }
}
