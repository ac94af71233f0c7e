/*
 * Chooses which DataTemplate displays a material item. SelectTemplate sends decal view models
 * straight to DecalViewTemplate. For other IBaseDataModelViewModel items it unwraps BaseDataModel
 * to an inventory material data model and hands its Material to GetMaterialTemplate, which maps
 * the material's runtime type to one of the template properties. These properties are plain
 * setters with no defaults, so each must be assigned for its type to get a template. Anything that
 * is not such a view model, is not an inventory material, has an unmatched material type, or whose
 * matching template property is unset falls back to the base DataTemplateSelector result.
 */
using System.Windows;
using System.Windows.Controls;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.UI.Materials
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class MaterialTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AnisotropicMaterialViewTemplate { get; set; }
        public DataTemplate ColorMaterialViewTemplate { get; set; }
        public DataTemplate GenericMaterialViewTemplate { get; set; }
        public DataTemplate EmissiveMaterialViewTemplate { get; set; }
        public DataTemplate GlassMaterialViewTemplate { get; set; }
        public DataTemplate GemMaterialViewTemplate { get; set; }
        public DataTemplate MetalMaterialViewTemplate { get; set; }
        public DataTemplate MetallicPaintMaterialViewTemplate { get; set; }
        public DataTemplate MatteMaterialViewTemplate { get; set; }
        public DataTemplate PaintMaterialViewTemplate { get; set; }
        public DataTemplate PlasticMaterialViewTemplate { get; set; }
        public DataTemplate Look2MaterialViewTemplate { get; set; }
        public DataTemplate MultiLayerMaterialViewTemplate { get; set; }
        public DataTemplate ThinFilmMaterialViewTemplate { get; set; }
        public DataTemplate BackscatterMaterialViewTemplate { get; set; }
        public DataTemplate SubsurfaceMaterialViewTemplate { get; set; }
        public DataTemplate DecalViewTemplate { get; set; }
        public DataTemplate PbrMaterialViewTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var baseDataModelViewModel = item as IBaseDataModelViewModel;

            if (baseDataModelViewModel != null)
            {
                // Tested before the data model is unwrapped, so a decal view model gets
                // DecalViewTemplate regardless of what its BaseDataModel holds.
                if (item is IDecalViewModel)
                {
                    return DecalViewTemplate;
                }

                var inventoryMaterialDataModel = baseDataModelViewModel.BaseDataModel as IInventoryMaterialDataModel;

                if (inventoryMaterialDataModel != null)
                {
                    var userMaterial = inventoryMaterialDataModel.Material;

                    var dt = GetMaterialTemplate(userMaterial);
                    // A null here means either no type matched or the matching template property
                    // was never set; both cases drop through to the base selector instead of
                    // returning null.
                    if (dt != null)
                    {
                        return dt;
                    }
                }
            }

            return base.SelectTemplate(item, container);
        }

        /// <summary>
        /// Type tests run top to bottom and the first match wins, so if one of these material
        /// classes derived from another, a subclass listed after its base would get the base's
        /// template. Color and glass materials are further split by a property value.
        /// </summary>
        private DataTemplate GetMaterialTemplate(UserMaterial material)
        {
            var colorMat = material as ColorMaterial;
            if (colorMat != null)
            {
                // Exact equality: an Intensity of precisely 1 gets the plain color template, while
                // any other value, say 0.5 or 3, is shown with the emissive template.
                if (colorMat.Intensity == 1)
                {
                    return ColorMaterialViewTemplate;
                }
                
                return EmissiveMaterialViewTemplate;
            }

            var glassMat = material as GlassMaterial;
            if (glassMat != null)
            {
                // IsGem decides between the two glass views: false gives
                // GlassMaterialViewTemplate, true gives GemMaterialViewTemplate.
                if (glassMat.IsGem == false)
                {
                    return GlassMaterialViewTemplate;
                }

                return GemMaterialViewTemplate;
            }

            if (material is AnisotropicMaterial)
                return AnisotropicMaterialViewTemplate;

            if (material is GenericMaterial)
                return GenericMaterialViewTemplate;

            if (material is MetalMaterial)
                return MetalMaterialViewTemplate;

            if (material is MetallicPaintMaterial)
                return MetallicPaintMaterialViewTemplate;

            if (material is MatteMaterial)
                return MatteMaterialViewTemplate;

            if (material is PaintMaterial)
                return PaintMaterialViewTemplate;

            if (material is PlasticMaterial)
                return PlasticMaterialViewTemplate;

            if (material is Look2Material)
                return Look2MaterialViewTemplate;

            if (material is MultiLayerRuntimeMaterial)
                return MultiLayerMaterialViewTemplate;

            if (material is ThinFilmMaterial)
                return ThinFilmMaterialViewTemplate;

            if (material is BackscatterMaterial)
                return BackscatterMaterialViewTemplate;

            if (material is SubsurfaceMaterial)
                return SubsurfaceMaterialViewTemplate;

            if (material is PbrMaterial)
                return PbrMaterialViewTemplate;

            // Null tells SelectTemplate that no type matched, which also covers a null material,
            // since every cast and type test above fails on null.
            return null;
        }
    }
}
