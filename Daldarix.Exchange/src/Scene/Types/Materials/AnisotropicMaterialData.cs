/*
 * Describes an anisotropic material whose colors, two roughness values, refraction index and
 * anisotropy rotation are each animatable values. The constructor gives every one of them a
 * default. CloneWithoutAnimations builds a copy that keeps those defaults and the texture settings
 * but leaves animation data behind.
 */
using System.Reflection;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Common.Types.Animatable;

namespace Daldarix.Exchange.Scene.Types.Materials
{
    [Obfuscation(Exclude=true)]
    public class AnisotropicMaterialData : MaterialData
    {
        public AnimatableFloat4 DiffuseColor { get; set; }
        public AnimatableFloat4 SpecularColor { get; set; }
        public AnimatableFloat RoughnessX { get; set; }
        public AnimatableFloat RoughnessY { get; set; }
        public AnimatableFloat IndexOfRefraction { get; set; }
        public AnimatableFloat AnisotropyRotation { get; set; }
        
        /// <summary>
        /// Returns the same DiffuseColor instance, not a copy, so a change made through either
        /// property shows in both.
        /// </summary>
        public override AnimatableFloat4 DefaultColor => DiffuseColor;

        /// <summary>
        /// Each animatable must be created here, because CloneWithoutAnimations writes into these
        /// objects with nested initializers instead of replacing them; a null property would throw
        /// there.
        /// </summary>
        public AnisotropicMaterialData()
        {
            DiffuseColor = new AnimatableFloat4 { DefaultValue = new Float4(0.4f,0.4f,0.4f,1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            SpecularColor = new AnimatableFloat4 { DefaultValue = new Float4(0.7f,0.7f,0.7f,1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            RoughnessX = new AnimatableFloat { DefaultValue = 0.05f };
            RoughnessY = new AnimatableFloat { DefaultValue = 0.2f };
            IndexOfRefraction = new AnimatableFloat { DefaultValue = 17.94427f };
            AnisotropyRotation = new AnimatableFloat { DefaultValue = 0f };            
        }

        public override MaterialData CloneWithoutAnimations()
        {
            // Nested initializers copy only DefaultValue and ColorMode into the new instance's own
            // animatables. Null texture data stays null, and the rest is copied shallowly through
            // TextureData.Clone.
            return new AnisotropicMaterialData
            {
                Name = Name,
                DiffuseTextureData = DiffuseTextureData?.Clone(),
                SpecularTextureData = SpecularTextureData?.Clone(),
                BumpTextureData = BumpTextureData?.Clone(),
                TransparencyTextureData = TransparencyTextureData?.Clone(),
                AnisotropicTextureData = AnisotropicTextureData?.Clone(),

                DiffuseColor = { DefaultValue = DiffuseColor.DefaultValue, ColorMode = DiffuseColor.ColorMode },
                SpecularColor = { DefaultValue = SpecularColor.DefaultValue, ColorMode = SpecularColor.ColorMode },
                RoughnessX = { DefaultValue = RoughnessX.DefaultValue },
                RoughnessY = { DefaultValue = RoughnessY.DefaultValue },
                IndexOfRefraction = { DefaultValue = IndexOfRefraction.DefaultValue },
                AnisotropyRotation = { DefaultValue = AnisotropyRotation.DefaultValue },
            };
        }
    }
}
