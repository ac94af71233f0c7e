/*
 * Describes a full render output job: a capture mode plus six setting groups, namely animation,
 * media, output, quality, size and interactive. None of these groups can be replaced through this
 * interface, though their values can change. Job-level values include engine, location, cluster
 * head node, materials, thumbnail, frame rate, update interval, tiling strategy and overwrite
 * behavior.
 */
using System.Xml.Schema;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Controls;

namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    public interface IRenderOutputSettings : IRenderOutputSettingsBase
    {
        RenderOutputCaptureMode CaptureMode { get; set; }

        IRenderOutputAnimationSettings AnimationSettings { get; }
        IRenderOutputMediaSettings MediaSettings { get; }
        IRenderOutputOutputSettings OutputSettings { get; }
        IRenderOutputQualitySettings QualitySettings { get; }
        IRenderOutputSizeSettings SizeSettings { get; }
        IRenderOutputInteractiveSettings InteractiveSettings { get; }

        float FrameComplexityEstimate { get; set; }

        float AnimationTime { get; set; }

        string Filename { get; set; }

        string ProjectName { get; set; }

        bool DeleteFileWhenComplete { get; set; }

        RenderEngine RenderEngine { get; set; }

        string ClusterHeadNode { get; set; }

        string MaterialsFile { get; set; }
        string MaterialsLocation { get; set; }
        string MaterialsTarget { get; set; }

        bool EnableFinalThumbnail { get; set; }

        Int2 ThumbnailResolution { get; set; }

        RenderLocation RenderLocation { get; set; }

        float AnimationFramesPerSecond { get; set; }

        float UpdateInterval { get; set; }

        RenderApplication RenderApplication { get; set; }

        System.TilingStrategy TilingStrategy { get; set; }

        /// <summary>
        /// GetSubSettings returns one of the six groups, chosen by RenderOutputSubSettingsType and
        /// typed as the common IRenderOutputSubSettings.
        /// </summary>
        IRenderOutputSubSettings GetSubSettings(RenderOutputSubSettingsType subSettings);

        bool OverwriteExistingOutput { get; set; }
    }
}
