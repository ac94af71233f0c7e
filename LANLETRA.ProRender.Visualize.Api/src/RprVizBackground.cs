/*
 * Turns background and environment option entries into one BackgroundData value and publishes
 * BackgroundDataChanged only when the result differs from the last committed value. Update, Handle
 * and the private setters share one staging pattern: copy _data into _newData, let the setters
 * write into the copy, then call UpdateData to compare and commit. The sun sky works in steps:
 * Update records a request once all four Iray environment keys arrive, UpdateSunSky allocates the
 * sky image and drives RprVizSunSky, and Handle applies the finished image when a
 * SunSkyGenerationFinished event arrives. A successfully loaded HDRI cancels any sun-sky request.
 */
using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Events;
using LANLETRA.ProRender.Framework.Maths;
using LANLETRA.ProRender.Visualize.Extensions;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.SunSky;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Math = System.Math;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizBackground : IEventHandler<SunSkyGenerationFinished>
    {
        /// <summary>
        /// Committed background state; UpdateData replaces it only when the staged data differs,
        /// and it is the value last published.
        /// </summary>
        BackgroundData _data;
        /// <summary>
        /// Staging copy that the private setters write into; each entry point starts it from a copy
        /// of _data before calling any setter.
        /// </summary>
        BackgroundData _newData;
        RprVizSunSky _sunSky;
        /// <summary>
        /// Set when an update carries every sun-sky key and no HDRI loaded in that call, cleared
        /// when an HDRI loads, and checked by Handle before applying a generated sky.
        /// </summary>
        bool _sunSkyRequested;

        const string EnvHdri = "env_hdri";
        const string EnvBrightness = "env_brightness";
        const string EnvRotation = "env_rotation";
        const string EnvFlipImageX = "env_flipImageX";
        const string EnvBackgroundColor = "env_backgroundColor";
        const string EnvFillBackground = "env_fillBackground";
        const string IrayBackgroundColor = "iray_background_color";
        const string EnvMatte = "env_matte";
        const string EnvBackplate = "env_backplate";
        const string EnvRadius = "environment_dome_radius";
        const string EnvHeight = "env_height";
        const string EnvFlatten = "env_flatten";
        const string IrayEnvResX = "iray_environment_resolution_x";
        const string IrayEnvResY = "iray_environment_resolution_y";
        const string EnvFuncIntensity = "environment_function_intensity";
        const string EnvDomeMode = "environment_dome_mode";

        RprVizImages Images { get; set; }
        IEventAggregator Events { get; set; }
        public int SkyImageSize { get; set; }

        public RprVizBackground(RprVizImages images, IEventAggregator events)
        {
            Images = images;
            Events = events;
            // Default sky buffer width; UpdateSunSky allocates width by half the width, so 4096
            // gives a 4096×2048 image.
            SkyImageSize = 4096;

            _data = new BackgroundData();
            _sunSky = new RprVizSunSky(Events);

            Events.Subscribe(this);
        }

        public void Dispose()
        {
            Events.Unsubscribe(this);
        }

        public void Update(Options options)
        {
            _newData = _data.Copy();

            bool envBackgroundSet = false;
            bool backgroundColorSet = false;

            if (options.HasEntry(EnvHdri))
            {
                // False when Images has no image of that name; the staged environment then keeps
                // the copied values and the sun-sky request is left as it was.
                envBackgroundSet = SetEnvironmentImage(options.GetString(EnvHdri));

                if (envBackgroundSet)
                {
                    SetEnvironmentImageFlipY(true);
                    _newData.SunSkyEnabled = false;
                    _sunSkyRequested = false;
                }
            }

            // While the sun sky is enabled, SetEnvironmentSunSky holds brightness at 1, so
            // incoming brightness is ignored until an HDRI turns the sky off.
            if (options.HasEntry(EnvBrightness) && !_newData.SunSkyEnabled)
            {
                SetEnvironmentBrightness(options.GetFloat(EnvBrightness));
            }

            if (options.HasEntry(EnvRotation))
            {
                SetEnvironmentRotation(options.GetFloat(EnvRotation));
            }

            if (options.HasEntry(EnvFlipImageX))
            {
                SetEnvironmentMirror(options.GetBool(EnvFlipImageX));
            }

            if (options.HasEntry(EnvBackgroundColor))
            {
                SetBackgroundColor(options.GetColor4F(EnvBackgroundColor));
            }
            
            if (options.HasEntry(EnvMatte))
            {
                // Records that background visibility was given in these options, so the sun-sky
                // branch below does not force the background off.
                backgroundColorSet = true;
                SetBackgroundColorVisible(options.GetBool(EnvMatte));
            }

            if (options.HasEntry(EnvRadius))
            {
                SetEnvironmentRadius(options.GetFloat(EnvRadius));
            }

            if (options.HasEntry(EnvHeight))
            {
                SetEnvironmentHeight(options.GetFloat(EnvHeight));
            }

            if (options.HasEntry(EnvFlatten))
            {
                SetEnvironmentFlatten(options.GetBool(EnvFlatten));
            }

            if (options.HasEntry(IrayBackgroundColor))
            {
                backgroundColorSet = true;
                SetBackgroundColorVisible(true);
            }

            if (options.HasEntry(EnvBackplate))
            {
                SetBackgroundImage(options.GetString(EnvBackplate));
            }

            if (options.HasEntry(EnvFillBackground))
            {
                SetFillBackground(options.GetBool(EnvFillBackground));
            }

            // The sun sky needs all four Iray environment keys and no HDRI loaded in this same
            // call; an env_hdri entry naming an unknown image leaves envBackgroundSet false, so
            // the sky branch can still run.
            if (!envBackgroundSet &&
                options.HasEntry(IrayEnvResX) &&
                options.HasEntry(IrayEnvResY) &&
                options.HasEntry(EnvDomeMode) &&
                options.HasEntry(EnvFuncIntensity))
            {
                _sunSkyRequested = true;

                if (_sunSky.EnvImage != null && !_sunSky.GenerationInProgress())
                {
                    SetEnvironmentSunSky();
                }
                else
                {
                    // With generation pending or no buffer yet, only the type is staged; the image
                    // fields keep the values copied from the current data until Handle applies the
                    // finished sky.
                    _newData.EnvironmentType = EnvironmentType.Image;
                }

                //If we are using a Iray Sun Sky, then we should not have the background
                //color on at all, unless the background is showing
                if (!backgroundColorSet)
                {
                    SetBackgroundColorVisible(false);
                }
            }

            UpdateData();
        }

        public void UpdateSunSky(AttributeSet attributes)
        {
            // Runs only when the committed environment is of Image type, which both the HDRI path
            // and the sun-sky path stage.
            if (_data.EnvironmentType != EnvironmentType.Image)
            {
                return;
            }

            // The buffer is allocated once and then reused, so later SkyImageSize changes do not
            // resize it; it holds 3 floats per pixel, so 4096 gives 3×4096×2048 = 25,165,824
            // floats.
            if (_sunSky.EnvImage == null)
            {
                var image = new Image();
                image.Resolution = new Int2(SkyImageSize, SkyImageSize / 2);
                image.HDRColorData = new float[3 * image.Resolution.x * image.Resolution.y];
                _sunSky.EnvImage = image;
            }

            _sunSky.Update(attributes);
        }

        public void Handle(SunSkyGenerationFinished message)
        {
            // A finished generation is ignored once an HDRI has cancelled the sky request.
            if (!_sunSkyRequested)
            {
                return;
            }

            // Staging restarts from the committed data, so only the sky fields change in this
            // pass.
            _newData = _data.Copy();
            SetEnvironmentSunSky();
            UpdateData();
        }

        void SetEnvironmentSunSky()
        {
            // Brightness goes to 1 and Y flip is turned off; the mirror setter is called with
            // false, which through its inversion stores EnvironmentMirror as true.
            SetEnvironmentImage(_sunSky.EnvImage);
            SetEnvironmentBrightness(1.0f);
            SetEnvironmentMirror(false);
            SetEnvironmentImageFlipY(false);
            _newData.SunSkyEnabled = true;
            // The settings hash is kept in the data so a settings change gives different staged
            // data even though the sky image buffer is the same object each time.
            _newData.SunSkySettingsHash = _sunSky.Settings.GetHashCode();
        }

        bool SetEnvironmentImage(string name)
        {
            var image = Images.GetImage(name);

            if (image == null)
            {
                return false;
            }

            SetEnvironmentImage(image);

            return true;
        }

        void SetEnvironmentImage(Image image)
        {
            _newData.EnvironmentType = EnvironmentType.Image;
            _newData.EnvironmentImageHdr = image.HDRColorData;
            _newData.EnvironmentImageLdr = image.LDRColorData;
            _newData.EnvironmentImageRgbe = image.RGBEColorData;
            _newData.EnvironmentImageWidth = (uint)image.Resolution.X;
            _newData.EnvironmentImageHeight = (uint)image.Resolution.Y;
        }

        void SetEnvironmentRotation(float rotation)
        {
            _newData.EnvironmentRotation = LANLETRA.ProRender.Framework.Maths.Maths.ToDegrees(rotation);
        }

        void SetEnvironmentMirror(bool mirror)
        {
            // The value is stored inverted: env_flipImageX true gives EnvironmentMirror false.
            _newData.EnvironmentMirror = !mirror;
        }

        void SetEnvironmentImageFlipY(bool flipY)
        {
            _newData.EnvironmentImageFlipY = flipY;
        }

        void SetEnvironmentBrightness(float brightness)
        {
            _newData.EnvironmentBrightness = brightness;
        }

        void SetBackgroundColor(Color4F color)
        {
            _newData.TopGradientColor  = LANLETRA.ProRender.Framework.Maths.Color.FromViz(color).InvertGamma(2.2f);
        }

        void SetBackgroundColorVisible(bool visible)
        {
            // True selects the Gradient type, so the colour shows; false selects Transparent.
            _newData.BackgroundType = visible ? BackgroundType.Gradient : BackgroundType.Transparent;
        }

        bool SetBackgroundImage(string name)
        {
            var image = Images.GetImage(name);

            if (image == null)
            {
                return false;
            }

            SetBackgroundImage(image);

            return true;
        }

        void SetBackgroundImage(Image image)
        {
            if (image == null)
            {
                return;
            }

            _newData.BackgroundType = BackgroundType.Image;
            _newData.BackgroundImageHdr = image.HDRColorData;
            _newData.BackgroundImageLdr = image.LDRColorData;
            _newData.BackgroundImageRgbe = image.RGBEColorData;
            _newData.BackgroundImageWidth = (uint)image.Resolution.X;
            _newData.BackgroundImageHeight = (uint)image.Resolution.Y;
        }

        void SetFillBackground(bool fill)
        {
            _newData.FillBackground = fill;
        }

        void SetEnvironmentRadius(float radius)
        {
            _newData.EnvironmentRadius = radius;
        }

        void SetEnvironmentHeight(float height)
        {
            _newData.EnvironmentHeight = height;
        }

        void SetEnvironmentFlatten(bool flatten)
        {
            _newData.EnvironmentFlatten = flatten;
        }

        void UpdateData()
        {
            // Unchanged data publishes nothing; otherwise the staged object is committed by
            // reference, which is sound because every entry point copies before writing.
            if (_newData.Equals(_data))
            {
                return;
            }

            _data = _newData;

            Events.Publish(new BackgroundDataChanged(_data));
        }
    }
}
