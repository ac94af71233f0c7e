/*
 * Describes a physically based material for the exchange layer as animatable colours and scalars,
 * plus a workflow switch and a two-sided flag. The constructor creates every wrapper, so
 * DefaultValue can be set without null checks. DefaultColor exposes BaseColor to code that handles
 * any MaterialData. CloneWithoutAnimations rebuilds a static copy from each wrapper's
 * DefaultValue.
 */
namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;

    /// <summary>
    /// A physically based material in either the metal-rough or the specular-glossiness
    /// workflow. Workflow tells readers which of PbrMetallic or PbrSpecularColor applies.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class PbrMaterialData : MaterialData
    {
        [Obfuscation(Exclude = true)]
        public enum WorkflowEnum
        {
            MetalRough,
            SpecGloss
        }

        /// <summary>
        /// The values for both workflows are always kept, so changing Workflow discards nothing.
        /// </summary>
        public WorkflowEnum Workflow { get; set; }
        public AnimatableFloat4 BaseColor { get; set; }
        public AnimatableFloat4 PbrSpecularColor { get; set; }
        public AnimatableFloat4 EmissiveColor { get; set; }
        public AnimatableFloat4 TransparencyColor { get; set; }
        public AnimatableFloat PbrMetallic { get; set; }
        public AnimatableFloat PbrRoughness { get; set; }
        public AnimatableFloat PbrTransparency { get; set; }
        public AnimatableFloat PbrClearcoatAmount { get; set; }
        public AnimatableFloat PbrClearcoatRoughness { get; set; }
        /// <summary>
        /// PbrIor starts at 1.5 and PbrColorDensity at 0.25; every other scalar starts at 0.
        /// </summary>
        public AnimatableFloat PbrIor { get; set; }
        public AnimatableFloat PbrColorDensity { get; set; }
        public AnimatableFloat PbrIntensity { get; set; }
        public bool PbrTwoSidedRendering { get; set; }

        /// <summary>
        /// Returns the BaseColor instance itself, not a copy.
        /// </summary>
        public override AnimatableFloat4 DefaultColor
        {
            // Because this is the same instance as BaseColor, writing DefaultValue through it
            // changes the base colour.
            get
            {
                return this.BaseColor;
            }
        }

        /// <summary>
        /// Starts in the metal-rough workflow as an opaque, smooth, non-metallic mid-grey without
        /// clear coat or emission.
        /// </summary>
        public PbrMaterialData()
        {
            this.Workflow = WorkflowEnum.MetalRough;
            this.BaseColor = new AnimatableFloat4 { DefaultValue = new Float4(.5f, .5f, .5f, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            // The specular and transparency colours start as opaque white and the emissive colour
            // as opaque black.
            this.PbrSpecularColor = new AnimatableFloat4 { DefaultValue = new Float4(1, 1, 1, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.EmissiveColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.TransparencyColor = new AnimatableFloat4 { DefaultValue = new Float4(1, 1, 1, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.PbrMetallic = new AnimatableFloat { DefaultValue = 0 };
            this.PbrRoughness = new AnimatableFloat { DefaultValue = 0 };
            this.PbrTransparency = new AnimatableFloat { DefaultValue = 0 };
            this.PbrClearcoatAmount = new AnimatableFloat { DefaultValue = 0 };
            this.PbrClearcoatRoughness = new AnimatableFloat { DefaultValue = 0 };
            this.PbrIor = new AnimatableFloat { DefaultValue = 1.5f };
            this.PbrColorDensity = new AnimatableFloat { DefaultValue = 0.25f };
            this.PbrIntensity = new AnimatableFloat { DefaultValue = 0 };
            this.PbrTwoSidedRendering = false;
        }

        /// <summary>
        /// Copies the name, the workflow, the eight texture slots an exporter fills for non-DsPBR
        /// materials, each wrapper's DefaultValue (and ColorMode for colours) and the two-sided
        /// flag, without animation keys.
        /// </summary>
        public override MaterialData CloneWithoutAnimations()
        {
            // Nested initializers set values on the wrappers that the clone's constructor created,
            // so the clone never shares a wrapper with this material, and animation keys are not
            // carried over. Null texture slots stay null, and filled ones are copied through
            // TextureData.Clone. A property added to this class is not copied until it is listed
            // here too.
            return new PbrMaterialData
            {
                Name = this.Name,
                Workflow = this.Workflow,
                DiffuseTextureData = this.DiffuseTextureData?.Clone(),
                SpecularTextureData = this.SpecularTextureData?.Clone(),
                BumpTextureData = this.BumpTextureData?.Clone(),
                TransparencyTextureData = this.TransparencyTextureData?.Clone(),
                AnisotropicTextureData = this.AnisotropicTextureData?.Clone(),
                MetallicTextureData = this.MetallicTextureData?.Clone(),
                RoughnessTextureData = this.RoughnessTextureData?.Clone(),
                EmissionTextureData = this.EmissionTextureData?.Clone(),

                BaseColor = { DefaultValue = this.BaseColor.DefaultValue, ColorMode = this.BaseColor.ColorMode },
                PbrSpecularColor = { DefaultValue = this.PbrSpecularColor.DefaultValue, ColorMode = this.PbrSpecularColor.ColorMode },
                EmissiveColor = { DefaultValue = this.EmissiveColor.DefaultValue, ColorMode = this.EmissiveColor.ColorMode },
                TransparencyColor = { DefaultValue = this.TransparencyColor.DefaultValue, ColorMode = this.TransparencyColor.ColorMode },
                PbrMetallic = { DefaultValue = this.PbrMetallic.DefaultValue },
                PbrRoughness = { DefaultValue = this.PbrRoughness.DefaultValue },
                PbrTransparency = { DefaultValue = this.PbrTransparency.DefaultValue },
                PbrClearcoatAmount = { DefaultValue = this.PbrClearcoatAmount.DefaultValue },
                PbrClearcoatRoughness = { DefaultValue = this.PbrClearcoatRoughness.DefaultValue },
                PbrIor = { DefaultValue = this.PbrIor.DefaultValue },
                PbrColorDensity = { DefaultValue = this.PbrColorDensity.DefaultValue },
                PbrIntensity = { DefaultValue = this.PbrIntensity.DefaultValue },
                PbrTwoSidedRendering = this.PbrTwoSidedRendering
            };
        }
    }
}
