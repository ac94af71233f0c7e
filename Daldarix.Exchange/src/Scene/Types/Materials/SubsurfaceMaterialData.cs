namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;

    /// <summary>
    /// A translucent body that scatters light inside (wax, skin, milky plastics). DiffuseColor is
    /// the colour light takes on inside the body and SpecularColor that of the surface reflection.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class SubsurfaceMaterialData : MaterialData
    {
        public AnimatableFloat4 DiffuseColor { get; set; }
        public AnimatableFloat4 SpecularColor { get; set; }
        public AnimatableFloat ScatteringCoefficient { get; set; }
        public AnimatableFloat Roughness { get; set; }
        public AnimatableFloat IndexOfRefraction { get; set; }
        public AnimatableFloat ColorDensity { get; set; }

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
        /// Starts as a smooth, nearly white body with a white surface reflection and light
        /// scattering.
        /// </summary>
        public SubsurfaceMaterialData()
        {
            this.DiffuseColor = new AnimatableFloat4 { DefaultValue = new Float4(.95f, .95f, .95f, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.SpecularColor = new AnimatableFloat4 { DefaultValue = new Float4(1, 1, 1, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.ScatteringCoefficient = new AnimatableFloat { DefaultValue = 0.1f };
            this.Roughness = new AnimatableFloat { DefaultValue = 0 };
            this.IndexOfRefraction = new AnimatableFloat { DefaultValue = 1.2f };
            this.ColorDensity = new AnimatableFloat { DefaultValue = 0.25f };
        }

        /// <summary>
        /// Copies the name, the eight texture slots an exporter fills for non-DsPBR materials and
        /// the static colours and values, without animation keys.
        /// </summary>
        public override MaterialData CloneWithoutAnimations()
        {
            return new SubsurfaceMaterialData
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
                SpecularColor = { DefaultValue = this.SpecularColor.DefaultValue, ColorMode = this.SpecularColor.ColorMode },
                ScatteringCoefficient = { DefaultValue = this.ScatteringCoefficient.DefaultValue },
                Roughness = { DefaultValue = this.Roughness.DefaultValue },
                IndexOfRefraction = { DefaultValue = this.IndexOfRefraction.DefaultValue },
                ColorDensity = { DefaultValue = this.ColorDensity.DefaultValue }
            };
        }
    }
}
