/*
 * Picks a recommended viewport resolution from CUDA device and processor counts: 640x360 without a
 * valid device, 1920x1080 only for exactly two devices with four or more processors, otherwise
 * 960x540.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Rendering.ApplicationLayer
{
    public static class ViewportResolutionSelector
    {
        public static Int2 DetermineRecommendedResolution(ISystemInfo systemInfo, ICudaInfo cudaInfo)
        {
            if (!cudaInfo.IsValid)
                return new Int2(640, 360);

            if (cudaInfo.DeviceCount <= 0)
                return new Int2(640, 360);
            
            if (cudaInfo.DeviceCount > 2)
                return new Int2(960, 540);

            if ((cudaInfo.DeviceCount == 1) || (systemInfo.NumberOfProcessors < 4))
                return new Int2(960, 540);

            return new Int2(1920, 1080);
        }
    }
}
