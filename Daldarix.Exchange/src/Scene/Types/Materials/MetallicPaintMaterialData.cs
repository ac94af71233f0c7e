namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;

    /// <summary>
    /// A car-paint style coat: a base colour that shifts towards BaseEdgeColor at grazing angles,
    /// metal flakes described by MetalColor and the Metal* values, and a clear coat on top.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class MetallicPaintMaterialData : MaterialData
    {
        public AnimatableFloat4 BaseColor { get; set; }
        public AnimatableFloat4 BaseEdgeColor { get; set; }
        public AnimatableFloat BaseEdgeBias { get; set; }
        public AnimatableFloat4 MetalColor { get; set; }
        public AnimatableFloat MetalRoughness { get; set; }
        public AnimatableFloat MetalCoverage { get; set; }
        public AnimatableFloat MetalDistribution { get; set; }
        public AnimatableFloat MetalFlakeAngleDistribution { get; set; }
        public AnimatableFloat ClearCoat { get; set; }
        public AnimatableFloat ClearCoatRoughness { get; set; }
        public AnimatableFloat4 ClearCoatColor { get; set; }
        public bool EnableFlakes { get; set; }
        public bool ShowClearCoatHighlight { get; set; }

        /// <summary>
        /// Returns the MetalColor instance itself, not a copy. The flakes give the paint its
        /// visible colour, while the base may be left dark.
        /// </summary>
        public override AnimatableFloat4 DefaultColor
        {
            get
            {
                return this.MetalColor;
            }
        }

        /// <summary>
        /// Starts as a mid-grey base with light metal, a thin white clear coat with its highlight
        /// shown, and flakes switched off.
        /// </summary>
        public MetallicPaintMaterialData()
        {
            this.BaseColor = new AnimatableFloat4 { DefaultValue = new Float4(.5f, .5f, .5f, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.BaseEdgeColor = new AnimatableFloat4 { DefaultValue = new Float4(.5f, .5f, .5f, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.BaseEdgeBias = new AnimatableFloat { DefaultValue = 2 };
            this.MetalColor = new AnimatableFloat4 { DefaultValue = new Float4(.9f, .9f, .9f, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.MetalRoughness = new AnimatableFloat { DefaultValue = 0.1f };
            this.MetalCoverage = new AnimatableFloat { DefaultValue = 0.2f };
            this.MetalDistribution = new AnimatableFloat { DefaultValue = 0.001f };
            this.MetalFlakeAngleDistribution = new AnimatableFloat { DefaultValue = 0.05f };
            this.ClearCoat = new AnimatableFloat { DefaultValue = 0.1f };
            this.ClearCoatRoughness = new AnimatableFloat { DefaultValue = 0.0055f };
            this.ClearCoatColor = new AnimatableFloat4 { DefaultValue = new Float4(1, 1, 1, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.EnableFlakes = false;
            this.ShowClearCoatHighlight = true;
        }

        /// <summary>
        /// Copies the name, the eight texture slots an exporter fills for non-DsPBR materials,
        /// each wrapper's DefaultValue (and ColorMode for colours) and both flags, without
        /// animation keys.
        /// </summary>
        public override MaterialData CloneWithoutAnimations()
        {
            return new MetallicPaintMaterialData
            {
                Name = this.Name,
                DiffuseTextureData = this.DiffuseTextureData?.Clone(),
                SpecularTextureData = this.SpecularTextureData?.Clone(),
                BumpTextureData = this.BumpTextureData?.Clone(),
                TransparencyTextureData = this.TransparencyTextureData?.Clone(),
                AnisotropicTextureData = this.AnisotropicTextureData?.Clone(),
                MetallicTextureData = this.MetallicTextureData?.Clone(),
                RoughnessTextureData = this.RoughnessTextureData?.Clone(),
                EmissionTextureData = this.EmissionTextureData?.Clone(),

                BaseColor = { DefaultValue = this.BaseColor.DefaultValue, ColorMode = this.BaseColor.ColorMode },
                BaseEdgeColor = { DefaultValue = this.BaseEdgeColor.DefaultValue, ColorMode = this.BaseEdgeColor.ColorMode },
                BaseEdgeBias = { DefaultValue = this.BaseEdgeBias.DefaultValue },
                MetalColor = { DefaultValue = this.MetalColor.DefaultValue, ColorMode = this.MetalColor.ColorMode },
                MetalRoughness = { DefaultValue = this.MetalRoughness.DefaultValue },
                MetalCoverage = { DefaultValue = this.MetalCoverage.DefaultValue },
                MetalDistribution = { DefaultValue = this.MetalDistribution.DefaultValue },
                MetalFlakeAngleDistribution = { DefaultValue = this.MetalFlakeAngleDistribution.DefaultValue },
                ClearCoat = { DefaultValue = this.ClearCoat.DefaultValue },
                ClearCoatRoughness = { DefaultValue = this.ClearCoatRoughness.DefaultValue },
                ClearCoatColor = { DefaultValue = this.ClearCoatColor.DefaultValue, ColorMode = this.ClearCoatColor.ColorMode },
                EnableFlakes = this.EnableFlakes,
                ShowClearCoatHighlight = this.ShowClearCoatHighlight
            };
        }
    }
}
