/*
 * Holds an emissive material: an animatable RGBA colour, exposed as DefaultColor, an animatable
 * intensity and a vertex-colour flag, with a copy that keeps static values but drops animations.
 */
namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;
    [Obfuscation(Exclude = true)]
    public class EmissiveMaterialData : MaterialData
    {
        public AnimatableFloat4 Color { get; set; }
        public AnimatableFloat Intensity { get; set; }
        public bool UseVertexColor { get; set; }

        public override AnimatableFloat4 DefaultColor
        {
            get
            {
                // Same object as Color, so edits through DefaultColor change this material's
                // colour.
                return this.Color;
            }
        }
        public EmissiveMaterialData()
        {
            // Colour starts as opaque black (0, 0, 0, 1); intensity below starts at 1.0.
            this.Color = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.Intensity = new AnimatableFloat { DefaultValue = 1.0f };
            this.UseVertexColor = false;
        }

        public override MaterialData CloneWithoutAnimations()
        {
            // Textures are cloned when set and stay null otherwise; Color = { ... } and Intensity
            // = { ... } write into the constructor's new objects, so default values and colour
            // mode carry over but animations do not.
            return new EmissiveMaterialData
            {
                Name = Name,
                DiffuseTextureData = DiffuseTextureData == null ? null : DiffuseTextureData.Clone(),
                SpecularTextureData = SpecularTextureData == null ? null : SpecularTextureData.Clone(),
                BumpTextureData = BumpTextureData == null ? null : BumpTextureData.Clone(),
                TransparencyTextureData = TransparencyTextureData == null ? null : TransparencyTextureData.Clone(),
                AnisotropicTextureData = AnisotropicTextureData == null ? null : AnisotropicTextureData.Clone(),
                Color = { DefaultValue = Color.DefaultValue, ColorMode = Color.ColorMode },
                Intensity = { DefaultValue = Intensity.DefaultValue },
                UseVertexColor = UseVertexColor
            };
        }
    }
}
