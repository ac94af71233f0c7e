/*
 * Holds a solid-colour material: an animatable RGBA colour, exposed as DefaultColor, and a
 * vertex-colour flag, with a copy that keeps static values but drops animations.
 */
namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public class ColorMaterialData : MaterialData
    {
        public AnimatableFloat4 Color { get; set; }
        public bool UseVertexColor { get; set; }

        public override AnimatableFloat4 DefaultColor
        {
            get
            {
                // Returns the same Color object, not a copy, so edits through DefaultColor change
                // this material.
                return this.Color;
            }
        }

        public ColorMaterialData()
        {
            // Starts as opaque black: (0, 0, 0, 1).
            this.Color = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.UseVertexColor = false;
        }

        public override MaterialData CloneWithoutAnimations()
        {
            // Each texture is cloned if set; Color = { ... } fills the AnimatableFloat4 made by
            // the constructor, keeping default value and mode but no animation.
            return new ColorMaterialData
            {
                Name = Name,
                DiffuseTextureData = DiffuseTextureData == null ? null: DiffuseTextureData.Clone(),
                SpecularTextureData = SpecularTextureData == null ? null : SpecularTextureData.Clone(),
                BumpTextureData = BumpTextureData == null ? null : BumpTextureData.Clone(),
                TransparencyTextureData = TransparencyTextureData == null ? null : TransparencyTextureData.Clone(),
                AnisotropicTextureData = AnisotropicTextureData == null ? null : AnisotropicTextureData.Clone(),

                Color = { DefaultValue = Color.DefaultValue, ColorMode = Color.ColorMode },
                UseVertexColor = UseVertexColor
            };
        }
    }
}
