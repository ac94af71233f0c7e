/*
 * Stores the settings of a physically based material as private fields with defaults and exposes
 * them through overrides of the base material's properties. Most scalar setters clamp negative
 * input to zero. Index of refraction, color density, flake, flip-flop and Abbe values are stored
 * as given. Setting Workflow adjusts other settings: switching to specular/glossiness zeroes
 * metallic, and switching to metallic/roughness resets the specular color to white. Equality
 * compares only a subset of fields, using a float tolerance, so materials that differ only in
 * settings such as sheen or emission still compare equal.
 */
using System;
using System.Reflection;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Material
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class PbrMaterial : BasePbrMaterial
    {
        /// <summary>
        /// Mid-grey default. The other colors default to white, except sheen, which is black, and
        /// emission, which is opaque black.
        /// </summary>
        private Color3F _baseColor = new Color3F(0.5f, 0.5f, 0.5f);
        private float _pbrColorDensity = 0.25f;
        private float _pbrMetallic;
        private float _pbrRoughness;
        /// <summary>
        /// Specular weight starts at 1, while metallic and roughness start at 0, the float default.
        /// </summary>
        private float _pbrSpecular = 1.0f;
        /// <summary>
        /// Backs both PbrSpecularColor and SpecularColor, so writing either property changes the
        /// other. Workflow can also reset it.
        /// </summary>
        private Color3F _pbrSpecularColor = new Color3F(1.0f, 1.0f, 1.0f);
        private bool _pbrTwoSidedRendering;
        private WorkflowEnum _workflow;
        /// <summary>
        /// Default refraction index is 1.5. Unlike most scalars here, its setter does not clamp.
        /// </summary>
        private float _pbrIor = 1.5f;
        private Color3F _transparencyColor = new Color3F(1.0f, 1.0f, 1.0f);
        private float _pbrTransparency;
        private Color4F _emissiveColor = new Color4F(0f, 0f, 0f, 1.0f);
        private bool _isemissionNormalized;
        private Color3F _clearcoatColor = new Color3F(1.0f, 1.0f, 1.0f);
        private float _pbrClearcoatAmount;
        private float _pbrClearcoatRoughness;
        private float _pbrIntensity;
        private float _anisotropy;
        private float _anistropicRotation;
        private Color3F _sheenColor = new Color3F(0, 0, 0);
        private float _sheenIntensity;
        private float _sheenRoughness;
        private bool _enableFlakes;
        /// <summary>
        /// The flake defaults are set even while EnableFlakes is false. The four flake setters
        /// store values as given.
        /// </summary>
        private float _metalDistribution = 0.001f;
        private float _metalFlakeAngleDistribution = 0.05f;
        private float _metalCoverage = 0.2f;
        private float _metalRoughness = 0.1f;
        private Color3F _flakeColor = new Color3F(1, 1, 1);

        private Color3F _flipflopColor = new Color3F(1, 1, 1);
        private float _flipflopAmount;
        private float _abbenumber = 0;

        /// <summary>
        /// Fixed type tag, returned the same for every instance.
        /// </summary>
        public override string MaterialType
        {
            get
            {
                return "PbrMaterial";
            }
        }

        public override WorkflowEnum Workflow
        {
            get
            {
                return _workflow;
            }

            set
            {
                // Assigning the current workflow returns here, so the side effects below run only
                // when the workflow actually changes.
                if (value.Equals(_workflow))
                {
                    return;
                }

                _workflow = value;
                if (value.Equals(WorkflowEnum.SpecularGlossiness))
                {
                    // Zeroes metallic when moving to specular/glossiness. Switching back later
                    // does not restore the previous value.
                    PbrMetallic = 0;
                }

                if (value.Equals(WorkflowEnum.MetallicRoughness))
                {
                    // Writes the field directly, so SpecularColor, which shares this field, also
                    // becomes white.
                    _pbrSpecularColor = new Color3F(1, 1, 1);
                }
            }
        }

        /// <summary>
        /// Always white with no setter, so reflection color cannot be changed on this material.
        /// </summary>
        public override Color3F ReflectionColor => Color3F.White;

        public override Color3F ClearCoatColor
        {
            get
            {
                return _clearcoatColor;
            }

            set
            {
                _clearcoatColor = value;
            }
        }

        public override Color3F BaseColor
        {
            get
            {
                return _baseColor;
            }

            set
            {
                _baseColor = value;
            }
        }

        public override Color3F PbrSpecularColor
        {
            get
            {
                return _pbrSpecularColor;
            }

            set
            {
                _pbrSpecularColor = value;
            }
        }

        public override float PbrMetallic
        {
            get
            {
                return _pbrMetallic;
            }

            set
            {
                // Negative input clamps to zero: -0.3 stores 0, while 0.7 stores 0.7. The other
                // clamped setters below follow the same pattern.
                _pbrMetallic = Math.Max(value, 0);
            }
        }

        public override float PbrSpecular
        {
            get
            {
                return _pbrSpecular;
            }

            set
            {
                _pbrSpecular = Math.Max(value, 0);
            }
        }

        public override float PbrRoughness
        {
            get
            {
                return _pbrRoughness;
            }

            set
            {
                _pbrRoughness = Math.Max(value, 0);
            }
        }

        public override float PbrTransparency
        {
            get
            {
                return _pbrTransparency;
            }

            set
            {
                _pbrTransparency = Math.Max(value, 0);
            }
        }

        public override float SheenIntensity
        {
            get
            {
                return _sheenIntensity;
            }

            set
            {
                _sheenIntensity = Math.Max(value, 0);
            }
        }

        public override Color3F SheenColor
        {
            get
            {
                return _sheenColor;
            }

            set
            {
                _sheenColor = value;
            }
        }

        public override float SheenRoughness
        {
            get
            {
                return _sheenRoughness;
            }

            set
            {
                _sheenRoughness = Math.Max(value, 0);
            }
        }

        public override float PbrClearcoatAmount
        {
            get
            {
                return _pbrClearcoatAmount;
            }

            set
            {
                _pbrClearcoatAmount = Math.Max(value, 0);
            }
        }

        public override float PbrClearcoatRoughness
        {
            get
            {
                return _pbrClearcoatRoughness;
            }

            set
            {
                _pbrClearcoatRoughness = Math.Max(value, 0);
            }
        }

        public override float Anisotropy
        {
            get
            {
                return _anisotropy;
            }

            set
            {
                _anisotropy = Math.Max(value, 0);
            }
        }

        public override float AnisotropyRotation
        {
            get
            {
                return _anistropicRotation;
            }

            set
            {
                // Rotation is clamped at zero like the other scalars but has no upper bound.
                _anistropicRotation = Math.Max(value, 0);
            }
        }

        public override bool PbrTwoSidedRendering
        {
            get
            {
                return _pbrTwoSidedRendering;
            }

            set
            {
                _pbrTwoSidedRendering = value;
            }
        }

        public override float PbrIor
        {
            get
            {
                return _pbrIor;
            }

            set
            {
                // No clamp here, so any value is stored, including one below 1.
                _pbrIor = value;
            }
        }

        public override Color3F TransparencyColor
        {
            get
            {
                return _transparencyColor;
            }

            set
            {
                _transparencyColor = value;
            }
        }

        public override float PbrColorDensity
        {
            get
            {
                return _pbrColorDensity;
            }

            set
            {
                _pbrColorDensity = value;
            }
        }

        public override Color4F EmissiveColor
        {
            get
            {
                return _emissiveColor;
            }

            set
            {
                _emissiveColor = value;
            }
        }

        public override float PbrIntensity
        {
            get
            {
                return _pbrIntensity;
            }

            set
            {
                // Emission intensity is clamped at zero, while the emissive color itself is stored
                // unchanged.
                _pbrIntensity = Math.Max(value, 0);
            }
        }

        public override bool IsEmissionNormalized
        {
            get
            {
                return _isemissionNormalized;
            }

            set
            {
                _isemissionNormalized = value;
            }
        }

        /// <summary>
        /// Auto-property defaulting to 1. It takes part in Equals with the float tolerance.
        /// </summary>
        public override float CutoutOpacity { get; set; } = 1;

        public override bool EnableFlakes
        {
            get
            {
                return _enableFlakes;
            }

            set
            {
                _enableFlakes = value;
            }
        }

        public override float MetalRoughness
        {
            get
            {
                return _metalRoughness;
            }

            set
            {
                _metalRoughness = value;
            }
        }

        public override float MetalDistribution
        {
            get
            {
                return _metalDistribution;
            }

            set
            {
                _metalDistribution = value;
            }
        }

        public override float MetalFlakeAngleDistribution
        {
            get
            {
                return _metalFlakeAngleDistribution;
            }

            set
            {
                _metalFlakeAngleDistribution = value;
            }
        }

        public override float MetalCoverage
        {
            get
            {
                return _metalCoverage;
            }

            set
            {
                _metalCoverage = value;
            }
        }

        public override Color3F MetalFlakeColor
        {
            get
            {
                return _flakeColor;
            }

            set
            {
                _flakeColor = value;
            }
        }

        /// <summary>
        /// Alias of PbrSpecularColor over the same backing field.
        /// </summary>
        public override Color3F SpecularColor
        {
            get
            {
                return _pbrSpecularColor;
            }

            set
            {
                _pbrSpecularColor = value;
            }
        }

        public override Color3F FlipFlopColor
        {
            get
            {
                return _flipflopColor;
            }

            set
            {
                _flipflopColor = value;
            }
        }

        public override float FlipFlopAmount
        {
            get
            {
                return _flipflopAmount;
            }

            set
            {
                _flipflopAmount = value;
            }
        }

        public override float AbbeNumber
        {
            get
            {
                return _abbenumber;
            }

            set
            {
                _abbenumber = value;
            }
        }

        /// <summary>
        /// Returns false for null or any other type. Otherwise it compares base color exactly and
        /// the scalars below with MathHelpers.FloatingEqual.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is PbrMaterial))
            {
                return false;
            }

            var m = (PbrMaterial)obj;
            // Fields not listed here, such as specular, sheen, emission, IOR, workflow and the
            // flake settings, do not affect equality.
            return m._baseColor == _baseColor && MathHelpers.FloatingEqual(m._pbrMetallic, _pbrMetallic)
                                              && MathHelpers.FloatingEqual(m._pbrRoughness, _pbrRoughness)
                                              && MathHelpers.FloatingEqual(m._pbrTransparency, _pbrTransparency)
                                              && MathHelpers.FloatingEqual(m._pbrClearcoatAmount, _pbrClearcoatAmount)
                                              && MathHelpers.FloatingEqual(m._pbrClearcoatRoughness, _pbrClearcoatRoughness)
                                              && MathHelpers.FloatingEqual(m._pbrClearcoatRoughness, _pbrClearcoatRoughness)
                                              && MathHelpers.FloatingEqual(m.CutoutOpacity, CutoutOpacity);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
