/*
 * Provides a rendering settings object with fixed, permissive defaults: no watermarks, one GPU
 * license and no practical size limit. Every property is writable so callers can override these
 * values.
 */
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Rendering.ApplicationLayer.Mocks
{
    public class MockRenderingSettings : IRenderingSettings
    {
        /// <summary>
        /// UserSettings and SharedApplicationSettings are not set here and stay null until
        /// something assigns them.
        /// </summary>
        public MockRenderingSettings()
        {
            this.ApplyTrialWatermark = false;
            this.ApplyPrereleaseWatermark = false;
            this.GpuLicenseCount = 1;
            this.MaximumRenderSize = int.MaxValue;
        }

        public int MaximumRenderSize
        {
            get;
            set;
        }

        public bool ApplyTrialWatermark
        {
            get;
            set;
        }

        public bool ApplyPrereleaseWatermark
        {
            get;
            set;
        }

        public int GpuLicenseCount
        {
            get;
            set;
        }

        public IUserSettings UserSettings
        {
            get;
            set;
        }

        public ISharedApplicationSettings SharedApplicationSettings
        {
            get;
            set;
        }
    }
}
