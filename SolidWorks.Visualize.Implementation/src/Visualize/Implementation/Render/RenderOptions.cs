/*
 * Exposes a single RenderOutputSettings object through the add-in's IRenderOptions interface. Each
 * property reads and writes a field of that object directly, so a change made through either view
 * shows in the other. RenderManager passes the object itself to the renderer. The only
 * translations are casts between int and uint, the termination mode mapping, and an image format
 * mapping that throws for formats outside the four it knows.
 */
using System;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.RenderOutputSettings.Settings;
using ImageFormat = SolidWorks.Visualize.Interfaces.ImageFormat_e;
using TerminationMode = SolidWorks.Visualize.Interfaces.TerminationMode_e;
using ImageOutputFormats = Daldarix.Common.Base.Types.ImageOutputFormats;
using RenderEngineConst = Daldarix.Common.Base.Types.RenderEngine;
using RenderOutputCaptureMode = Daldarix.Common.Base.Types.RenderOutputCaptureMode;

namespace SolidWorks.Visualize.Implementation.Render
{
    public class RenderOptions : Interfaces.IRenderOptions
    {
        public string JobName { get => RenderOutputSettings.OutputSettings.JobName; set => RenderOutputSettings.OutputSettings.JobName = value; }
        public string OutputFolder { get => RenderOutputSettings.OutputSettings.OutputFolder; set => RenderOutputSettings.OutputSettings.OutputFolder = value; }
        public ImageFormat ImageFormat
        {
            // Reading throws NotSupportedException when the settings hold a format other than PNG,
            // JPG, TIFF or EXR.
            get => ImageOutputFormatsToImageFormats(RenderOutputSettings.MediaSettings.ImageFormat);
            set => RenderOutputSettings.MediaSettings.ImageFormat = ImageFormatsToImageOutputFormats(value);
        }
        public bool IncludeAlpha { get => RenderOutputSettings.MediaSettings.IncludeAlpha; set => RenderOutputSettings.MediaSettings.IncludeAlpha = value; }
        /// <summary>
        /// FrameCount, Width and Height cast between int and uint in both directions, so the
        /// settings always store unsigned values.
        /// </summary>
        public int FrameCount { get => (int)RenderOutputSettings.QualitySettings.FrameCount; set => RenderOutputSettings.QualitySettings.FrameCount = (uint)value; }
        public long Milliseconds { get => RenderOutputSettings.QualitySettings.RenderMilliseconds; set => RenderOutputSettings.QualitySettings.RenderMilliseconds = value; }
        public bool DenoiserEnabled { get => RenderOutputSettings.QualitySettings.DenoiserEnabled; set => RenderOutputSettings.QualitySettings.DenoiserEnabled = value; }
        public TerminationMode TerminationMode
        {
            // Any criterion other than FrameCount reads as time, and setting any mode other than
            // frames writes TimeLimit.
            get => RenderOutputSettings.QualitySettings.TerminationCriterion == RefineUntils.FrameCount ? TerminationMode.eTerminationMode_Frames : TerminationMode.eTerminationMode_Time;
            set => RenderOutputSettings.QualitySettings.TerminationCriterion = value == TerminationMode.eTerminationMode_Frames ? RefineUntils.FrameCount : RefineUntils.TimeLimit;
        }   
        public int Width { get => (int)RenderOutputSettings.SizeSettings.ReferenceWidthPixels; set => RenderOutputSettings.SizeSettings.ReferenceWidthPixels = (uint)value; }
        public int Height { get => (int)RenderOutputSettings.SizeSettings.ReferenceHeightPixels; set => RenderOutputSettings.SizeSettings.ReferenceHeightPixels = (uint)value; }
        
        
        /// <summary>
        /// Both converters map the same four pairs, so any supported format survives a round trip
        /// unchanged.
        /// </summary>
        private ImageFormat ImageOutputFormatsToImageFormats(ImageOutputFormats format)
        {
            switch (format)
            {
                case ImageOutputFormats.PNG:
                    return ImageFormat.eImageFormat_PNG;
                case ImageOutputFormats.JPG:
                    return ImageFormat.eImageFormat_JPG;
                case ImageOutputFormats.TIFF:
                    return ImageFormat.eImageFormat_TIF;
                case ImageOutputFormats.EXR:
                    return ImageFormat.eImageFormat_EXR;
                default:
                    throw new NotSupportedException("Conversion from ImageOutputFormats to ImageFormat_e is not supported.");
            }
        }
        
        private ImageOutputFormats ImageFormatsToImageOutputFormats(ImageFormat format)
        {
            switch (format)
            {
                case ImageFormat.eImageFormat_PNG:
                    return ImageOutputFormats.PNG;
                case ImageFormat.eImageFormat_JPG:
                    return ImageOutputFormats.JPG;
                case ImageFormat.eImageFormat_TIF:
                    return ImageOutputFormats.TIFF;
                case ImageFormat.eImageFormat_EXR:
                    return ImageOutputFormats.EXR;
                default:
                    throw new NotSupportedException("Conversion from ImageFormat_e to ImageOutputFormats is not supported.");
            }
        }
        
        /// <summary>
        /// Created once with the object and never replaced, with the Iray engine, this capture mode
        /// and overwriting of existing output preset. Every property above reads through it.
        /// </summary>
        public IRenderOutputSettings RenderOutputSettings { get; } = new RenderOutputSettings
        {
            RenderEngine = RenderEngineConst.Iray,
            CaptureMode = RenderOutputCaptureMode.CaptureModeRoomNAS,
            OverwriteExistingOutput = true
        };
    }
}
