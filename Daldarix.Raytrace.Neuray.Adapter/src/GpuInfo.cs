/*
 * Forwards GPU initialization, SLI status and driver version queries straight to native calls,
 * with no caching or exception handling.
 */
using Daldarix.Common.Base.Diagnostics;


namespace Daldarix.Raytrace.Neuray.Adapter
{
    public class GpuInfo : IGpuInfo
    {
        public NvAPI_Status Initialize()
        {
            return NativeMethods.GpuInfo_Initialize();
        }

        public bool SLIEnabled => NativeMethods.GpuInfo_SLIEnabled();

        public long DrvVersion => NativeMethods.GpuInfo_DrvVersion();
    }
}
