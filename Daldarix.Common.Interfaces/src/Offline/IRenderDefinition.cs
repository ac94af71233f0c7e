/*
 * Cloneable settings for one render job: output size, engine and renderer choice, cluster head
 * node and node cap, where the job runs, when refinement stops, timing, output file naming, render
 * passes and thumbnails.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using System;
using System.Reflection;
using System.Xml.Serialization;

namespace Daldarix.Common.Interfaces.Offline
{
    [Obfuscation(Exclude = true)]
    public interface IRenderDefinition : ICloneable
    {
        Int2 Resolution { get; set; }
        RenderEngine RenderEngine { get; set; }
        bool EnableStellar { get; set; }
        RenderingMethodEnum RendererSelection { get; set; }
        string ClusterHeadNode { get; set; }
        int MaxClusterNodesToReserve { get; set; }
        float UpdateInterval { get; set; }
        RenderLocation RenderLocation { get; set; }

        RefineUntils RefineUntil { get; set; }
        bool IrtInteractiveMode { get; set; }
        double PrintDPI { get; set; }

        /// <summary>
        /// XmlSerializer skips RenderTime; RenderTimeInMilli is a plain long that it does write.
        /// </summary>
        [XmlIgnore]
        TimeSpan RenderTime { get; set; }
        long RenderTimeInMilli { get; set; }

        int FrameCount { get; set; }

        bool DenoiserEnabled { get; set; }

        string Filename { get; set; }

        string ProjectName { get; set; }

        bool DeleteFileWhenComplete { get; set; }

        string OutputPath { get; set; }

        string OutputPrefix { get; set; }

        string OutputExtension { get; set; }

        bool ShowAlpha { get; set; }

        float FrameComplexityEstimate { get; set; }
        /// <summary>
        /// RenderType is the only get-only member, so it cannot be set through this interface.
        /// </summary>
        string RenderType { get; }
        float AnimationTime { get; set; }
        bool EnableRenderPasses { get; set; }
        /// <summary>
        /// RenderPassesOptions here is of type RenderLayers, not the RenderPassesOptions enum.
        /// </summary>
        RenderLayers RenderPassesOptions { get; set; }

        bool EnableFinalThumbnail { get; set; }

        Int2 ThumbnailResolution { get; set; }

        /// <summary>
        /// Where the job renders: in the application, in the offline renderer or on the queue.
        /// </summary>
        RenderApplication RenderApplication { get; set; }
    }
}
