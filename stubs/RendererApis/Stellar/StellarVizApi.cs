// Stand-in for the Stellar renderer adapter (Daldarix.Raytrace.Stellar.Adapter.Api.StellarVizApi), which is not rebuilt: see StandInRendererApi.
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.System;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Raytrace.RendererApis.Scene;

namespace Daldarix.Raytrace.Stellar.Adapter.Api
{
    public class StellarVizApi : StandInRendererApi, IStellarApi
    {
        public StellarVizApi(ISystemInfo systemInfo, IUserSettings userSettings, IDeviceManager deviceManager)
            : base("Stellar", systemInfo)
        {
        }
    }
}
