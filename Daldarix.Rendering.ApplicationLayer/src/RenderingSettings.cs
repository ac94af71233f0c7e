/*
 * Fixed rendering settings: a pixel limit, the GPU license count passed to the constructor, and
 * watermark flags. The trial watermark is always off. The prerelease watermark follows the SWV_NWM
 * variable in prerelease builds, and ShowWatermark otherwise.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.System;
using System;

namespace Daldarix.Rendering.ApplicationLayer
{
    public class RenderingSettings : IRenderingSettings
    {
        private readonly bool isTrial;

        private readonly int gpuLicenseCount;
        /// <summary>
        /// This is int.MaxValue / 4, or 536870911 pixels, which MaximumRenderSize exposes.
        /// </summary>
        private readonly int MAX_PIXEL_AMOUNT = int.MaxValue / 4;
        public int MaximumRenderSize => MAX_PIXEL_AMOUNT;

        /// <summary>
        /// Always false.
        /// </summary>
        public bool ApplyTrialWatermark => false;

        //apply if assembly is prerelease and environment variable override doesn't exist.
        public bool ApplyPrereleaseWatermark => ProductVersionUtil.IsPrerelease ? Environment.GetEnvironmentVariable("SWV_NWM") == null : SharedApplicationSettings == null || SharedApplicationSettings.ShowWatermark;

        public IUserSettings UserSettings { get; set; }

        public ISharedApplicationSettings SharedApplicationSettings { get; set; }

        /// <summary>
        /// Returns the value passed to the constructor, unchanged.
        /// </summary>
        public int GpuLicenseCount
        {
            get
            {
                return gpuLicenseCount;
            }
        }

        public RenderingSettings(bool isTrial, int gpuLicenseCount)
        {
            this.isTrial = isTrial;
            this.gpuLicenseCount = gpuLicenseCount;
        }
    }
}
