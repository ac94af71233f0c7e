/*
 * Loads PBR material definitions, parameter aliases and localized display strings from JSON
 * resources embedded in the assembly, and answers lookups over them. The static constructor reads
 * the language files first. It then parses the current version's definition file, where
 * ProcessMaterialDefinition recurses into inherited materials, copies their parameters and
 * converts each JSON attribute through DetermineParameterType and ConvertValueToType, resolving
 * "$ref" paths. Parsing also fills shared static tables of localized names, legacy-name mappings
 * and references, which the public getters read. Parsed versions are cached by version key, and
 * the shared tables are never reset between versions.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace.Data.DsPbr
{
    public static class DsPbrMaterialDefinitionParser
    {
        /// <summary>
        /// Manifest resource name pattern: {0} is the major and {1} the minor version, so the
        /// current 2025 and 0 give a name ending in DSPBR_2025xFD0.json.
        /// </summary>
        private static readonly string DspbrDefPathMajorMinor =
            "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.DSPBR_{0}xFD{1}.json";

        /// <summary>
        /// Resource read by LoadParameterAliases; unlike the language files, it must exist or the
        /// static initialization fails.
        /// </summary>
        private static readonly string DspbrParameterAliasesPath =
            "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.DSPBR_ParameterAliases.json";


        /// <summary>
        /// Embedded language files per culture; LoadLocalizationDictionary skips any whose resource
        /// is missing. Lookups later match the CultureInfo exactly, so a culture not listed here,
        /// such as en-GB, finds no localized string.
        /// </summary>
        private static readonly Dictionary<CultureInfo, string> DspbrLangPaths = new()
        {
            { new("cs-CZ"), "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.lang.cs-CZ.json" },
            { new("de-DE"), "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.lang.de-DE.json" },
            { new("en-US"), "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.lang.en-EN.json" },
            { new("es-ES"), "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.lang.es-ES.json" },
            { new("fr-FR"), "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.lang.fr-FR.json" },
            { new("it-IT"), "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.lang.it-IT.json" },
            { new("ja-JP"), "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.lang.ja-JP.json" },
            { new("ko-KR"), "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.lang.ko-KR.json" },
            { new("pl-PL"), "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.lang.pl-PL.json" },
            { new("pt-BR"), "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.lang.pt-BR.json" },
            { new("ru-RU"), "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.lang.ru-RU.json" },
            { new("tr-TR"), "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.lang.tr-TR.json" },
            { new("zh-CN"), "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.lang.zh-CN.json" },
            { new("zh-TW"), "Daldarix.Common.Interfaces.Raytrace.Data.DsPbr.lang.zh-TW.json" },
        };

        /// <summary>
        /// Top-level key holding all materials; inside a "$ref" path the same word switches
        /// resolution to the materials table.
        /// </summary>
        private const string MaterialsToken = "materials";
        private const string MaterialsDefaultMaterial = "basic";

        /// <summary>
        /// The "name" value of a material or parameter is used as a key into
        /// LocalizationDictionary, not as the id; the id is the JSON property name.
        /// </summary>
        private const string MaterialsMaterialNameToken = "name";
        private const string MaterialsMaterialInheritsToken = "inherits";

        private const string MaterialsMaterialParametersToken = "parameters";

        private const string MaterialsMaterialParameterNameToken = "name";
        private const string MaterialsMaterialParameterUniformToken = "uniform";
        private const string MaterialsMaterialParameterMinToken = "min";
        private const string MaterialsMaterialParameterMaxToken = "max";
        private const string MaterialsMaterialParameterDefaultToken = "default";
        private const string MaterialsMaterialParameterUiOrderToken = "uiOrder";
        private const string MaterialsMaterialParameterGroupToken = "group";
        private const string MaterialsMaterialParameterHiddenToken = "hidden";

        private const string MaterialsMaterialParameterTypeToken = "type";
        private const string MaterialsMaterialParameterEnumToken = "enum";

        /// <summary>
        /// Localization key, then culture, then text; built once from the language files and read
        /// while definitions are parsed.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<CultureInfo, string>> LocalizationDictionary;

        /// <summary>
        /// Filled while parsing and keyed by material id; once an id is registered, later
        /// registrations for it are ignored.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<CultureInfo, string>>
            MaterialDisplayNamesLocalizationDictionary = new();

        private static readonly Dictionary<string, Dictionary<CultureInfo, string>>
            ParameterDisplayNamesLocalizationDictionary = new();

        /// <summary>
        /// Keyed by parameter id rather than by group, so each parameter carries its own localized
        /// group name; the first group seen for an id wins.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<CultureInfo, string>> ParameterGroupNamesLocalizationDictionary = new();


        /// <summary>
        /// Map a raw "name" value back to its JSON id, but only for names that exist as
        /// localization keys; the first id registered for a name wins.
        /// </summary>
        private static readonly Dictionary<string, string> LegacyMaterialDisplayNameToMaterialIdDictionary = new();
        private static readonly Dictionary<string, string> LegacyParameterDisplayNameToParameterIdDictionary = new();

        /// <summary>
        /// Definitions for the current version, the same instance that is stored in
        /// CachedMaterialDefinitions.
        /// </summary>
        private static readonly DoubleDictionary<string, DsPbrMaterialDefinitionInfo> MaterialDefinitions;

        private static readonly Dictionary<string, string[]> ParameterAliases;
        /// <summary>
        /// Parsed definitions per version key major + minor * 17, for example 2025 + 0 * 17 = 2025
        /// for the current version.
        /// </summary>
        private static readonly Dictionary<int, DoubleDictionary<string, DsPbrMaterialDefinitionInfo>> CachedMaterialDefinitions = new();

        /// <summary>
        /// Material id and parameter id, mapped to the names collected from "$ref" defaults;
        /// entries accumulate across every definition file parsed and are never removed.
        /// </summary>
        public static readonly IntersectionTableTwoKey<string, string, List<string>> MaterialIdToParameterRefMapping = new();

        /// <summary>
        /// Static field initializers run before this body, so the shared tables exist when parsing
        /// writes to them. Localization must load before the definitions because
        /// ProcessMaterialDefinition reads LocalizationDictionary. Any exception here makes every
        /// later use of the class fail with TypeInitializationException.
        /// </summary>
        static DsPbrMaterialDefinitionParser()
        {
            LocalizationDictionary = LoadLocalizationDictionary();
            MaterialDefinitions = LoadDSPBRDefinitions(CurrentMajorVersion, CurrentMinorVersion);
            ParameterAliases = LoadParameterAliases();
        }

        /// <summary>
        /// Together these select the embedded definition file that the static constructor loads
        /// into MaterialDefinitions.
        /// </summary>
        public static int CurrentMajorVersion => 2025;
        public static int CurrentMinorVersion => 0;

        /// <summary>
        /// Ids are the JSON property names under "materials" in the current version; materials
        /// skipped during parsing are absent.
        /// </summary>
        public static IEnumerable<string> MaterialIds => MaterialDefinitions.Keys;
        public static string DefaultMaterialId { get; } = MaterialsDefaultMaterial;

        /// <summary>
        /// Builds the resource name from the version pair and parses it, or returns the cached
        /// result for that version key; other versions write into the same shared localization and
        /// reference tables.
        /// </summary>
        public static DoubleDictionary<string, DsPbrMaterialDefinitionInfo> LoadDSPBRDefinitions(int majorVersion,
            int minorVersion)
        {
            return LoadDSPBRDefinitions(string.Format(DspbrDefPathMajorMinor, majorVersion, minorVersion),
                majorVersion, minorVersion);
        }
        

        /// <summary>
        /// Looks only in the current version's definitions and returns null for an unknown id.
        /// </summary>
        public static DsPbrMaterialDefinitionInfo GetMaterialDefinitionInfo(string materialId)
        {
            if (!MaterialDefinitions.TryGetValue(materialId, out var definitionInfo))
            {
                return null;
            }

            return definitionInfo;
        }


        /// <summary>
        /// Returns an empty array rather than null for a name with no alias entry, so callers can
        /// enumerate the result directly.
        /// </summary>
        public static string[] GetParameterAliases(string parameterName) 
        {
            if (!ParameterAliases.TryGetValue(parameterName, out var parameterAliasesArray))
            {
                return Array.Empty<string>();
            }

            return parameterAliasesArray;
        }

        /// <summary>
        /// Returns null when the material has no localization or the exact culture is absent; there
        /// is no fallback to a parent or default culture.
        /// </summary>
        public static string GetLocalizedMaterialDisplayName(string materialId, CultureInfo cultureInfo)
        {
            if (MaterialDisplayNamesLocalizationDictionary.TryGetValue(materialId,
                    out var localizationDictionaryString) &&
                localizationDictionaryString.TryGetValue(cultureInfo, out var localizedString))
            {
                return localizedString;
            }

            return null;
        }

        public static string GetLocalizedParameterDisplayName(string parameterId, CultureInfo cultureInfo)
        {
            if (ParameterDisplayNamesLocalizationDictionary.TryGetValue(parameterId,
                    out var localizationDictionaryString) &&
                localizationDictionaryString.TryGetValue(cultureInfo, out var localizedString))
            {
                return localizedString;
            }

            return null;
        }

        /// <summary>
        /// The argument is a parameter id, because group names are stored per parameter.
        /// </summary>
        public static string GetLocalizedParameterGroupName(string parameterId, CultureInfo cultureInfo)
        {
            if (ParameterGroupNamesLocalizationDictionary.TryGetValue(parameterId,
                    out var localizationDictionaryString) &&
                localizationDictionaryString.TryGetValue(cultureInfo, out var localizedString))
            {
                return localizedString;
            }

            return null;
        }

        /// <summary>
        /// Returns the input unchanged when it is not a known legacy name, so callers may pass
        /// either a legacy name or an id; an id comes straight back.
        /// </summary>
        public static string GetMaterialIdFromLegacyDisplayName(string legacyDisplayName)
        {
            if (LegacyMaterialDisplayNameToMaterialIdDictionary.TryGetValue(legacyDisplayName,
                    out var materialId))
            {
                return materialId;
            }

            return legacyDisplayName;
        }

        /// <summary>
        /// Same fallback as the material variant: unknown names pass through unchanged.
        /// </summary>
        public static string GetParameterIdFromLegacyDisplayName(string legacyDisplayName)
        {
            if (LegacyParameterDisplayNameToParameterIdDictionary.TryGetValue(legacyDisplayName,
                    out var parameterId))
            {
                return parameterId;
            }

            return legacyDisplayName;
        }

        /// <summary>
        /// Each id is checked on its own before the pair lookup; the result is the first name in
        /// the first stored list, or null.
        /// </summary>
        public static string GetRefParameterFromMaterialIdAndParameterId(string materialId, string parameterId)
        {
            if (!MaterialIdToParameterRefMapping.ContainsKeyA(materialId) ||
                !MaterialIdToParameterRefMapping.ContainsKeyB(parameterId))
            {
                return null;
            }

            return MaterialIdToParameterRefMapping.GetValues(materialId, parameterId).FirstOrDefault()?.FirstOrDefault();
        }
        

        /// <summary>
        /// Parses one material into materialDefinitions, first recursing into its parent so the
        /// inherited parameters are in place. A material is added only if its value is an object
        /// with a non-empty "name" and a "parameters" object; otherwise it is left out. Each
        /// parameter starts from the inherited clone when one exists, so only the attributes the
        /// child lists override it.
        /// </summary>
        private static void ProcessMaterialDefinition(int majorVersion, int minorVersion,
            KeyValuePair<string, object> materialPair, IDictionary<string, object> materials,
            ref DoubleDictionary<string, DsPbrMaterialDefinitionInfo> materialDefinitions)
        {
            // Prevents reprocessing: a parent already reached through inheritance is not parsed
            // again when the outer loop arrives at it.
            if (materialDefinitions.ContainsKey(materialPair.Key)) return;

            IDictionary<string, object> materialObject = materialPair.Value as IDictionary<string, object>;
            if (materialObject == null)
            {
                return;
            }

            if (!materialObject.TryGetValue(MaterialsMaterialNameToken, out object materialNameRaw))
            {
                return;
            }

            string materialName = ConvertValue<string>(materialNameRaw);


            if (string.IsNullOrEmpty(materialName)) return;
            // Localization and legacy mappings are registered before the parameters check, so a
            // material that is left out later still keeps its localized name.
            if (LocalizationDictionary.TryGetValue(materialName, out var materialLocalizations))
            {
                if (!MaterialDisplayNamesLocalizationDictionary.ContainsKey(materialPair.Key))
                {
                    MaterialDisplayNamesLocalizationDictionary.Add(materialPair.Key, materialLocalizations);
                }

                if (!LegacyMaterialDisplayNameToMaterialIdDictionary.ContainsKey(materialName))
                {
                    LegacyMaterialDisplayNameToMaterialIdDictionary.Add(materialName, materialPair.Key);
                }
            }

            // DisplayName holds the JSON id; the localized text comes from the lookup tables.
            var materialDefinitionInfo = new DsPbrMaterialDefinitionInfo
            {
                DisplayName = materialPair.Key,
                MajorVersion = majorVersion,
                MinorVersion = minorVersion
            };
            var inheritedMaterialObject = default(IDictionary<string, object>);
            // Check for inheritance
            if (materialObject.TryGetValue(MaterialsMaterialInheritsToken, out var inheritedMaterialData))
            {
                string inheritedMaterial = ConvertValue<string>(inheritedMaterialData);
                if (!string.IsNullOrEmpty(inheritedMaterial))
                {
                    // String.Equals here is ordinal and case-sensitive; First throws
                    // InvalidOperationException when no material has that name.
                    var inheritedMaterialKey =
                        materials.Keys.First(k => k.Equals(inheritedMaterial)); // Find actual case-sensitive key
                    inheritedMaterialObject = materials[inheritedMaterialKey] as IDictionary<string, object>;
                    // Recursively load the inherited material
                    ProcessMaterialDefinition(majorVersion, minorVersion,
                        new KeyValuePair<string, object>(inheritedMaterialKey, inheritedMaterialObject), materials,
                        ref materialDefinitions);
                    // Inherited entries are added to the child as clones, and the child's own
                    // parameter attributes are applied on top of them below.
                    foreach (var existing in materialDefinitions[inheritedMaterial].GenericMaterialAttributeSet
                                 .Attributes)
                    {
                        var clone = (GenericMaterialParameterAttributeEntry)existing.Value.Clone();
                        materialDefinitionInfo.AddDsPbrMaterialParameter(existing.Key, clone);
                    }
                }
            }

            // Collect parameters from inheritance and current material
            if (materialObject.TryGetValue(MaterialsMaterialParametersToken, out var parametersRaw) &&
                parametersRaw is IDictionary<string, object> parameters)
            {
                foreach (var parameterPair in parameters)
                {
                    if (parameterPair.Value is not IDictionary<string, object> parameterValues)
                    {
                        continue;
                    }

                    // Reuses the inherited entry when one exists; otherwise a fresh entry is
                    // created.
                    materialDefinitionInfo.GenericMaterialAttributeSet.Attributes.TryGetValue(
                        parameterPair.Key,
                        out var genericMaterialAttributeEntry);

                    genericMaterialAttributeEntry = genericMaterialAttributeEntry ??
                                                    new GenericMaterialParameterAttributeEntry();

                    if (parameterValues.TryGetValue(MaterialsMaterialParameterNameToken,
                            out var paramMappedNameRawData))
                    {
                        string nameStrRep = ConvertValue<string>(paramMappedNameRawData);
                        if (LocalizationDictionary.TryGetValue(nameStrRep,
                                out var parameterLocalizations))
                        {
                            if (!ParameterDisplayNamesLocalizationDictionary.ContainsKey(parameterPair.Key))
                            {
                                ParameterDisplayNamesLocalizationDictionary.Add(parameterPair.Key,
                                    parameterLocalizations);
                            }

                            if (!LegacyParameterDisplayNameToParameterIdDictionary.ContainsKey(nameStrRep))
                            {
                                LegacyParameterDisplayNameToParameterIdDictionary.Add(nameStrRep,
                                    parameterPair.Key);
                            }
                        }

                        // Set only when the parameter lists a name, so otherwise an inherited
                        // DisplayName is kept.
                        genericMaterialAttributeEntry.DisplayName = parameterPair.Key;
                    }

                    // The parameter's own "type" wins; without one, the type is looked up along
                    // the inheritance chain. An unknown type skips the parameter, leaving any
                    // inherited entry in place.
                    var type = DetermineParameterType(parameterPair, inheritedMaterialObject, materials);
                    if (type == typeof(InvalidType))
                    {
                        continue;
                    }

                    // Converting ParameterAttributes
                    if (parameterValues.TryGetValue(MaterialsMaterialParameterUniformToken,
                            out var isUniformRawData))
                    {
                        genericMaterialAttributeEntry.IsUniform = ConvertValue<bool>(isUniformRawData);
                    }

                    // Min and max go through the full converter so "$ref" values resolve, but they
                    // are stored only when the result is a float; bounds on a boolean parameter
                    // are ignored.
                    if (parameterValues.TryGetValue(MaterialsMaterialParameterMinToken, out var minRawData))
                    {
                        string refStr = null;
                        var val = ConvertValueToType(minRawData, type, materials, null, null, ref refStr);

                        if (val is float minFloat)
                        {
                            genericMaterialAttributeEntry.MinRange = minFloat;
                        }
                    }

                    if (parameterValues.TryGetValue(MaterialsMaterialParameterMaxToken, out var maxRawData))
                    {
                        string refStr = null;
                        var val = ConvertValueToType(maxRawData, type, materials, null, null, ref refStr);

                        if (val is float maxFloat)
                        {
                            genericMaterialAttributeEntry.MaxRange = maxFloat;
                        }
                    }

                    // Receives the name of the last object walked in a "$ref" path, which is
                    // recorded below for GetRefParameterFromMaterialIdAndParameterId.
                    string refOutStr = null;
                    if (parameterValues.TryGetValue(MaterialsMaterialParameterDefaultToken,
                            out var initialValue))
                    {
                        genericMaterialAttributeEntry.Value = ConvertValueToType(initialValue, type, materials,
                            type == typeof(DsPbrEnum) ? parameterValues : null,
                            type == typeof(DsPbrEnum) ? genericMaterialAttributeEntry : null, ref refOutStr);

                        if (genericMaterialAttributeEntry.Value is DsPbrEnum initialDsPbrEnum)
                        {
                            initialDsPbrEnum.ParamName = parameterPair.Key;
                        }

                        // Appends to the list already stored for this material and parameter, or
                        // starts a one-element list.
                        if (refOutStr != null)
                        {
                            if (MaterialIdToParameterRefMapping.ContainsKeyA(materialPair.Key))
                            {
                                if (MaterialIdToParameterRefMapping.ContainsKeyB(parameterPair.Key) &&
                                    MaterialIdToParameterRefMapping.GetValues(materialPair.Key, parameterPair.Key).Any())
                                {
                                    MaterialIdToParameterRefMapping.GetValues(materialPair.Key, parameterPair.Key)
                                        .First().Add(refOutStr);
                                }
                                else
                                {
                                    MaterialIdToParameterRefMapping.Add(materialPair.Key, parameterPair.Key,
                                        new List<string>() { refOutStr });
                                }
                            }
                            else
                            {
                                MaterialIdToParameterRefMapping.Add(materialPair.Key, parameterPair.Key,
                                    new List<string>() { refOutStr });
                            }
                        }
                    }

                    // Rebuilds the enum whenever an "enum" key is present. It keeps the current
                    // selection string, from the default or the inherited value, while refreshing
                    // the entries, so a child can change the choices without restating the
                    // default.
                    if (parameterValues.ContainsKey(MaterialsMaterialParameterEnumToken))
                    {
                        string refStr = null;
                        var initialValueStr = (genericMaterialAttributeEntry.Value as DsPbrEnum)?.StrRep;
                        genericMaterialAttributeEntry.Value = ConvertValueToType(initialValueStr, typeof(DsPbrEnum),
                            materials, parameterValues, genericMaterialAttributeEntry, ref refStr);

                        if (genericMaterialAttributeEntry.Value is DsPbrEnum initialDsPbrEnum)
                        {
                            initialDsPbrEnum.ParamName = parameterPair.Key;
                        }
                    }


                    // JSON integers arrive as long and are narrowed to int by Convert.ChangeType.
                    if (parameterValues.TryGetValue(MaterialsMaterialParameterUiOrderToken, out var uiOrderRawData))
                    {
                        genericMaterialAttributeEntry.UiOrder = ConvertValue<int>(uiOrderRawData);
                    }

                    if (parameterValues.TryGetValue(MaterialsMaterialParameterGroupToken, out var groupRawData))
                    {
                        // Only the localized forms of the group are kept; the raw group string is
                        // not stored on the entry.
                        string groupStrRep = ConvertValue<string>(groupRawData);
                        if (LocalizationDictionary.TryGetValue(groupStrRep,
                                out var parameterGroupLocalizations))
                        {
                            if (!ParameterGroupNamesLocalizationDictionary.ContainsKey(parameterPair.Key))
                            {
                                ParameterGroupNamesLocalizationDictionary.Add(parameterPair.Key,
                                    parameterGroupLocalizations);
                            }
                        }
                    }

                    if (parameterValues.TryGetValue(MaterialsMaterialParameterHiddenToken, out var isHiddenRawData))
                    {
                        genericMaterialAttributeEntry.IsHidden = ConvertValue<bool>(isHiddenRawData);
                    }


                    materialDefinitionInfo.AddDsPbrMaterialParameter(parameterPair.Key,
                        genericMaterialAttributeEntry);
                }
            }
            else
            {
                // A material without a "parameters" object is never added, even when it inherits.
                return;
            }

            materialDefinitions.Add(materialPair.Key, materialDefinitionInfo);
        }

        /// <summary>
        /// Resolves a parameter's value type from its own "type" string, else by walking up the
        /// inherited JSON objects. Each step looks up the same parameter key in the current parent,
        /// then moves to that parent's parent; when a parent lacks the key, the default pair has a
        /// null value and the search continues upward. Example: a child lists roughness without a
        /// type and its parent declares it as float, so float is returned. Reaching the end of the
        /// chain yields InvalidType.
        /// </summary>
        private static Type DetermineParameterType(KeyValuePair<string, object> parameterPair,
            IDictionary<string, object> inheritedMaterialObject, IDictionary<string, object> materials)
        {
            if (parameterPair.Value is IDictionary<string, object> values)
            {
                string typeStrRep = null;
                if (values.TryGetValue(MaterialsMaterialParameterTypeToken, out var typeToken))
                {
                    typeStrRep = ConvertValue<string>(typeToken);
                }

                if (!string.IsNullOrEmpty(typeStrRep))
                {
                    // Matching is case-insensitive; a given but unknown type string returns
                    // InvalidType at once, without consulting parents, and normal and vector both
                    // map to Float3.
                    return typeStrRep.ToLowerInvariant() switch
                    {
                        "boolean" => typeof(bool),
                        "float" => typeof(float),
                        "color" => typeof(Color3F),
                        "normal" => typeof(Float3),
                        "vector" => typeof(Float3),
                        "enum" => typeof(DsPbrEnum),
                        _ => typeof(InvalidType),
                    };
                }
            }

            // If parameter doesn't exist in last "inherited" iteration, search again in higher order inherited material
            if (inheritedMaterialObject != null)
            {
                var matchedParameterPair = default(KeyValuePair<string, object>);
                if (inheritedMaterialObject.TryGetValue(MaterialsMaterialParametersToken,
                        out object parametersToken))
                {
                    if (parametersToken is IDictionary<string, object> iparameters)
                    {
                        var matchedParameter = iparameters.Keys.FirstOrDefault(pk => pk.Equals(parameterPair.Key));
                        if (!string.IsNullOrEmpty(matchedParameter))
                        {
                            matchedParameterPair =
                                new KeyValuePair<string, object>(matchedParameter, iparameters[matchedParameter]);
                        }
                    }
                }

                IDictionary<string, object> srcInheritedMaterialObject = null;
                if (inheritedMaterialObject.TryGetValue(MaterialsMaterialInheritsToken, out var inheritedMaterialData))
                {
                    string inheritedMaterial = ConvertValue<string>(inheritedMaterialData);
                    if (!string.IsNullOrEmpty(inheritedMaterial))
                    {
                        var matchedMaterial =
                            materials.Keys.First(k => k.Equals(inheritedMaterial)); // Find actual case-sensitive key
                        srcInheritedMaterialObject =
                            materials[matchedMaterial] as IDictionary<string, object>;
                    }
                }

                return DetermineParameterType(matchedParameterPair, srcInheritedMaterialObject, materials);
            }

            return typeof(InvalidType);
        }

        /// <summary>
        /// Converts a raw JSON value to the requested type. A "$ref" object is resolved first by
        /// splitting its path on '/': parts before "materials" are skipped, each part naming an
        /// object moves down and is recorded in refPointer, and the first non-object value is
        /// converted directly. Example: "materials/basic/parameters/roughness/default" leaves
        /// refPointer as roughness and converts the default value. For DsPbrEnum, parameter and
        /// entry must be non-null.
        /// </summary>
        private static object ConvertValueToType(object value, Type type,
            IDictionary<string, object> materials, IDictionary<string, object> parameter, GenericMaterialParameterAttributeEntry entry, ref string refPointer)
        {
            if (value is IDictionary<string, object> valuesWithRef && valuesWithRef.ContainsKey("$ref"))
            {
                string refStr = valuesWithRef["$ref"] as string;
                if (refStr != null)
                {
                    var components = refStr.Split('/');
                    IDictionary<string, object> currDictionary = null;
                    foreach (var component in components)
                    {
                        if (component == MaterialsToken)
                        {
                            currDictionary = materials;
                            continue;
                        }

                        // Path parts that are not found are skipped without error.
                        if (currDictionary != null && currDictionary.TryGetValue(component, out var currValue))
                        {
                            if (currValue is IDictionary<string, object> currValueDictionary)
                            {
                                refPointer = component;
                                currDictionary = currValueDictionary;
                            }
                            else
                            {
                                // If the final component isn't a node, try to directly convert it.
                                return ConvertValueToType(currValue, type, materials,
                                    type == typeof(DsPbrEnum) ? parameter : null,
                                    type == typeof(DsPbrEnum) ? entry : null, ref refPointer);
                            }
                        }
                    }

                    // A path that ends on an object converts that object itself.
                    if (currDictionary != null)
                    {
                        return ConvertValueToType(currDictionary, type, materials,
                            type == typeof(DsPbrEnum) ? parameter : null,
                            type == typeof(DsPbrEnum) ? entry : null,
                            ref refPointer);
                    }
                }
            }

            if (type == typeof(bool) || type == typeof(float) || type == typeof(string) || type == typeof(int))
            {
                if (value is IDictionary<string, object> values)
                {
                    // Check if this is a special case with "infinity"
                    if (values.ContainsKey("infinity") && values["infinity"] is bool isInfinity)
                    {
                        // Returns a float whatever the requested type: true gives positive
                        // infinity, false gives 0.
                        return isInfinity ? float.PositiveInfinity : 0.0f;
                    }
                }

                // For simple conversions like float to bool
                return Convert.ChangeType(value, type);
            }

            if (type == typeof(Color3F))
            {
                // Color and vector values must be lists of at least three numbers; any other shape
                // makes the cast or the indexing throw.
                var list = (List<object>)value;
                return new Color3F(Convert.ToSingle(list[0]), Convert.ToSingle(list[1]), Convert.ToSingle(list[2]))
                    .Gamma(); // Gamma to adjust for color representation in pbr
            }

            if (type == typeof(Float3))
            {
                var list = (List<object>)value;
                return new Float3(Convert.ToSingle(list[0]), Convert.ToSingle(list[1]), Convert.ToSingle(list[2]));
            }

            if (type == typeof(DsPbrEnum))
            {
                // Entries start from the enum already on the entry, such as an inherited one, and
                // are replaced only when the parameter's "enum" value is a list.
                List<string> entries = new List<string>();
                var entryDsPbrEnum = entry.Value as DsPbrEnum;
                if (entryDsPbrEnum != null)
                {
                    entries = entryDsPbrEnum.Entries.ToList();
                }
                if (parameter.TryGetValue(MaterialsMaterialParameterEnumToken, out var enumRaw))
                {
                    // Enums might be a list of strings or a dictionary with nested values
                    if (enumRaw is List<object> enumObj)
                    {
                        entries = enumObj.ConvertAll(Convert.ToString);
                    }
                }


                return new DsPbrEnum
                {
                    Entries = entries,
                    StrRep = ConvertValue<string>(value)
                };
            }

            // Reached for any other type, including InvalidType.
            throw new InvalidCastException($@"Provide logic to convert to: {type}");
        }

        /// <summary>
        /// Passes no materials table, so a "$ref" cannot resolve here and falls through to a plain
        /// conversion; a null value gives null for string.
        /// </summary>
        private static T ConvertValue<T>(object value)
        {
            Type type = typeof(T);
            // general conversion function
            string refOutStr = null;
            var object_value = ConvertValueToType(value, type, null, null, null, ref refOutStr);
            if (object_value == null)
            {
                return (T)(object)null;
            }

            return (T)object_value;
        }

        /// <summary>
        /// Registers the empty result in the cache before parsing, so the cached entry is the same
        /// instance that is filled below. A missing resource makes the StreamReader constructor
        /// throw, since GetManifestResourceStream then returns null.
        /// </summary>
        private static DoubleDictionary<string, DsPbrMaterialDefinitionInfo> LoadDSPBRDefinitions(
            string dsPbrFilePath, int majorVersion = 0, int minorVersion = 0)
        {
            if (CachedMaterialDefinitions.TryGetValue(majorVersion.GetHashCode() + minorVersion.GetHashCode() * 17,
                    out var cachedMaterialDefinitions))
            {
                return cachedMaterialDefinitions;
            }

            var materialDefinitions = new DoubleDictionary<string, DsPbrMaterialDefinitionInfo>();
            CachedMaterialDefinitions.Add(majorVersion.GetHashCode() + minorVersion.GetHashCode() * 17,
                materialDefinitions);
            using (Stream jsonStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(dsPbrFilePath))
            using (var jsonReader = new StreamReader(jsonStream))
            {
                // Deserializing to ExpandoObject yields nested objects as IDictionary<string,
                // object> and arrays as List<object>, the shapes the converters cast to.
                IDictionary<string, object> json = JsonConvert.DeserializeObject<ExpandoObject>(jsonReader.ReadToEnd());

                if (json.ContainsKey(MaterialsToken))
                {
                    if (json[MaterialsToken] is IDictionary<string, object> materials)
                    {
                        // Materials are visited in file order, and parents are processed earlier
                        // by recursion when a child needs them.
                        foreach (var pair in materials)
                        {
                            ProcessMaterialDefinition(majorVersion, minorVersion, pair, materials,
                                ref materialDefinitions);
                        }
                    }
                }
            }

            return materialDefinitions;
        }

        /// <summary>
        /// A duplicate Name makes Add throw, and a missing resource throws as well; either one
        /// fails the static initialization.
        /// </summary>
        private static Dictionary<string, string[]> LoadParameterAliases()
        {
            var definitions = new Dictionary<string, string[]>();
            using (Stream jsonStream =
                   Assembly.GetExecutingAssembly().GetManifestResourceStream(DspbrParameterAliasesPath))
            using (var jsonReader = new StreamReader(jsonStream))
            {
                var aliases = JsonConvert.DeserializeObject<ParameterAliasesObject[]>(jsonReader.ReadToEnd());
                foreach (var alias in aliases)
                {
                    definitions.Add(alias.Name, alias.Aliases);
                }
            }

            return definitions;
        }

        /// <summary>
        /// Reads each culture file that exists into a key-to-text map per culture, then pivots the
        /// result to key, then culture. Only the keys of the first loaded culture are used, so a
        /// key absent there is dropped even if other cultures have it. If no file loads, First
        /// throws.
        /// </summary>
        private static Dictionary<string, Dictionary<CultureInfo, string>> LoadLocalizationDictionary()
        {
            var localizedCulturesDictionary = new Dictionary<CultureInfo, Dictionary<string, string>>();
            foreach (var culturePathPair in DspbrLangPaths)
            {
                using (Stream jsonStream =
                       Assembly.GetExecutingAssembly().GetManifestResourceStream(culturePathPair.Value))
                {
                    if (jsonStream != null)
                    {
                        using (var jsonReader = new StreamReader(jsonStream))
                        {
                            string jsonString = jsonReader.ReadToEnd();
                            localizedCulturesDictionary.Add(culturePathPair.Key,
                                JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString));
                        }
                    }
                }
            }

            var localizedStringsDictionary = new Dictionary<string, Dictionary<CultureInfo, string>>();
            foreach (var key in localizedCulturesDictionary.First().Value.Keys)
            {
                var culturesStrings = new Dictionary<CultureInfo, string>();
                foreach (var cultureStrings in localizedCulturesDictionary)
                {
                    if (cultureStrings.Value.TryGetValue(key, out var currentString))
                    {
                        culturesStrings.Add(cultureStrings.Key, currentString);
                    }
                }

                localizedStringsDictionary.Add(key, culturesStrings);
            }

            return localizedStringsDictionary;
        }

        /// <summary>
        /// Marker type returned by DetermineParameterType for unknown or missing types; parameters
        /// that get it are skipped.
        /// </summary>
        public class InvalidType
        {
        }

        /// <summary>
        /// Shape of one entry in the aliases JSON array: a name and its aliases.
        /// </summary>
        private struct ParameterAliasesObject
        {
            public string Name { get; set; }
            public string[] Aliases { get; set; }
        }
    }
}
