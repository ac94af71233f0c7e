namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;

    /// <summary>
    /// A plain (non-metallic) paint: a diffuse colour under a clear coat.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class PaintMaterialData : MaterialData
    {
        public AnimatableFloat4 DiffuseColor { get; set; }
        public AnimatableFloat ClearCoat { get; set; }
        public AnimatableFloat ClearCoatRoughness { get; set; }
        public bool ShowClearCoatHighlight { get; set; }

        /// <summary>
        /// Returns the DiffuseColor instance itself, not a copy.
        /// </summary>
        public override AnimatableFloat4 DefaultColor
        {
            get
            {
                return this.DiffuseColor;
            }
        }

        /// <summary>
        /// Starts as a mid-grey paint under a thin, smooth clear coat whose highlight is shown.
        /// </summary>
        public PaintMaterialData()
        {
            this.DiffuseColor = new AnimatableFloat4 { DefaultValue = new Float4(.5f, .5f, .5f, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.ClearCoat = new AnimatableFloat { DefaultValue = 0.2f };
            this.ClearCoatRoughness = new AnimatableFloat { DefaultValue = 0.005f };
            this.ShowClearCoatHighlight = true;
        }

        /// <summary>
        /// Copies the name, the eight texture slots an exporter fills for non-DsPBR materials, the
        /// static colour and values and the highlight flag, without animation keys.
        /// </summary>
        public override MaterialData CloneWithoutAnimations()
        {
            return new PaintMaterialData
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

                DiffuseColor = { DefaultValue = this.DiffuseColor.DefaultValue, ColorMode = this.DiffuseColor.ColorMode },
                ClearCoat = { DefaultValue = this.ClearCoat.DefaultValue },
                ClearCoatRoughness = { DefaultValue = this.ClearCoatRoughness.DefaultValue },
                ShowClearCoatHighlight = this.ShowClearCoatHighlight
            };
        }
    }
}
