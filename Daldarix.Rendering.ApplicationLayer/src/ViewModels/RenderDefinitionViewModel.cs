/*
 * Wraps a RenderDefinition for UI binding and copies its frame count, render time and resolution
 * into local fields at construction. Frame count edits go straight back to the definition. Hours,
 * minutes, width and height stay local until UpdateRenderTime or UpdateRenderDimensions copies
 * them over. Width and height are linked through an aspect ratio taken from the starting
 * resolution, so setting either one recomputes the other.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Base.General;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class RenderDefinitionViewModel : BindableObject
    {
        /// <summary>
        /// A single static list shared by every instance, offering only FrameCount and TimeLimit as
        /// refine modes.
        /// </summary>
        private static readonly IEnumerable<RefineUntils> _liveRenderModes = new List<RefineUntils>()
        { RefineUntils.FrameCount, RefineUntils.TimeLimit };

        private readonly RenderDefinition renderDefinition;
        private int frameCount;
        private int renderMinutes;
        private int renderHours;
        private int renderY;
        private int renderX;
        /// <summary>
        /// Fixed at construction from the starting resolution and not recomputed when RenderX or
        /// RenderY change, so every later resize keeps that proportion.
        /// </summary>
        private double aspectRatio;

        public RenderDefinitionViewModel(RenderDefinition renderDefinition)
        {
            this.renderDefinition = renderDefinition;
            // TimeSpan.Hours and Minutes are components, not totals, so whole days and seconds in
            // the stored render time are not carried into these fields.
            renderMinutes = renderDefinition.RenderTime.Minutes;
            renderHours = renderDefinition.RenderTime.Hours;
            frameCount = renderDefinition.FrameCount;
            renderX = renderDefinition.Resolution.X;
            renderY = renderDefinition.Resolution.Y;
            // For example, 1920 by 1080 gives a ratio of about 1.7778.
            AspectRatio = renderX/(double) renderY;
        }

        public RenderDefinition RenderDefinition
        {
            get { return renderDefinition; }
        }

        public IEnumerable<RefineUntils> RefineUntilsEnumerable
        {
            get { return _liveRenderModes; }
        }

        public int FrameCount
        {
            get { return frameCount; }
            set
            {
                if (frameCount != value)
                {
                    frameCount = value;
                    // Unlike the time and resolution fields, the frame count is written to the
                    // definition on every change.
                    renderDefinition.FrameCount = frameCount;
                    RaiseThisPropertyChanged("FrameCount");
                }
            }
        }

        /// <summary>
        /// Changes here are not written to the definition until UpdateRenderTime runs.
        /// </summary>
        public int RenderMinutes
        {
            get { return renderMinutes; }
            set
            {
                if (renderMinutes != value)
                {
                    renderMinutes = value;
                    RaiseThisPropertyChanged("RenderMinutes");
                }
            }
        }

        public int RenderHours
        {
            get { return renderHours; }
            set
            {
                if (renderHours != value)
                {
                    renderHours = value;
                    RaiseThisPropertyChanged("RenderHours");
                }
            }
        }

        public void UpdateRenderTime()
        {
            // For example, 1 hour and 30 minutes makes a 90 minute span, and dividing its ticks by
            // 10,000 ticks per millisecond stores 5,400,000; minutes above 59 roll over into
            // hours.
            var renderTime = new System.TimeSpan(0, renderHours, renderMinutes, 0);
            renderDefinition.RenderTime = renderTime;
            renderDefinition.RenderTimeInMilli = renderTime.Ticks / System.TimeSpan.TicksPerMillisecond;
        }

        public int RenderY
        {
            get { return renderY; }
            set
            {
                if (renderY == value) return;
                // For example, with a ratio of about 1.7778, setting the height to 720 makes the
                // width round(1280.0) = 1280.
                renderX = (int)System.Math.Round(value * AspectRatio);
                renderY = value;
                RaiseThisPropertyChanged("RenderY");
                RaisePropertyChanged("RenderX");
            }
        }

        public int RenderX
        {
            get { return renderX; }
            set
            {
                if (RenderX == value) return;
                // Dividing by the ratio, a width of 1280 gives a height of 720.
                renderY = (int)System.Math.Round(value / AspectRatio);
                renderX = value;
                RaiseThisPropertyChanged("RenderX");
                RaisePropertyChanged("RenderY");
            }
        }

        public double AspectRatio
        {
            get { return aspectRatio; }
            set
            {
                if (MathHelpers.DoubleEqual(aspectRatio, value)) return;
                aspectRatio = value;
                RaiseThisPropertyChanged("AspectRatio");
            }
        }

        public void UpdateRenderDimensions()
        {
            // Commits the linked width and height, which until now existed only in this view
            // model.
            renderDefinition.Resolution = new Int2(renderX, renderY);
        }

        public string SizeFormat
        {
            // Composite format string using the general "g" specifier for size values.
            get { return "{0:g}"; }
        }
    }
}
