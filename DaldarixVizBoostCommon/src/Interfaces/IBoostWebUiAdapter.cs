using Daldarix.Common.Interfaces.Licensing;

namespace Daldarix.VizBoost.Common.Interfaces
{
    /// <summary>
    /// The web UI of the VizBoost service: settings, status and licence activation over HTTP.
    /// </summary>
    public interface IBoostWebUiAdapter
    {
        void Initialize(IBoostIrayAdapter irayAdapter, ISylerixLicenseController licenseController);

        void Shutdown();
    }
}
