/*
 * Describes a Look2 material for the exchange layer as animatable colours and values, plus plain
 * switches for reflection, Fresnel, transparency, anisotropy, flakes and blending. The constructor
 * creates every animatable member, so code copying values in or out can set DefaultValue without
 * null checks. DefaultColor exposes the diffuse colour to code that works with any MaterialData.
 * CloneWithoutAnimations builds a copy that keeps only each member's DefaultValue and the flags.
 */
using System.Reflection;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Common.Types.Animatable;

namespace Daldarix.Exchange.Scene.Types.Materials.Look2
{
    /// <summary>
    /// A material read from or written to a Look2 file. RootAttribute holds the file's attribute
    /// and value tree; the properties here are the exchange view of that tree, and the Look2
    /// utilities copy values between the two by property name.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class Look2MaterialData : MaterialData
    {
        /// <summary>
        /// Null until a tree is assigned or read from a file.
        /// </summary>
        public Look2AttributeData RootAttribute { get; set; }

        /// <summary>
        /// Each colour wrapper uses RGBA mode, and every default alpha is 1.
        /// </summary>
        public AnimatableFloat4 DiffuseColor { get; set; }
        public AnimatableFloat4 AmbientColor { get; set; }
        public AnimatableFloat4 EmissiveColor { get; set; }
        public AnimatableFloat4 SpecularColor { get; set; }
        public AnimatableFloat4 AbsorptionColor { get; set; }
        public AnimatableFloat Shininess { get; set; }
        public AnimatableFloat Transparency { get; set; }
        public AnimatableFloat EmissiveIntensity { get; set; }

        /// <summary>
        /// The blend modes keep their own values whatever EnableBlendAttributes says; turning the
        /// flag on leaves them as Src_Alpha and Zero unless set.
        /// </summary>
        public bool EnableBlendAttributes { get; set; }
        public Look2BlendModes SourceBlend { get; set; }
        public Look2BlendModes DestinationBlend { get; set; }

        /// <summary>
        /// Each IsActive flag is stored apart from the values it goes with, so turning a flag on
        /// leaves those values unchanged, for example reflectivity at 0.5.
        /// </summary>
        public bool ReflectionIsActive { get; set; }
        public AnimatableFloat Reflectivity { get; set; }
        public bool ReflectionDistortedByBump { get; set; }
        public bool ReflectionIsColored { get; set; }

        public bool FresnelIsActive { get; set; }
        public AnimatableFloat3 FresnelParameters { get; set; }

        public bool TransparencyIsActive { get; set; }
        public AnimatableFloat IndexOfRefraction { get; set; }
        public bool TransparencySingleSided { get; set; }
        public AnimatableFloat TransparencySurfaceThickness { get; set; }
        public AnimatableFloat TransparencyAbsorptionDistance { get; set; }

        public bool AnisotropyIsActive { get; set; }
        public AnimatableFloat Anisotropy { get; set; }
        public AnimatableFloat AnisotropyRotationDegrees { get; set; }

        public bool EnableFlakes { get; set; }
        public AnimatableFloat FlakeSize { get; set; }

        /// <summary>
        /// Returns the DiffuseColor instance itself, not a copy.
        /// </summary>
        public override AnimatableFloat4 DefaultColor
        {
            // Because the same instance is returned, setting DefaultValue on the result changes
            // DiffuseColor.
            get
            {
                return this.DiffuseColor;
            }
        }

        /// <summary>
        /// Starts with the values a Look2 file implies when it leaves them out: a light grey
        /// diffuse colour, shininess 30, reflection, Fresnel, transparency, anisotropy, flakes and
        /// blending all switched off.
        /// </summary>
        public Look2MaterialData()
        {
            // Every wrapper is a new instance, so two materials never share one.
            this.DiffuseColor = new AnimatableFloat4 { DefaultValue = new Float4(.8f, .8f, .8f, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.AmbientColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.EmissiveColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.SpecularColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.AbsorptionColor = new AnimatableFloat4 { DefaultValue = new Float4(1, 1, 1, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.Shininess = new AnimatableFloat { DefaultValue = 30 };
            this.Transparency = new AnimatableFloat { DefaultValue = 0 };
            this.EmissiveIntensity = new AnimatableFloat { DefaultValue = 1 };
            this.EnableBlendAttributes = false;
            this.SourceBlend = Look2BlendModes.Src_Alpha;
            this.DestinationBlend = Look2BlendModes.Zero;
            this.ReflectionIsActive = false;
            this.Reflectivity = new AnimatableFloat { DefaultValue = 0.5f };
            // ReflectionDistortedByBump is the only switch that starts true.
            this.ReflectionDistortedByBump = true;
            this.ReflectionIsColored = false;
            this.FresnelIsActive = false;
            this.FresnelParameters = new AnimatableFloat3 { DefaultValue = new Float3(0.04f, 0.96f, 5) };
            this.TransparencyIsActive = false;
            this.IndexOfRefraction = new AnimatableFloat { DefaultValue = 1 };
            this.TransparencySingleSided = false;
            this.TransparencySurfaceThickness = new AnimatableFloat { DefaultValue = 5 };
            this.TransparencyAbsorptionDistance = new AnimatableFloat { DefaultValue = 1 };
            this.AnisotropyIsActive = false;
            this.Anisotropy = new AnimatableFloat { DefaultValue = 1 };
            this.AnisotropyRotationDegrees = new AnimatableFloat { DefaultValue = 0 };
            this.EnableFlakes = false;
            this.FlakeSize = new AnimatableFloat { DefaultValue = 50 };
        }

        /// <summary>
        /// Copies the name, the five texture slots a Look2 file carries, every static value and
        /// flag, without animation keys. The clone shares this material's RootAttribute tree
        /// rather than copying it.
        /// </summary>
        public override MaterialData CloneWithoutAnimations()
        {
            // Nested initializers such as DiffuseColor = { ... } set members on the wrappers the
            // new instance's constructor just created instead of assigning new wrappers. Each
            // wrapper therefore receives only DefaultValue and, for colours, ColorMode, and
            // animation keys are never carried over. Null texture slots stay null. Because the
            // tree is shared, edits to it through either material show in both. A property added
            // to this class is not copied until it is listed here too.
            return new Look2MaterialData
            {
                Name = this.Name,
                RootAttribute = this.RootAttribute,
                DiffuseTextureData = this.DiffuseTextureData?.Clone(),
                SpecularTextureData = this.SpecularTextureData?.Clone(),
                BumpTextureData = this.BumpTextureData?.Clone(),
                TransparencyTextureData = this.TransparencyTextureData?.Clone(),
                AnisotropicTextureData = this.AnisotropicTextureData?.Clone(),

                DiffuseColor = { DefaultValue = this.DiffuseColor.DefaultValue, ColorMode = this.DiffuseColor.ColorMode },
                AmbientColor = { DefaultValue = this.AmbientColor.DefaultValue, ColorMode = this.AmbientColor.ColorMode },
                EmissiveColor = { DefaultValue = this.EmissiveColor.DefaultValue, ColorMode = this.EmissiveColor.ColorMode },
                SpecularColor = { DefaultValue = this.SpecularColor.DefaultValue, ColorMode = this.SpecularColor.ColorMode },
                AbsorptionColor = { DefaultValue = this.AbsorptionColor.DefaultValue, ColorMode = this.AbsorptionColor.ColorMode },
                Shininess = { DefaultValue = this.Shininess.DefaultValue },
                Transparency = { DefaultValue = this.Transparency.DefaultValue },
                EmissiveIntensity = { DefaultValue = this.EmissiveIntensity.DefaultValue },
                EnableBlendAttributes = this.EnableBlendAttributes,
                SourceBlend = this.SourceBlend,
                DestinationBlend = this.DestinationBlend,
                ReflectionIsActive = this.ReflectionIsActive,
                Reflectivity = { DefaultValue = this.Reflectivity.DefaultValue },
                ReflectionDistortedByBump = this.ReflectionDistortedByBump,
                ReflectionIsColored = this.ReflectionIsColored,
                FresnelIsActive = this.FresnelIsActive,
                FresnelParameters = { DefaultValue = this.FresnelParameters.DefaultValue },
                TransparencyIsActive = this.TransparencyIsActive,
                IndexOfRefraction = { DefaultValue = this.IndexOfRefraction.DefaultValue },
                TransparencySingleSided = this.TransparencySingleSided,
                TransparencySurfaceThickness = { DefaultValue = this.TransparencySurfaceThickness.DefaultValue },
                TransparencyAbsorptionDistance = { DefaultValue = this.TransparencyAbsorptionDistance.DefaultValue },
                AnisotropyIsActive = this.AnisotropyIsActive,
                Anisotropy = { DefaultValue = this.Anisotropy.DefaultValue },
                AnisotropyRotationDegrees = { DefaultValue = this.AnisotropyRotationDegrees.DefaultValue },
                EnableFlakes = this.EnableFlakes,
                FlakeSize = { DefaultValue = this.FlakeSize.DefaultValue }
            };
        }
    }
}
