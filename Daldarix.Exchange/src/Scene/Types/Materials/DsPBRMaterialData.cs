/*
 * Holds the parameters of a physically based material, most of them animatable wrappers whose
 * DefaultValue is the static value, next to texture and name members that come from the base type.
 * A member gets its starting wrapper in one of three ways: the constructor assigns it, a lazy
 * getter builds one with its own fallback when the backing field is null, or a plain auto-property
 * keeps whatever was last assigned, null included. CloneWithoutAnimations depends on that setup.
 * It first runs the constructor of a new instance, then writes static values into wrappers that
 * already exist there, so every member it copies must have a wrapper before the copy starts.
 * Reading any lazy property, on the source or the new instance, changes that object by filling its
 * backing field.
 */
namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;

    /// <summary>
    /// A physically based material. The constructor's defaults take precedence over the lazy
    /// defaults in the getters. Many members are animatable wrappers whose DefaultValue holds the
    /// static value.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class DsPBRMaterialData : MaterialData
    {
        /// <summary>
        /// Set to "basic" by the constructor and copied as is by CloneWithoutAnimations; nothing in
        /// this type checks its value.
        /// </summary>
        public string MaterialSubType { get; set; }

        /// <summary>
        /// Returns the BaseColor instance itself, so changing the returned object changes this
        /// material's base color.
        /// </summary>
        public override AnimatableFloat4 DefaultColor
        {
            get
            {
                // BaseColor is a plain auto-property with no fallback, so if BaseColor was set to
                // null this getter returns null too.
                return this.BaseColor;
            }
        }

        /// <summary>
        /// Never initialised here, so it stays null unless set. CloneWithoutAnimations does not
        /// carry it over.
        /// </summary>
        public AnimatableFloat3 ReflectionColor { get; set; }

        /// <summary>
        /// Neither the constructor nor CloneWithoutAnimations touches this, so it stays null unless
        /// set, and a clone never has one.
        /// </summary>
        public AnimatableFloat3 ClearCoatColor { get; set; }


        /// <summary>
        /// Starts as grey (0.5, 0.5, 0.5, 1) in RGBA mode. Assigning null makes
        /// CloneWithoutAnimations throw NullReferenceException when it reads
        /// this.BaseColor.DefaultValue on the source.
        /// </summary>
        public AnimatableFloat4 BaseColor { get; set; }

        /// <summary>
        /// Starts white (1, 1, 1, 1) in RGBA mode; the clone copies both its DefaultValue and its
        /// ColorMode.
        /// </summary>
        public AnimatableFloat4 PbrSpecularColor { get; set; }

        /// <summary>
        /// Starts at 0 from the constructor; as a plain auto-property it has no lazy fallback, so
        /// after a null assignment the clone's read of its DefaultValue throws.
        /// </summary>
        public AnimatableFloat PbrMetallic { get; set; }

        /// <summary>
        /// The lazily created properties below never return null. Assigning null makes the next
        /// read create a fresh wrapper with the getter's default. That default can differ from the
        /// constructor's value, which is what a new instance starts with.
        /// </summary>
        protected AnimatableFloat pbrSpecular;
        /// <summary>
        /// The constructor never assigns this one, so a new material gets its value only from the
        /// lazy getter on first read, which is 1.
        /// </summary>
        public AnimatableFloat PbrSpecular
        {
            get
            {
                if (this.pbrSpecular == null)
                {
                    // Example: on a new material, reading PbrSpecular.DefaultValue runs this line
                    // once and returns 1; later reads return the same wrapper until null is
                    // assigned again.
                    this.pbrSpecular = new AnimatableFloat { DefaultValue = 1 };
                }

                return this.pbrSpecular;
            }
            set
            {
                this.pbrSpecular = value;
            }
        }

        /// <summary>
        /// The getter's fallback of 0.3 only applies after null is assigned. The constructor sets
        /// roughness to 0, so a new material reads 0.
        /// </summary>
        protected AnimatableFloat pbrRoughness;
        public AnimatableFloat PbrRoughness
        {
            get
            {
                if (this.pbrRoughness == null)
                {
                    this.pbrRoughness = new AnimatableFloat { DefaultValue = 0.3f };
                }

                return this.pbrRoughness;
            }
            set
            {
                this.pbrRoughness = value;
            }
        }

        /// <summary>
        /// Backing fields are protected, so a subclass that reads a field directly sees null where
        /// the property would have created a wrapper.
        /// </summary>
        protected AnimatableFloat pbrTransparency;
        /// <summary>
        /// Not set by the constructor; the first read creates a wrapper holding 0, and the clone
        /// copies only that value.
        /// </summary>
        public AnimatableFloat PbrTransparency
        {
            get
            {
                if (this.pbrTransparency == null)
                {
                    this.pbrTransparency = new AnimatableFloat { DefaultValue = 0 };
                }

                return this.pbrTransparency;
            }
            set
            {
                this.pbrTransparency = value;
            }
        }

        protected AnimatableFloat4 sheenColor;
        /// <summary>
        /// Not set by the constructor. The fallback is black (0, 0, 0, 1) and sets no ColorMode, so
        /// the mode is whatever a new AnimatableFloat4 starts with.
        /// </summary>
        public AnimatableFloat4 SheenColor
        {
            get
            {
                if (this.sheenColor == null)
                {
                    this.sheenColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1) };
                }

                return this.sheenColor;
            }
            set
            {
                this.sheenColor = value;
            }
        }

        protected AnimatableFloat sheenRoughness;
        /// <summary>
        /// Not set by the constructor, so a new material reads 0.5 from this fallback.
        /// </summary>
        public AnimatableFloat SheenRoughness
        {
            get
            {
                if (this.sheenRoughness == null)
                {
                    this.sheenRoughness = new AnimatableFloat { DefaultValue = 0.5f };
                }

                return this.sheenRoughness;
            }
            set
            {
                this.sheenRoughness = value;
            }
        }

        protected AnimatableFloat pbrClearcoatAmount;
        /// <summary>
        /// The constructor and the fallback both give 0, so assigning null and reading again yields
        /// the same value, only in a new wrapper.
        /// </summary>
        public AnimatableFloat PbrClearcoatAmount
        {
            get
            {
                if (this.pbrClearcoatAmount == null)
                {
                    this.pbrClearcoatAmount = new AnimatableFloat { DefaultValue = 0 };
                }

                return this.pbrClearcoatAmount;
            }
            set
            {
                this.pbrClearcoatAmount = value;
            }
        }

        protected AnimatableFloat pbrClearcoatRoughness;
        /// <summary>
        /// Not set by the constructor, so a new material reads 1 from this fallback.
        /// </summary>
        public AnimatableFloat PbrClearcoatRoughness
        {
            get
            {
                if (this.pbrClearcoatRoughness == null)
                {
                    this.pbrClearcoatRoughness = new AnimatableFloat { DefaultValue = 1 };
                }

                return this.pbrClearcoatRoughness;
            }
            set
            {
                this.pbrClearcoatRoughness = value;
            }
        }

        protected AnimatableFloat anisotropy;
        /// <summary>
        /// The constructor and the fallback agree on 0.
        /// </summary>
        public AnimatableFloat Anisotropy
        {
            get
            {
                if (this.anisotropy == null)
                {
                    this.anisotropy = new AnimatableFloat { DefaultValue = 0 };
                }

                return this.anisotropy;
            }
            set
            {
                this.anisotropy = value;
            }
        }

        protected AnimatableFloat anisotropyRotation;
        /// <summary>
        /// The constructor and the fallback agree on 0, as with Anisotropy.
        /// </summary>
        public AnimatableFloat AnisotropyRotation
        {
            get
            {
                if (this.anisotropyRotation == null)
                {
                    this.anisotropyRotation = new AnimatableFloat { DefaultValue = 0 };
                }

                return this.anisotropyRotation;
            }
            set
            {
                this.anisotropyRotation = value;
            }
        }

        protected AnimatableFloat pbrTwoSidedRendering;
        /// <summary>
        /// An animatable float rather than a bool; not set by the constructor, so a new material
        /// reads 1 from this fallback.
        /// </summary>
        public AnimatableFloat PbrTwoSidedRendering
        {
            get
            {
                if (this.pbrTwoSidedRendering == null)
                {
                    this.pbrTwoSidedRendering = new AnimatableFloat { DefaultValue = 1 };
                }

                return this.pbrTwoSidedRendering;
            }
            set
            {
                this.pbrTwoSidedRendering = value;
            }
        }

        protected AnimatableFloat pbrIor;
        /// <summary>
        /// Not set by the constructor, so a new material reads 1 here.
        /// </summary>
        public AnimatableFloat PbrIor
        {
            get
            {
                if (this.pbrIor == null)
                {
                    this.pbrIor = new AnimatableFloat { DefaultValue = 1 };
                }

                return this.pbrIor;
            }
            set
            {
                this.pbrIor = value;
            }
        }

        /// <summary>
        /// The thin film properties are plain auto-properties. They hold the constructor's
        /// instances but return null if set to null, unlike the lazy properties.
        /// </summary>
        public AnimatableFloat ThinFilmAmount { get; set; }

        /// <summary>
        /// Starts at 0 from the constructor; CloneWithoutAnimations reads
        /// this.ThinFilmThickness.DefaultValue directly, so a null value throws there.
        /// </summary>
        public AnimatableFloat ThinFilmThickness { get; set; }

        /// <summary>
        /// Starts at 0 from the constructor and behaves like ThinFilmThickness when null.
        /// </summary>
        public AnimatableFloat ThinFilmIOR { get; set; }

        /// <summary>
        /// The constructor starts it at 0. With no lazy getter, the clone's nested initializer
        /// depends on that constructor assignment on the new instance, and the clone's read on the
        /// source throws if it was set to null.
        /// </summary>
        public AnimatableFloat SubSurfaceAnisotropy { get; set; }

        protected AnimatableFloat4 translucencyColor;
        /// <summary>
        /// The constructor starts it black in RGBA mode, while the fallback is white with no
        /// ColorMode. The clone copies DefaultValue only, so a clone always keeps the constructor's
        /// RGBA mode, whatever mode the source had.
        /// </summary>
        public AnimatableFloat4 TranslucencyColor
        {
            get
            {
                if (this.translucencyColor == null)
                {
                    this.translucencyColor = new AnimatableFloat4 { DefaultValue = new Float4(1, 1, 1, 1) };
                }

                return this.translucencyColor;
            }
            set
            {
                this.translucencyColor = value;
            }
        }

        protected AnimatableFloat pbrColorDensity;
        /// <summary>
        /// Not set by the constructor, so a new material reads 1 from this fallback.
        /// </summary>
        public AnimatableFloat PbrColorDensity
        {
            get
            {
                if (this.pbrColorDensity == null)
                {
                    this.pbrColorDensity = new AnimatableFloat { DefaultValue = 1 };
                }

                return this.pbrColorDensity;
            }
            set
            {
                this.pbrColorDensity = value;
            }
        }

        /// <summary>
        /// The getter's white fallback only appears after null is assigned. A new instance starts
        /// black with an emission value of 0 (see the constructor).
        /// </summary>
        protected AnimatableFloat4 emissiveColor;
        public AnimatableFloat4 EmissiveColor
        {
            get
            {
                if (this.emissiveColor == null)
                {
                    this.emissiveColor = new AnimatableFloat4 { DefaultValue = new Float4(1, 1, 1, 1) };
                }

                return this.emissiveColor;
            }
            set
            {
                this.emissiveColor = value;
            }
        }

        protected AnimatableFloat emissionValue;
        /// <summary>
        /// The constructor sets 0, so a new material reads 0. After a null assignment the next read
        /// gives 1, which differs from the new-instance value.
        /// </summary>
        public AnimatableFloat EmissionValue
        {
            get
            {
                if (this.emissionValue == null)
                {
                    this.emissionValue = new AnimatableFloat { DefaultValue = 1 };
                }

                return this.emissionValue;
            }
            set
            {
                this.emissionValue = value;
            }
        }

        protected AnimatableInteger emissionMode;
        /// <summary>
        /// An integer wrapper, not set by the constructor, so a new material reads 0 here; no range
        /// is enforced on the value.
        /// </summary>
        public AnimatableInteger EmissionMode
        {
            get
            {
                if (this.emissionMode == null)
                {
                    this.emissionMode = new AnimatableInteger { DefaultValue = 0 };
                }

                return this.emissionMode;
            }
            set
            {
                this.emissionMode = value;
            }
        }

        protected AnimatableBool isEmissionNormalized;
        /// <summary>
        /// Not set by the constructor; the first read creates it as false.
        /// </summary>
        public AnimatableBool IsEmissionNormalized
        {
            get
            {
                if (this.isEmissionNormalized == null)
                {
                    this.isEmissionNormalized = new AnimatableBool { DefaultValue = false };
                }

                return this.isEmissionNormalized;
            }
            set
            {
                this.isEmissionNormalized = value;
            }
        }

        protected AnimatableBool isThinWalled;
        /// <summary>
        /// Not set by the constructor; the first read creates it as false, and the clone copies
        /// only that bool.
        /// </summary>
        public AnimatableBool IsThinWalled
        {
            get
            {
                if (this.isThinWalled == null)
                {
                    this.isThinWalled = new AnimatableBool { DefaultValue = false };
                }

                return this.isThinWalled;
            }
            set
            {
                this.isThinWalled = value;
            }
        }

        protected AnimatableFloat pbrIntensity;
        /// <summary>
        /// Not set by the constructor, so a new material reads 1; the clone copies it after every
        /// other wrapper.
        /// </summary>
        public AnimatableFloat PbrIntensity
        {
            get
            {
                if (this.pbrIntensity == null)
                {
                    this.pbrIntensity = new AnimatableFloat { DefaultValue = 1 };
                }
                return this.pbrIntensity;
            }
            set
            {
                this.pbrIntensity = value;
            }
        }

        /// <summary>
        /// A plain flag, not animatable. CloneWithoutAnimations copies its value.
        /// </summary>
        public bool EnableFlakes { get; set; }

        protected AnimatableFloat metalRoughness;
        /// <summary>
        /// Not set by the constructor; the fallback is 0.
        /// </summary>
        public AnimatableFloat MetalRoughness
        {
            get
            {
                if (this.metalRoughness == null)
                {
                    this.metalRoughness = new AnimatableFloat { DefaultValue = 0 };
                }

                return this.metalRoughness;
            }
            set
            {
                this.metalRoughness = value;
            }
        }

        protected AnimatableFloat metalDistribution;
        /// <summary>
        /// The lazy default is 1, but the constructor sets 0, so a new material reads 0.
        /// </summary>
        public AnimatableFloat MetalDistribution
        {
            get
            {
                if (this.metalDistribution == null)
                {
                    this.metalDistribution = new AnimatableFloat { DefaultValue = 1 };
                }

                return this.metalDistribution;
            }
            set
            {
                this.metalDistribution = value;
            }
        }

        protected AnimatableFloat metalFlakeAngleDistribution;
        /// <summary>
        /// Not set by the constructor; the fallback is 0.
        /// </summary>
        public AnimatableFloat MetalFlakeAngleDistribution
        {
            get
            {
                if (this.metalFlakeAngleDistribution == null)
                {
                    this.metalFlakeAngleDistribution = new AnimatableFloat { DefaultValue = 0 };
                }

                return this.metalFlakeAngleDistribution;
            }
            set
            {
                this.metalFlakeAngleDistribution = value;
            }
        }

        protected AnimatableFloat metalCoverage;
        /// <summary>
        /// The constructor and the fallback agree on 0.
        /// </summary>
        public AnimatableFloat MetalCoverage
        {
            get
            {
                if (this.metalCoverage == null)
                {
                    this.metalCoverage = new AnimatableFloat { DefaultValue = 0 };
                }

                return this.metalCoverage;
            }
            set
            {
                this.metalCoverage = value;
            }
        }

        protected AnimatableFloat4 metalFlakeColor;
        /// <summary>
        /// Created as white by the getter after a null assignment, but the constructor starts it
        /// black.
        /// </summary>
        public AnimatableFloat4 MetalFlakeColor
        {
            get
            {
                if (this.metalFlakeColor == null)
                {
                    // Unlike SheenColor and TranslucencyColor, this fallback sets ColorMode to
                    // Rgba explicitly.
                    this.metalFlakeColor = new AnimatableFloat4 { DefaultValue = new Float4(1, 1, 1, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
                }

                return this.metalFlakeColor;
            }
            set
            {
                this.metalFlakeColor = value;
            }
        }


        /// <summary>
        /// Never initialised here and not cloned, so it is null unless set.
        /// </summary>
        public AnimatableFloat3 SpecularColor { get; set; }

        protected AnimatableFloat4 flipFlopColor;
        /// <summary>
        /// Not set by the constructor, so the first read creates it white in RGBA mode. The clone
        /// copies both DefaultValue and ColorMode.
        /// </summary>
        public AnimatableFloat4 FlipFlopColor
        {
            get
            {
                if (this.flipFlopColor == null)
                {
                    this.flipFlopColor = new AnimatableFloat4 { DefaultValue = new Float4(1, 1, 1, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
                }

                return this.flipFlopColor;
            }
            set
            {
                this.flipFlopColor = value;
            }
        }

        protected AnimatableFloat flipFlopAmount;
        /// <summary>
        /// Not set by the constructor; the fallback is 0.
        /// </summary>
        public AnimatableFloat FlipFlopAmount
        {
            get
            {
                if (this.flipFlopAmount == null)
                {
                    this.flipFlopAmount = new AnimatableFloat { DefaultValue = 0 };
                }

                return this.flipFlopAmount;
            }
            set
            {
                this.flipFlopAmount = value;
            }
        }

        protected AnimatableFloat abbeNumber;
        /// <summary>
        /// Not set by the constructor; the fallback is 0, and no range check is applied to the
        /// value.
        /// </summary>
        public AnimatableFloat AbbeNumber
        {
            get
            {
                if (this.abbeNumber == null)
                {
                    this.abbeNumber = new AnimatableFloat { DefaultValue = 0 };
                }

                return this.abbeNumber;
            }
            set
            {
                this.abbeNumber = value;
            }
        }

        /// <summary>
        /// The getter falls back to 0, but the constructor sets float.MaxValue.
        /// </summary>
        protected AnimatableFloat attenuationDistance;
        public AnimatableFloat AttenuationDistance
        {
            get
            {
                if (this.attenuationDistance == null)
                {
                    this.attenuationDistance = new AnimatableFloat { DefaultValue = 0 };
                }

                return this.attenuationDistance;
            }
            set
            {
                this.attenuationDistance = value;
            }
        }

        /// <summary>
        /// A plain auto-property set by the constructor. It is null if null is assigned later.
        /// </summary>
        public AnimatableFloat4 AttenuationColor { get; set; }

        /// <summary>
        /// Plain auto-property the constructor starts black (0, 0, 0, 1) in RGBA mode; the clone
        /// copies DefaultValue and ColorMode, and a null value makes that read throw.
        /// </summary>
        public AnimatableFloat4 SubSurfaceColor { get; set; }

        protected AnimatableFloat translucency;
        /// <summary>
        /// The constructor and the fallback agree on 0.
        /// </summary>
        public AnimatableFloat Translucency
        {
            get
            {
                if (this.translucency == null)
                {
                    this.translucency = new AnimatableFloat { DefaultValue = 0 };
                }

                return this.translucency;
            }
            set
            {
                this.translucency = value;
            }
        }

        /// <summary>
        /// Initialised inline before the constructor body runs. It is the only member here created
        /// by a property initializer.
        /// </summary>
        public AnimatableFloat CutOutOpacity { get; set; } = new AnimatableFloat { DefaultValue = 1 };

        /// <summary>
        /// Starts every animatable member that CloneWithoutAnimations fills in place. A clone's
        /// nested initializers write into these instances. For example, `BaseColor = { ... }` sets
        /// DefaultValue on the BaseColor created here rather than assigning a new object. Removing
        /// an assignment here that has no lazy getter behind it (for example, SubSurfaceAnisotropy)
        /// would make cloning throw NullReferenceException.
        /// </summary>
        public DsPBRMaterialData()
        {
            this.MaterialSubType = "basic";
            // The new material starts mid-grey at full alpha; DefaultColor returns this same
            // wrapper.
            this.BaseColor = new AnimatableFloat4 { DefaultValue = new Float4(.5f, .5f, .5f, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.PbrSpecularColor = new AnimatableFloat4 { DefaultValue = new Float4(1, 1, 1, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.PbrMetallic = new AnimatableFloat { DefaultValue = 0 };
            // This overrides the getter's 0.3 fallback, so a new material has roughness 0.
            this.PbrRoughness = new AnimatableFloat { DefaultValue = 0 };
            // EmissiveColor black together with EmissionValue 0 is what a new material starts
            // with, unlike the getters' white and 1.
            this.EmissiveColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.EmissionValue = new AnimatableFloat { DefaultValue = 0 };
            // Black here, though the getter's fallback is white.
            this.MetalFlakeColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.MetalCoverage = new AnimatableFloat { DefaultValue = 0 };
            this.MetalDistribution = new AnimatableFloat { DefaultValue = 0 };
            // The constructor assigns some lazy members to the same value their getters would
            // produce, so the result for those members does not depend on this order.
            this.PbrClearcoatAmount = new AnimatableFloat { DefaultValue = 0 };
            this.Anisotropy = new AnimatableFloat { DefaultValue = 0 };
            this.AnisotropyRotation = new AnimatableFloat { DefaultValue = 0 };
            // float.MaxValue, while the getter's fallback is 0.
            this.AttenuationDistance = new AnimatableFloat { DefaultValue = float.MaxValue };
            // AttenuationColor and SubSurfaceColor have no fallback getter, so these assignments
            // are the only thing that keeps them non-null on a new instance.
            this.AttenuationColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.SubSurfaceColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba }; ;
            this.SubSurfaceAnisotropy = new AnimatableFloat { DefaultValue = 0 };
            // Sets Translucency to 0 and TranslucencyColor to black RGBA; without this the getters
            // would give 0 and white with no ColorMode.
            this.Translucency = new AnimatableFloat { DefaultValue = 0 };
            this.TranslucencyColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            // All three thin film values start at 0 and have no fallback. CloneWithoutAnimations
            // writes into exactly these instances on the new object.
            this.ThinFilmAmount = new AnimatableFloat { DefaultValue = 0 };
            this.ThinFilmThickness = new AnimatableFloat { DefaultValue = 0 };
            this.ThinFilmIOR = new AnimatableFloat { DefaultValue = 0 };
        }

        /// <summary>
        /// Builds a fresh instance and copies only static values: each wrapper's DefaultValue, plus
        /// ColorMode where listed. Animation data on the wrappers is not carried over. Texture data
        /// is cloned when present and stays null when absent. SheenColor and TranslucencyColor copy
        /// DefaultValue only, so their ColorMode is whatever the new instance's wrapper already
        /// has. Members not listed keep the new instance's constructor defaults. EnableFlakes is
        /// copied as a plain value. Reading this.X on a lazy property during the copy creates its wrapper on
        /// the source if it was null.
        /// </summary>
        public override MaterialData CloneWithoutAnimations()
        {
            // The object initializer runs after the new instance's constructor, so each nested `X
            // = { ... }` reads the new instance's property and sets members on that wrapper. For a
            // lazy property the constructor did not set, such as PbrSpecular, the read first
            // creates the fallback wrapper holding 1, and the source's value then replaces it.
            // Example: a source whose BaseColor DefaultValue is (1, 0, 0, 1) gives a clone whose
            // constructor-made BaseColor holds (1, 0, 0, 1) and the source's ColorMode.
            // ReflectionColor, ClearCoatColor and SpecularColor are not listed and stay null. Any
            // listed plain auto-property that is null on the source throws NullReferenceException
            // here.
            return new DsPBRMaterialData
            {
                MaterialSubType = this.MaterialSubType,
                Name = this.Name,
                DiffuseTextureData = this.DiffuseTextureData?.Clone(),
                SpecularTextureData = this.SpecularTextureData?.Clone(),
                BumpTextureData = this.BumpTextureData?.Clone(),
                TransparencyTextureData = this.TransparencyTextureData?.Clone(),
                AnisotropicTextureData = this.AnisotropicTextureData?.Clone(),
                AnisotropicRotationTextureData = this.AnisotropicRotationTextureData?.Clone(),
                MetallicTextureData = this.MetallicTextureData?.Clone(),
                RoughnessTextureData = this.RoughnessTextureData?.Clone(),
                DisplacementTextureData = this.DisplacementTextureData?.Clone(),
                EmissionTextureData = this.EmissionTextureData?.Clone(),
                SpecularAmountTextureData = this.SpecularAmountTextureData?.Clone(),
                SheenColorTextureData = this.SheenColorTextureData?.Clone(),
                SheenRoughnessTextureData = this.SheenRoughnessTextureData?.Clone(),
                ClearCoatNormalTextureData = this.ClearCoatNormalTextureData?.Clone(),
                ClearCoatRoughnessAmountTextureData = this.ClearCoatRoughnessAmountTextureData?.Clone(),
                ClearCoatAmountTextureData = this.ClearCoatAmountTextureData?.Clone(),

                BaseColor = { DefaultValue = this.BaseColor.DefaultValue, ColorMode = this.BaseColor.ColorMode },
                PbrSpecularColor = { DefaultValue = this.PbrSpecularColor.DefaultValue, ColorMode = this.PbrSpecularColor.ColorMode },
                PbrSpecular = { DefaultValue = this.PbrSpecular.DefaultValue },
                PbrMetallic = { DefaultValue = this.PbrMetallic.DefaultValue },
                PbrRoughness = { DefaultValue = this.PbrRoughness.DefaultValue },
                EmissiveColor = { DefaultValue = this.EmissiveColor.DefaultValue, ColorMode = this.EmissiveColor.ColorMode },
                EmissionValue = { DefaultValue = this.EmissionValue.DefaultValue },
                EmissionMode = { DefaultValue = this.EmissionMode.DefaultValue },
                IsEmissionNormalized = { DefaultValue = this.IsEmissionNormalized.DefaultValue },
                IsThinWalled = { DefaultValue = this.IsThinWalled.DefaultValue },
                MetalFlakeColor = { DefaultValue = this.MetalFlakeColor.DefaultValue, ColorMode = this.MetalFlakeColor.ColorMode },
                MetalCoverage = { DefaultValue = this.MetalCoverage.DefaultValue },
                MetalDistribution = { DefaultValue = this.MetalDistribution.DefaultValue },
                PbrClearcoatAmount = { DefaultValue = this.PbrClearcoatAmount.DefaultValue },
                PbrTransparency = { DefaultValue = this.PbrTransparency.DefaultValue },
                SheenColor = { DefaultValue = this.SheenColor.DefaultValue },
                SheenRoughness = { DefaultValue = this.SheenRoughness.DefaultValue },
                SubSurfaceAnisotropy = { DefaultValue = this.SubSurfaceAnisotropy.DefaultValue },
                PbrClearcoatRoughness = { DefaultValue = this.PbrClearcoatRoughness.DefaultValue },
                Anisotropy = { DefaultValue = this.Anisotropy.DefaultValue },
                AnisotropyRotation = { DefaultValue = this.AnisotropyRotation.DefaultValue },
                PbrTwoSidedRendering = { DefaultValue = this.PbrTwoSidedRendering.DefaultValue },
                PbrIor = { DefaultValue = this.PbrIor.DefaultValue },
                TranslucencyColor = { DefaultValue = this.TranslucencyColor.DefaultValue },
                PbrColorDensity = { DefaultValue = this.PbrColorDensity.DefaultValue },
                MetalRoughness = { DefaultValue = this.MetalRoughness.DefaultValue },
                MetalFlakeAngleDistribution = { DefaultValue = this.MetalFlakeAngleDistribution.DefaultValue },
                FlipFlopColor = { DefaultValue = this.FlipFlopColor.DefaultValue, ColorMode = this.FlipFlopColor.ColorMode },
                FlipFlopAmount = { DefaultValue = this.FlipFlopAmount.DefaultValue },
                AbbeNumber = { DefaultValue = this.AbbeNumber.DefaultValue },
                CutOutOpacity = { DefaultValue = this.CutOutOpacity.DefaultValue },
                AttenuationDistance = { DefaultValue = this.AttenuationDistance.DefaultValue },
                AttenuationColor = { DefaultValue = this.AttenuationColor.DefaultValue, ColorMode = this.AttenuationColor.ColorMode },
                SubSurfaceColor = { DefaultValue = this.SubSurfaceColor.DefaultValue, ColorMode = this.SubSurfaceColor.ColorMode },
                Translucency = { DefaultValue = this.Translucency.DefaultValue },
                ThinFilmAmount = { DefaultValue = this.ThinFilmAmount.DefaultValue },
                ThinFilmThickness = { DefaultValue = this.ThinFilmThickness.DefaultValue },
                ThinFilmIOR = { DefaultValue = this.ThinFilmIOR.DefaultValue },
                PbrIntensity = { DefaultValue = this.PbrIntensity.DefaultValue },
                EnableFlakes = this.EnableFlakes
            };
        }
    }
}
