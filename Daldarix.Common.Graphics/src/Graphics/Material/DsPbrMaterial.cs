/*
 * Holds a PBR material built from a definition, with its values kept in a list of named
 * MaterialParameterItem entries instead of in fields. A DsPbrMaterialDefinitionInfo is attached
 * once. CopyDefaultsToMaterialParameters then fills the list from the definition's attributes
 * through the ResolveValue extension, and can take edited values from another material. After
 * that, the Set* methods change entries they find by name and never add new ones. The overridden
 * renderer properties read entries through GetValue, so their setters drop whatever is assigned.
 * Clone rebuilds the list so the copy and the source do not share parameter items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using REFID = System.Guid;

namespace Daldarix.Common.Graphics.Material
{
    /// <summary>
    /// OpenPbr Standard Material
    /// </summary>
    [Serializable]
    public class DsPbrMaterial : BasePbrMaterial, IGenericUserMaterial
    {
        #region Instance Members

        /// <summary>
        /// Backing field for MaterialDefinitionInfo. Once it is non-null it cannot be replaced on
        /// this instance.
        /// </summary>
        private DsPbrMaterialDefinitionInfo _materialDefinitionInfo;

        #endregion

        #region Instance Methods

        /// <summary>
        /// Identifies which predefined definition this material follows. ResolveValue uses it to
        /// look up referenced parameters and checks it against "generic" when copying values.
        /// </summary>
        public string MaterialSubType
        {
            get;
            set;
        }

        /// <summary>
        /// Predefined materials add the definition version. For example, subtype "car" with version
        /// 2.1 gives "DsPbrMaterial-car2xFD1". Other materials give "DsPbrMaterial-car".
        /// MaterialDefinitionInfo must be set before a predefined material's type is read.
        /// </summary>
        public override string MaterialType => IsPredefined ? string.Format(@"DsPbrMaterial-{0}{1}xFD{2}",
            MaterialSubType, MaterialDefinitionInfo.MajorVersion,
            MaterialDefinitionInfo.MinorVersion) : "DsPbrMaterial-" + MaterialSubType;

        public bool IsPredefined { get; set; }

        public DsPbrMaterialDefinitionInfo MaterialDefinitionInfo
        {
            get => _materialDefinitionInfo;
            set
            {
                // The first assignment, or any assignment while the field is still null, goes
                // through. Any later assignment throws, so a material stays tied to the definition
                // its parameter list was built from.
                if (_materialDefinitionInfo != null)
                    throw new InvalidOperationException("Create a new instance of this class");
                _materialDefinitionInfo = value;
            }
        }

        //indexByParamName
        public void SetValue<T>(string paramName, T value)
        {
            // Matches by exact, case-sensitive name, and only entries already in the list can be
            // changed.
            var existingParam = MaterialParameterItemList.Find(param => param.ParameterName.Equals(paramName));
            // The stored value's runtime type must be exactly T, so SetValue<double> on a float
            // entry, or SetValue<object>, is silently ignored. A write can never change a
            // parameter's type.
            if (existingParam == null || existingParam.ParameterValue.GetType() != typeof(T))
                return;

            existingParam.ParameterValue = value;

        }

        //indexByParamName
        public void SetDsPbrEnumValue(string paramName, int value)
        {
            var existingParam = MaterialParameterItemList.Find(param => param.ParameterName.Equals(paramName));
            // Does nothing when the entry is missing or its value is not a DsPbrEnum.
            if (!(existingParam?.ParameterValue is DsPbrEnum))
                return;

            var enumParam = (DsPbrEnum)existingParam.ParameterValue;

            var enumEntries = enumParam.Entries;

            // An index at or past the entry count, or a negative index, is ignored.
            if (value < 0 || enumEntries.Count <= value)
                return;

            // Selects the entry by position and stores its string form in StrRep. For entries
            // {"a","b","c"}, a value of 1 sets StrRep to "b".
            enumParam.StrRep = enumEntries.ElementAt(value);
        }


        //indexByParamName
        public void SetValueToClear(string paramName)
        {
            var existingParam = MaterialParameterItemList.Find(param => param.ParameterName.Equals(paramName));
            if (existingParam == null)
                return;
            // Resets by value type: colors go to white, floats to 1 and Float3 vectors to the
            // origin. Other types, such as bool or DsPbrEnum, are left as they are.
            if (existingParam.ParameterValue is Color3F)
                existingParam.ParameterValue = Color3F.White;
            else if (existingParam.ParameterValue is float)
                existingParam.ParameterValue = 1f;
            else if (existingParam.ParameterValue is Float3)
                existingParam.ParameterValue = Float3.Origin;
        }

        //indexByParamName
        public void SetTextureRefId(string paramName, REFID textureReferenceGuid)
        {
            var existingParam = MaterialParameterItemList.Find(param => param.ParameterName.Equals(paramName));

            if (existingParam == null)
                return;

            // Attaches or replaces the texture reference whatever the parameter's value type is.
            // The value itself is not changed.
            existingParam.TextureReferenceGuid = textureReferenceGuid;
        }

        #region GetUserValues
        /// <summary>
        /// Shared read path for every overridden property below. A missing entry or a type mismatch
        /// gives default(T), which is 0f for floats, false for bools and the default Color3F,
        /// instead of throwing.
        /// </summary>
        private T GetValue<T>(string paramName)
        {
            var param = MaterialParameterItemList
                .Find(param => param.ParameterName.Equals(paramName));
            if (param == null || param.ParameterValue.GetType() != typeof(T))
                return default(T);
            return (T)param.ParameterValue;
        }
        /// <summary>
        /// The properties below map renderer inputs onto definition parameter names. Constant
        /// getters such as Workflow, ReflectionColor, ClearCoatColor and SheenIntensity ignore the
        /// list, and every setter here discards its value.
        /// </summary>
        public override WorkflowEnum Workflow { get => WorkflowEnum.MetallicRoughness; set { } }

        public override Color3F ReflectionColor => Color3F.White;

        public override Color3F ClearCoatColor { get => Color3F.White; set { } }

        public override Color3F BaseColor { get => GetValue<Color3F>("albedo"); set { } }

        public override float CutoutOpacity { get => GetValue<float>("cutoutOpacity"); set { } }

        public override Color3F PbrSpecularColor { get => GetValue<Color3F>("specularTint"); set { } }

        public override float PbrMetallic { get => GetValue<float>("metallic"); set { } }

        public override float PbrSpecular { get => GetValue<float>("specular"); set { } }

        public override float PbrRoughness { get => GetValue<float>("roughness"); set { } }

        public override float PbrTransparency { get => GetValue<float>("transparency"); set { } }

        public override float SheenIntensity { get => 1f; set { } }

        public override Color3F SheenColor { get => GetValue<Color3F>("sheenColor"); set { } }

        public override float SheenRoughness { get => GetValue<float>("sheenRoughness"); set { } }

        public override float PbrClearcoatAmount { get => GetValue<float>("clearcoat"); set { } }
        public override float PbrClearcoatRoughness { get => GetValue<float>("clearcoatRoughness"); set { } }

        public override float Anisotropy { get => GetValue<float>("anisotropy"); set { } }

        public override float AnisotropyRotation { get => GetValue<float>("anisotropyRotation"); set { } }

        /// <summary>
        /// Two-sided rendering is driven by the "thinWalled" parameter.
        /// </summary>
        public override bool PbrTwoSidedRendering { get => GetValue<bool>("thinWalled"); set { } }

        public override float PbrIor { get => GetValue<float>("ior"); set { } }

        public override Color3F TransparencyColor { get => GetValue<Color3F>("attenuationColor"); set { } }

        public override float PbrColorDensity { get => GetValue<float>("attenuationDistance"); set { } }

        /// <summary>
        /// The stored emission is a Color3F and is widened to Color4F on every read.
        /// </summary>
        public override Color4F EmissiveColor { get => GetValue<Color3F>("emissionColor").ToColor4F(); set { } }
        public override float PbrIntensity { get => GetValue<float>("emissionValue"); set { } }
        public override bool IsEmissionNormalized { get => GetValue<bool>("emissionEnergyNormalization"); set { } }


        /// <summary>
        /// Flakes count as enabled whenever flake coverage is anything other than exactly 0. A
        /// missing or non-float coverage entry reads as 0, so flakes are off.
        /// </summary>
        public override bool EnableFlakes { get => GetValue<float>("flakeCoverage") != 0f; set { } }

        public override float MetalRoughness { get => GetValue<float>("flakeRoughness"); set { } }
        public override float MetalDistribution { get => GetValue<float>("flakeSize"); set { } }
        /// <summary>
        /// The flake angle distribution has no parameter here and always reads 0.
        /// </summary>
        public override float MetalFlakeAngleDistribution { get => 0f; set { } }
        public override float MetalCoverage { get => GetValue<float>("flakeCoverage"); set { } }
        public override Color3F MetalFlakeColor { get => GetValue<Color3F>("flakeColor"); set { } }

        public override Color3F SpecularColor { get => GetValue<Color3F>("specularTint"); set { } }
        public override Color3F FlipFlopColor { get => GetValue<Color3F>("flipFlopColor"); set { } }
        public override float FlipFlopAmount { get => GetValue<float>("flipFlop"); set { } }
        public override float AbbeNumber { get => GetValue<float>("abbeNumber"); set { } }

        #endregion

        /// <summary>
        /// MaterialDefinitionInfo must already be set. Each attribute missing from the list is
        /// added with its definition default, or with a value taken from materialToCopy. An entry
        /// whose stored type no longer fits its attribute is reset to the default. Running it again
        /// adds nothing for entries that already exist.
        /// </summary>
        public void CopyDefaultsToMaterialParameters(DsPbrMaterial materialToCopy = null)
        {
            foreach (var attribute in MaterialDefinitionInfo.GenericMaterialAttributeSet.Attributes)
            {
                this.ResolveValue(MaterialDefinitionInfo, attribute, materialToCopy);
            }
        }

        /// <summary>
        /// Uses First, so asking about a name that is not in the list throws
        /// InvalidOperationException. Only color parameters accept a color gain.
        /// </summary>
        public bool CanTextureParameterUseColorGain(string parameter)
        {
            return MaterialParameterItemList.First(param => param.ParameterName == parameter).ParameterValue is Color3F;
        }

        /// <summary>
        /// Brightness applies to both color and scalar parameters. An unknown name throws here as
        /// well.
        /// </summary>
        public bool CanTextureParameterUseBrightness(string parameter)
        {
            var param = MaterialParameterItemList.First(param => param.ParameterName == parameter);

            return param.ParameterValue is Color3F || param.ParameterValue is float;

        }

        /// <summary>
        /// A parameter counts as a bump texture when its value is a Float3, such as the "normal"
        /// entry.
        /// </summary>
        public bool IsTextureParameterBumpTexture(string parameter)
        {
            return MaterialParameterItemList.First(param => param.ParameterName == parameter).ParameterValue is Float3;
        }

        public override object Clone()
        {
            // The base clone is followed by a rebuilt parameter list, so editing the clone's items
            // does not touch this material's items. ICloneable values are cloned, and other values
            // are carried over as they are.
            var dsPbrMat = (DsPbrMaterial)base.Clone();

            dsPbrMat.MaterialParameterItemList = MaterialParameterItemList.ConvertAll(item =>
            {
                var value = item.ParameterValue;
                if (value is ICloneable cloneable)
                {
                    value = cloneable.Clone();
                }

                return new MaterialParameterItem(item.ParameterName, value, item.TextureReferenceGuid);
            });

            return dsPbrMat;
        }

        #endregion

        #region Static declarations

        /// <summary>
        /// Fixed parameter names used for texture slots. Some slot names differ from the parameter
        /// they hit, such as the transparency map using "cutoutOpacity" and the bump map using
        /// "normal".
        /// </summary>
        public static string DiffuseMapParameterName
        {
            get { return "albedo"; }
        }

        public static string SpecularMapParameterName
        {
            get { return "specularTint"; }
        }

        public static string SpecularFactorMapParameterName
        {
            get { return "specular"; }
        }

        public static string MetallicMapParameterName
        {
            get { return "metallic"; }
        }

        public static string RoughnessMapParameterName
        {
            get { return "roughness"; }
        }

        public static string TransparencyMapParameterName
        {
            get { return "cutoutOpacity"; }
        }

        public static string TranslucencyColorMapParameterName
        {
            get { return "translucencyColor"; }
        }

        public static string BumpMapParameterName
        {
            get { return "normal"; }
        }

        public static string DisplacementMapParameterName
        {
            get { return "displacement"; }
        }

        public static string AnisotropicMapParameterName
        {
            get { return "anisotropy"; }
        }

        public static string AnisotropicRotationMapParameterName
        {
            get { return "anisotropyRotation"; }
        }

        public static string ClearCoatMapParameterName
        {
            get { return "clearcoat"; }
        }

        public static string ClearCoatRoughnessMapParameterName
        {
            get { return "clearcoatRoughness"; }
        }

        public static string ClearCoatNormalMapParameterName
        {
            get { return "clearcoatNormal"; }
        }

        public static string FlakeColorMapParameterName
        {
            get { return "flakeColor"; }
        }

        public static string FlakeCoverageMapParameterName
        {
            get { return "flakeCoverage"; }
        }

        public static string FlakeRoughnessMapParameterName
        {
            get { return "flakeRoughness"; }
        }

        public static string FlakeSizeMapParameterName
        {
            get { return "flakeSize"; }
        }

        public static string FlipFlopAmountMapParameterName
        {
            get { return "flipFlop"; }
        }
        public static string FlipFlopColorMapParameterName
        {
            get { return "flipFlopColor"; }
        }

        public static string EmissiveMapParameterName
        {
            get { return "emissionColor"; }
        }

        public static string SheenColorMapParameterName
        {
            get { return "sheenColor"; }
        }

        public static string SheenRoughnessMapParameterName
        {
            get { return "sheenRoughness"; }
        }
        #endregion

        /// <summary>
        /// The single store for every parameter value. It is filled by
        /// CopyDefaultsToMaterialParameters and ResolveValue and looked up by name everywhere else.
        /// </summary>
        public List<MaterialParameterItem> MaterialParameterItemList { get; set; } = new List<MaterialParameterItem>();

        public override string ToString()
        {
            return MaterialType;
        }

        /// <summary>
        /// Two materials are equal only when subtype, type string, predefined flag and definition
        /// match, and their parameter lists hold equal items in the same order, because
        /// SequenceEqual is order-sensitive.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is DsPbrMaterial))
                return false;
            var acobj = (DsPbrMaterial)obj;

            return
                Object.Equals(acobj.MaterialSubType, MaterialSubType) &&
                Object.Equals(acobj.MaterialType, MaterialType) &&
                Object.Equals(acobj.IsPredefined, IsPredefined) &&
                Object.Equals(acobj.MaterialDefinitionInfo, MaterialDefinitionInfo) &&
                acobj.MaterialParameterItemList.SequenceEqual(MaterialParameterItemList);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
