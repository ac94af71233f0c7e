using System.Threading.Tasks;
using LANLETRA.ProRender.Framework.Events;
using LANLETRA.ProRender.Visualize.Extensions;
using Daldarix.Common.Graphics.SunSky;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Api
{
    /// <summary>
    /// Generates the sky image of the physical sky shader into EnvImage, in the background, and
    /// publishes SunSkyGenerationFinished when the image is done.
    /// </summary>
    public class RprVizSunSky
    {
        private readonly SkyBuilder _builder = new SkyBuilder();
        private Task _generation = Task.FromResult(0);
        private bool _generated;

        private IEventAggregator Events { get; }

        /// <summary>
        /// RGB floats of the sky, allocated by the caller before the first update.
        /// </summary>
        public Image EnvImage { get; set; }

        /// <summary>
        /// The settings the current image was generated with.
        /// </summary>
        public SkySettings Settings { get; private set; } = new SkySettings();

        public RprVizSunSky(IEventAggregator events)
        {
            Events = events;
        }

        public bool GenerationInProgress()
        {
            return !_generation.IsCompleted;
        }

        /// <summary>
        /// Reads the sun and sky parameters; entries left out keep the sky defaults. Unchanged
        /// settings generate nothing; a generation under way finishes before the next starts.
        /// </summary>
        public void Update(AttributeSet attributes)
        {
            var settings = new SkySettings();
            if (attributes.HasEntry("multiplier")) settings.Multiplier = attributes.GetFloat("multiplier");
            if (attributes.HasEntry("rgb_unit_conversion")) settings.RgbUnitConversion = attributes.GetColor3F("rgb_unit_conversion");
            if (attributes.HasEntry("haze")) settings.Haze = attributes.GetFloat("haze");
            if (attributes.HasEntry("redblueshift")) settings.RedBlueShift = attributes.GetFloat("redblueshift");
            if (attributes.HasEntry("saturation")) settings.Saturation = attributes.GetFloat("saturation");
            if (attributes.HasEntry("horizon_height")) settings.HorizonHeight = attributes.GetFloat("horizon_height");
            if (attributes.HasEntry("horizon_blur")) settings.HorizonBlur = attributes.GetFloat("horizon_blur");
            if (attributes.HasEntry("ground_color")) settings.GroundColor = attributes.GetColor3F("ground_color");
            if (attributes.HasEntry("night_color")) settings.NightColor = attributes.GetColor3F("night_color");
            if (attributes.HasEntry("sun_direction")) settings.SunDirection = attributes.GetFloat3("sun_direction");
            if (attributes.HasEntry("sun_disk_intensity")) settings.SunDiskIntensity = attributes.GetFloat("sun_disk_intensity");
            if (attributes.HasEntry("sun_disk_scale")) settings.SunDiskScale = attributes.GetFloat("sun_disk_scale");
            if (attributes.HasEntry("sun_glow_intensity")) settings.SunGlowIntensity = attributes.GetFloat("sun_glow_intensity");

            if (!GenerationInProgress() && settings.Equals(Settings) && _generated)
            {
                return;
            }
            var image = EnvImage;
            _generation = _generation.ContinueWith(_ => Generate(settings, image));
        }

        private void Generate(SkySettings settings, Image image)
        {
            _builder.SetSettings(settings);
            _builder.GenerateDataHDR(image.Resolution.X, image.Resolution.Y, image.HDRColorData);
            Settings = settings;
            _generated = true;
            Events.Publish(new SunSkyGenerationFinished());
        }
    }

    /// <summary>
    /// Published when a sky image is ready.
    /// </summary>
    public class SunSkyGenerationFinished
    {
    }
}
