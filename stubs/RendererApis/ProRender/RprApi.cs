// Stand-in for the ProRender renderer adapter (LANLETRA.ProRender.Adapter.RprApi), which is not rebuilt: see StandInRendererApi.
using Daldarix.Common.Base.Diagnostics;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Raytrace.RendererApis.Scene;

namespace LANLETRA.ProRender.Adapter
{
    public class RprApi : StandInRendererApi, IRprApi
    {
        private RprApi(string name, ISystemInfo systemInfo)
            : base(name, systemInfo)
        {
        }

        /// <summary>
        /// The hybrid ProRender engine.
        /// </summary>
        public static RprApi HybridPro(IDeviceManager deviceManager, ISystemInfo systemInfo) => new RprApi("HybridPro", systemInfo);
    }
}
