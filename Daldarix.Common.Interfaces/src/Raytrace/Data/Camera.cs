/*
 * Holds one render camera's settings as plain properties on an AttributeSet: projection, lens,
 * clipping, resolution, render window, animation frame, depth of field, bokeh and backplate
 * switches. The constructor sets the projection, lens, clipping, resolution, window, frame and
 * backplate values. The depth-of-field and bokeh properties and PostProcessing keep their type
 * defaults of zero, false and null.
 */
using Daldarix.Common.Interfaces.Drawing;
using Newtonsoft.Json;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    public class Camera : AttributeSet
    {
        public bool Orthographic { get; set; }
        public double OrthoHeight { get; set; }
        public double FocalLength { get; set; }
        public double Aperture { get; set; }
        public double ClipMin { get; set; }
        public double ClipMax { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public int ResolutionX { get; set; }
        public int ResolutionY { get; set; }
        public double Aspect { get; set; }
        public int WindowXL { get; set; }
        public int WindowXH { get; set; }
        public int WindowYL { get; set; }
        public int WindowYH { get; set; }
        public int Frame { get; set; }
        public double FrameTime { get; set; }
        public float DepthOfFieldDistance { get; set; }
        public bool EnableDepthOfField { get; set; }
        public float ApertureRadius { get; set; }
        public bool EnableBokeh { get; set; }
        public int BladeCount { get; set; }
        public float BladeAngle { get; set; }
        public bool BackplateLensEffectsEnabled { get; set; }
        public bool BackplateTonemappingEnabled { get; set; }

        public Camera()
        {
            Orthographic = false;
            OrthoHeight = 1.0;
            FocalLength = 35.0;
            Aperture = 35.0;
            ClipMin = 0.0;
            ClipMax = 1.0;
            OffsetX = 0.0;
            OffsetY = 0.0;
            ResolutionX = 640;
            ResolutionY = 480;
            // 1.33 is close to 640/480 but is stored on its own. Changing ResolutionX or
            // ResolutionY does not update Aspect or the window bounds, so keep them in step by
            // hand.
            Aspect = 1.33;
            Frame = 0;
            FrameTime = 0.0;
            // By default the window covers the full 640 by 480 frame, running from 0 up to the
            // resolution on each axis.
            WindowXL = 0;
            WindowXH = 640;
            WindowYL = 0;
            WindowYH = 480;

            BackplateLensEffectsEnabled = false;
            BackplateTonemappingEnabled = false;
        }
        /// <summary>
        /// Camera post-processing (exposure, white balance, burn-in, etc.) -
        /// used only for backplate.
        /// </summary>
        public CameraPostprocessingData PostProcessing { get; set; }
    }
}
