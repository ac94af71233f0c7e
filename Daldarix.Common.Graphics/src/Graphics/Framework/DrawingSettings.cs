/*
 * A mutable set of drawing toggles and tuning values, each starting from the default given in its
 * initializer. Clone returns an independent copy, so a caller can adjust that copy without
 * affecting the instance it came from.
 */
using Daldarix.Common.Base.Types;
using System;
using System.Reflection;

namespace Daldarix.Common.Graphics.Framework
{
    [Obfuscation(Exclude = true)]
    public class DrawingSettings : ICloneable
    {
        public bool ShowAnimationPath { get; set; }

        public bool ShowOverlays { get; set; } = true;

        public bool ShowSelections { get; set; } = true;

        public bool ShowCameras { get; set; } = true;

        public bool ShowLights { get; set; } = true;

        public bool ShowWorldAxes { get; set; } = true;

        public bool ShowDecals { get; set; } = true;

        public bool ShowPhysicsPath { get; set; } = true;

        public bool ShowManipulators { get; set; } = true;

        public bool ForceWireframe { get; set; }

        public float GreyPoint { get; set; } = 0.4f;

        public bool EnableWhiteBalance { get; set; } = true;

        public bool EnableSnapshotMode { get; set; }

        public bool EnableSnapshotTiling { get; set; }

        public Float2 TilingShiftCenter { get; set; } = Float2.Origin;

        public Float2 TilingShiftCrop { get; set; } = new Float2(1f, 1f);

        public bool EnableAspectRatioOverride { get; set; }

        public float AspectRatioOverride { get; set; } = 1f;

        public bool ForceEnableAccumBlending { get; set; }

        public float ForceEnableAccumBlendingValue { get; set; } = 1f;

        public bool EnableHdrOutputDefault { get; set; } = true;

        public bool SuperSamplingOn { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: value fields are duplicated, while any member of
        /// reference type would be shared with the original. The result is typed as object, so
        /// callers must cast it back to DrawingSettings.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
