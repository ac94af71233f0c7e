/*
 * Pairs one material-mapping grouping type with the display name and tooltip shown for it,
 * choosing other texts when the import is an SW import. The constructor reads three lookup tables,
 * all filled by field initializers before its body runs: general tooltips, SW tooltips, and SW
 * name overrides that swap the enum value used for the name. The name always comes from
 * EnumLocalizedValueConverter, and every value is fixed after construction because the setters are
 * private.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.Interfaces.Import;
using Daldarix.LocalizationResources.TooltipResources;

namespace Daldarix.Rendering.ApplicationLayer.ImportDialog
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class ImportMaterialMappingGroupingTypeWithToolTip
    {
        /// <summary>
        /// Always the value passed in, even when the SW name is taken from another value.
        /// </summary>
        public ImportMaterialMappingGroupingTypes ImportMaterialMappingGroupingType { get; private set; }
        public string Name { get; private set; }
        public string Tooltip { get; private set; }

        /// <summary>
        /// Each instance builds its own copies of these tables.
        /// </summary>
        private readonly Dictionary<ImportMaterialMappingGroupingTypes, string> _toolTips = new Dictionary<ImportMaterialMappingGroupingTypes, string>
        {
            {ImportMaterialMappingGroupingTypes.Automatic,              TooltipResource.IMMGT_Automatic},
            {ImportMaterialMappingGroupingTypes.Flatten,                TooltipResource.IMMGT_Flatten},
            {ImportMaterialMappingGroupingTypes.GroupAndMaterial,          TooltipResource.IMMGT_GroupAndApperance},
            {ImportMaterialMappingGroupingTypes.Layer,                  TooltipResource.IMMGT_Layer},
            {ImportMaterialMappingGroupingTypes.LayerAndMaterial,     TooltipResource.IMMGT_LayerAndApperance},
            {ImportMaterialMappingGroupingTypes.MaterialAndLayer,     TooltipResource.IMMGT_AppearanceAndLayer},
            {ImportMaterialMappingGroupingTypes.Retain_Structure,        TooltipResource.IMMGT_RetainStructure},
            {ImportMaterialMappingGroupingTypes.Material,               TooltipResource.IMMGT_Material}
        };

        /// <summary>
        /// Tooltips for SW imports. Flatten and the three layer options share the not-recommended
        /// text.
        /// </summary>
        private readonly Dictionary<ImportMaterialMappingGroupingTypes, string> _toolTipsSW = new Dictionary<ImportMaterialMappingGroupingTypes, string>
        {
            {ImportMaterialMappingGroupingTypes.Automatic,              TooltipResource.IMMGT_SWAutomatic},
            {ImportMaterialMappingGroupingTypes.Flatten,                TooltipResource.IMMGT_SWNotRecommended},
            {ImportMaterialMappingGroupingTypes.GroupAndMaterial,          TooltipResource.IMMGT_SWGroupAndApperance},
            {ImportMaterialMappingGroupingTypes.Layer,                  TooltipResource.IMMGT_SWNotRecommended},
            {ImportMaterialMappingGroupingTypes.LayerAndMaterial,     TooltipResource.IMMGT_SWNotRecommended},
            {ImportMaterialMappingGroupingTypes.MaterialAndLayer,     TooltipResource.IMMGT_SWNotRecommended},
            {ImportMaterialMappingGroupingTypes.Retain_Structure,        TooltipResource.IMMGT_SWRetainStructure},
            {ImportMaterialMappingGroupingTypes.Material,               TooltipResource.IMMGT_SWMaterial }
        };

        /// <summary>
        /// Only Automatic and GeometrySetup are named after a different enum value for SW imports.
        /// ImportMaterialMappingGroupingType keeps the value that was passed in.
        /// </summary>
        private readonly Dictionary<ImportMaterialMappingGroupingTypes, ImportMaterialMappingGroupingTypes> _nameOverrideSW = new Dictionary<ImportMaterialMappingGroupingTypes, ImportMaterialMappingGroupingTypes>
        {
            { ImportMaterialMappingGroupingTypes.Automatic,         ImportMaterialMappingGroupingTypes.SWAutomatic},
            { ImportMaterialMappingGroupingTypes.GroupAndMaterial,     ImportMaterialMappingGroupingTypes.SWGroupAndMaterial}
        };

        /// <summary>
        /// Example: Automatic as an SW import keeps ImportMaterialMappingGroupingType Automatic,
        /// takes its Name from SWAutomatic and its Tooltip from IMMGT_SWAutomatic; Layer as an SW
        /// import keeps the Layer name but gets IMMGT_SWNotRecommended.
        /// </summary>
        public ImportMaterialMappingGroupingTypeWithToolTip(ImportMaterialMappingGroupingTypes importMaterialMappingGroupingType, bool isSWImport)
        {
            ImportMaterialMappingGroupingType = importMaterialMappingGroupingType;
            // One converter per instance, used only for Name.
            var c = new EnumLocalizedValueConverter();

            if (isSWImport)
            {
                // A type missing from an SW table falls back to its general name or tooltip.
                Name = c.Convert(_nameOverrideSW.ContainsKey(ImportMaterialMappingGroupingType)
                   ? _nameOverrideSW[ImportMaterialMappingGroupingType]
                   : ImportMaterialMappingGroupingType);
                // Both tooltip tables hold the same eight keys, so the general table is reached
                // here only for a type listed in neither.
                Tooltip = _toolTipsSW.ContainsKey(ImportMaterialMappingGroupingType)
                   ? _toolTipsSW[ImportMaterialMappingGroupingType]
                   : _toolTips[ImportMaterialMappingGroupingType];
            }
            else
            {
                // Outside SW imports the type's own value gives the name, with no override.
                Name = c.Convert(ImportMaterialMappingGroupingType);
                // Only the eight types listed in _toolTips may be passed. Any other type, such as
                // SWAutomaticShow itself, throws KeyNotFoundException here and in the SW branch.
                Tooltip = _toolTips[ImportMaterialMappingGroupingType];
            }
        }
    }
}
