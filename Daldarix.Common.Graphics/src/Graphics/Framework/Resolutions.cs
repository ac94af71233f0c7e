/*
 * Owns one ResolutionSetting per map type, each with its own fixed list of allowed sizes, and
 * keeps them in step with the application's stored settings. The constructor loads the stored
 * values into each setting, where the setter snaps them to the allowed options, and only
 * afterwards subscribes one handler per setting. Each handler writes the new value back to
 * Settings.Default and saves it, so later changes persist while the initial load writes nothing
 * back.
 */
using System.Configuration;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Properties;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.Common.Graphics.Framework
{
    public class Resolutions : IResolutions
    {

        #region IResolutions Members

        public IResolutionSetting ShadowMapSetting
        {
            get { return shadowMapSetting; }
        }
        public IResolutionSetting CubeShadowMapSetting { get { return cubeShadowMapSetting; } }
        public IResolutionSetting EnvironmentMapSetting { get { return environmentMapSetting; } }
        public IResolutionSetting DiffuseMapSetting { get { return diffuseMapSetting; } }
        public IResolutionSetting GlossMapSetting { get { return glossMapSetting; } }
        public IResolutionSetting MaximumTextureSizeSetting { get { return maximumTextureSizeSetting; } }

#endregion

        /// <summary>
        /// Until the constructor body assigns values, each setting sits at the first entry of its
        /// list.
        /// </summary>
        readonly ResolutionSetting shadowMapSetting = new ResolutionSetting(new[] { new Int2(512, 512), new Int2(1024, 1024), new Int2(2048, 2048) });
        readonly ResolutionSetting cubeShadowMapSetting = new ResolutionSetting(new[] { new Int2(128, 128), new Int2(256, 256), new Int2(512, 512) });
        readonly ResolutionSetting environmentMapSetting = new ResolutionSetting(new[] { new Int2(256, 256), new Int2(512, 512), new Int2(1024, 1024) });
        readonly ResolutionSetting diffuseMapSetting = new ResolutionSetting(new[] { new Int2(8, 8), new Int2(16, 16), new Int2(32, 32) });
        readonly ResolutionSetting glossMapSetting = new ResolutionSetting(new[] { new Int2(64, 64), new Int2(128, 128), new Int2(256, 256), new Int2(512, 512) });
        readonly ResolutionSetting maximumTextureSizeSetting = new ResolutionSetting(new[] { new Int2(2048, 2048), new Int2(4096, 4096), new Int2(8192, 8192), new Int2(16384, 16384) });

        public Resolutions()
        {
            // Square maps store one size used for both dimensions; only the maximum texture size
            // keeps width and height apart. A stored value that is not an option is snapped, so a
            // stored shadow size of 1500 becomes 1024.
            try
            {
                shadowMapSetting.CurrentResolution = new Int2(Settings.Default.ShadowMapResolution, Settings.Default.ShadowMapResolution);
                cubeShadowMapSetting.CurrentResolution = new Int2(Settings.Default.CubeShadowMapResolution, Settings.Default.CubeShadowMapResolution);
                environmentMapSetting.CurrentResolution = new Int2(Settings.Default.EnvironmentMapResolution, Settings.Default.EnvironmentMapResolution);
                diffuseMapSetting.CurrentResolution = new Int2(Settings.Default.DiffuseMapResolution, Settings.Default.DiffuseMapResolution);
                glossMapSetting.CurrentResolution = new Int2(Settings.Default.GlossMapResolution, Settings.Default.GlossMapResolution);
                maximumTextureSizeSetting.CurrentResolution = new Int2(Settings.Default.MaxTextureWidth, Settings.Default.MaxTextureHeight);
            }
            catch (ConfigurationErrorsException)
            {
                // When reading the configuration fails, every setting takes these fallbacks,
                // including any already loaded before the failure; each fallback is an option in
                // its list, so none is snapped.
                shadowMapSetting.CurrentResolution = new Int2(1024, 1024);
                cubeShadowMapSetting.CurrentResolution = new Int2(512, 512);
                environmentMapSetting.CurrentResolution = new Int2(256, 256);
                diffuseMapSetting.CurrentResolution = new Int2(32, 32);
                glossMapSetting.CurrentResolution = new Int2(256, 256);
                maximumTextureSizeSetting.CurrentResolution = new Int2(4096, 4096);
            }
            // Subscribing only now keeps the values loaded above from being saved straight back;
            // later changes, including those caused by RemoveOptionsGreaterThan, are saved.
            shadowMapSetting.ResolutionChanged += shadowMapSetting_ResolutionChanged;
            cubeShadowMapSetting.ResolutionChanged += cubeShadowMapSetting_ResolutionChanged;
            environmentMapSetting.ResolutionChanged += environmentMapSetting_ResolutionChanged;
            diffuseMapSetting.ResolutionChanged += diffuseMapSetting_ResolutionChanged;
            glossMapSetting.ResolutionChanged += glossMapSetting_ResolutionChanged;
            maximumTextureSizeSetting.ResolutionChanged += maximumTextureSizeSetting_ResolutionChanged;
        }

        /// <summary>
        /// Saves only x, as this setting is stored as one square size; a configuration error while
        /// saving is swallowed, leaving the new value in memory but not persisted.
        /// </summary>
        void glossMapSetting_ResolutionChanged(object sender, System.EventArgs eventArgs)
        {
            try
            {
                Settings.Default.GlossMapResolution = glossMapSetting.CurrentResolution.x;
                Settings.Default.Save();
            }
            catch (ConfigurationErrorsException)
            {
            }
        }

        /// <summary>
        /// The only handler that stores both width and height, matching how the constructor reads
        /// this setting back.
        /// </summary>
        void maximumTextureSizeSetting_ResolutionChanged(object sender, System.EventArgs eventArgs)
        {
            try
            {
                Settings.Default.MaxTextureWidth = maximumTextureSizeSetting.CurrentResolution.x;
                Settings.Default.MaxTextureHeight = maximumTextureSizeSetting.CurrentResolution.y;
                Settings.Default.Save();
            }
            catch (ConfigurationErrorsException)
            {
            }
        }

        /// <summary>
        /// Saves x only, with save errors ignored as in the other handlers.
        /// </summary>
        void cubeShadowMapSetting_ResolutionChanged(object sender, System.EventArgs eventArgs)
        {
            try
            {
                Settings.Default.CubeShadowMapResolution = cubeShadowMapSetting.CurrentResolution.x;
                Settings.Default.Save();
            }
            catch (ConfigurationErrorsException)
            {
            }
        }

        /// <summary>
        /// Saves x only; save errors are ignored.
        /// </summary>
        void diffuseMapSetting_ResolutionChanged(object sender, System.EventArgs eventArgs)
        {
            try
            {
                Settings.Default.DiffuseMapResolution = diffuseMapSetting.CurrentResolution.x;
                Settings.Default.Save();
            }
            catch (ConfigurationErrorsException)
            {
            }
        }

        /// <summary>
        /// Saves x only; save errors are ignored.
        /// </summary>
        void environmentMapSetting_ResolutionChanged(object sender, System.EventArgs eventArgs)
        {
            try
            {
                Settings.Default.EnvironmentMapResolution = environmentMapSetting.CurrentResolution.x;
                Settings.Default.Save();
            }
            catch (ConfigurationErrorsException)
            {
            }
        }

        /// <summary>
        /// Saves x only; save errors are ignored.
        /// </summary>
        void shadowMapSetting_ResolutionChanged(object sender, System.EventArgs eventArgs)
        {
            try
            {
                Settings.Default.ShadowMapResolution = shadowMapSetting.CurrentResolution.x;
                Settings.Default.Save();
            }
            catch (ConfigurationErrorsException)
            {
            }
        }
    }
}
