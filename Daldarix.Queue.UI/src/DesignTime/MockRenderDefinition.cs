/*
 * Holds render-job settings behind the IRenderDefinition interface as plain auto-properties that
 * keep whatever was last assigned. No property validates its input or derives its value from
 * another, and a few getters return fixed values instead of stored ones.
 */
using System;
using System.Collections.Generic;

using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Interfaces.System;
using RenderApplication = Daldarix.Common.Interfaces.Offline.RenderApplication;
using RenderLocation = Daldarix.Common.Interfaces.Offline.RenderLocation;

namespace Daldarix.Queue.UI.DesignTime
{
    public class MockRenderDefinition : IRenderDefinition, ICloneable
    {
        #region IRenderDefinition Members

        // base IImageRenderDefinition parameters
        public Int2 Resolution { get; set; }
        public float GammaCorrection { get; set; }
        public RenderEngine RenderEngine { get; set; }
        public bool EnableStellar { get; set; }
        public RenderingMethodEnum RendererSelection { get; set; }
        public string ClusterHeadNode { get; set; }
        public int MaxClusterNodesToReserve { get; set; }
        public float UpdateInterval { get; set; }
        /// <summary>
        /// The using aliases above make RenderLocation and RenderApplication resolve to the Offline
        /// interface types, so these properties use those types.
        /// </summary>
        public RenderLocation RenderLocation { get; set; }
        public RenderApplication RenderApplication { get; set; }
        
        // Refine until parameters
        public RefineUntils RefineUntil { get; set; }

        public bool IrtInteractiveMode { get; set; }

        public double PrintDPI { get; set; }

        // region render params
        public bool EnableRegion { get; set; }
        /// <summary>
        /// Uses the WPF Rect type, and nothing checks its bounds. It is kept even when EnableRegion
        /// is false.
        /// </summary>
        public System.Windows.Rect RelativeRegionRect { get; set; }

        // read only stats
        public TimeSpan RenderTime { get; set; }
        /// <summary>
        /// Stored separately from RenderTime, so setting one does not update the other. A caller
        /// that needs both to agree must assign both.
        /// </summary>
        public long RenderTimeInMilli { get; set; }
        public int FrameCount { get; set; }

        public bool DenoiserEnabled { get; set; }

        public string Filename { get; set; }

        public string ProjectName { get; set; }
        public bool DeleteFileWhenComplete { get; set; }
        public string OutputPath { get; set; }
        public string OutputPrefix { get; set; }
        public string OutputExtension { get; set; }
        public bool ShowAlpha { get; set; }

        public RenderDefinitionCommand Command { get; set; }

        // queue-specific parameters
        public float FrameComplexityEstimate { get; set; }

        #region Render Types
        /// <summary>
        /// Getter only, returning the same text every time, so the render type cannot be changed
        /// through this object.
        /// </summary>
        public string RenderType { get { return "Mock Render Type"; } }
        #endregion

        #region IVideoRenderDefinition Members
        public float AnimationTime { get { return 9999; } set { throw new NotImplementedException(); } }
        #endregion

        #region IImageRenderDefinition Members

        public bool EnableRenderPasses { get; set; }

        /// <summary>
        /// Kept whether or not EnableRenderPasses is set, because the flag neither clears nor
        /// guards these options.
        /// </summary>
        public RenderLayers RenderPassesOptions { get; set; }

        public bool EnableFinalThumbnail { get { return false; } set { throw new NotImplementedException(); } }

        public Int2 ThumbnailResolution { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        #endregion

        #endregion

        public object Clone()
        {
            throw new NotImplementedException();
        }
    }
}
