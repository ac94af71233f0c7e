/*
 * Lists the ways imported items can be grouped for material mapping. The options range from
 * flattening through material, layer, file and structure based groupings to the SW variants.
 * IImportSettingsDataModel.ImportMapping holds one of them, and the localized type converter shows
 * members by their Description resource keys.
 */
namespace Daldarix.Common.Interfaces.Import
{
    using global::System.ComponentModel;
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(Daldarix.Common.Base.TypeConverters.EnumLocalizedConverter))]
    public enum ImportMaterialMappingGroupingTypes
    {
        [Description("EnumResources.EnumResource.ImportMaterialMappingGroupingTypes_Flatten")]
        Flatten = 0,

        /// <summary>
        /// Takes 1 implicitly after Flatten = 0, so Layer is 2 and MaterialAndLayer is 3, which the
        /// explicit 4 below continues without a gap.
        /// </summary>
        [Description("EnumResources.EnumResource.ImportAppearanceMappingGroupingTypes_Appearance")]
        Material,

        [Description("EnumResources.EnumResource.ImportMaterialMappingGroupingTypes_Layer")]
        Layer,

        [Description("EnumResources.EnumResource.ImportAppearanceMappingGroupingTypes_AppearanceAndLayer")]
        MaterialAndLayer, //aggregation is stated as materialandlayer, but actually layer and material

        /// <summary>
        /// This member and the next two carry no Description attribute, unlike every other member
        /// of the enum.
        /// </summary>
        Material_Layer_File = 4,

        OneLevelDown_Leaves = 5,

        Collection_OneLevelDown_Material_Leaves = 6,

        [Description("EnumResources.EnumResource.ImportMaterialMappingGroupingTypes_Automatic")]
        Automatic = 7,

        [Description("EnumResources.EnumResource.ImportAppearanceMappingGroupingTypes_LayerAndAppearance")]
        LayerAndMaterial = 8,

        [Description("EnumResources.EnumResource.ImportAppearanceMappingGroupingTypes_GroupAndAppearance")]
        GroupAndMaterial = 9,

        [Description("EnumResources.EnumResource.ImportMaterialMappingGroupingTypes_Retain_Structure")]
        Retain_Structure = 10,

        [Description("EnumResources.EnumResource.ImportAppearanceMappingGroupingTypes_SWPart")]
        SWGroupAndMaterial = 11,

        [Description("EnumResources.EnumResource.ImportAppearanceMappingGroupingTypes_SWAutomatic")]
        SWAutomatic = 12,

        [Description("EnumResources.EnumResource.ImportAppearanceMappingGroupingTypes_SWAppearance")]
        SWAppearance = 13
    }
}
