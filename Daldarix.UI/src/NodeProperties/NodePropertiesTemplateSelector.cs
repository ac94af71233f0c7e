/*
 * Chooses which WPF DataTemplate the node properties panel uses for the bound item. SelectTemplate
 * sorts the item into one of three kinds: a single view model is matched by the type of its
 * BaseDataModel through GetDataTemplate, a multi view model is matched through
 * GetMultiDataTemplate, and a bare IList gets the generic multi-selection template. If no match is
 * found, or the matched template property is null, the item goes to the base selector, which
 * returns null.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.UI.NodeProperties
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class NodePropertiesTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each template is set from outside, usually in XAML; one left unset reads as null, so the
        /// items it would serve go to the base fallback.
        /// </summary>
        public DataTemplate BackgroundViewTemplate { get; set; }
        public DataTemplate BackgroundPlateViewTemplate { get; set; }
        public DataTemplate CameraViewTemplate { get; set; }
        public DataTemplate LightViewTemplate { get; set; }
        public DataTemplate MaterialViewTemplate { get; set; }
        public DataTemplate GenericMaterialViewTemplate { get; set; }
        public DataTemplate DecalViewTemplate { get; set; }
        public DataTemplate CutPlaneViewTemplate { get; set; }
        public DataTemplate ModelViewTemplate { get; set; }
        public DataTemplate PatternViewTemplate { get; set; }
        public DataTemplate PartViewTemplate { get; set; }
        public DataTemplate ModelSetViewTemplate { get; set; }
        public DataTemplate TextureViewTemplate { get; set; }
        public DataTemplate MultiModelViewTemplate { get; set; }
        public DataTemplate MultiPartViewTemplate { get; set; }
        public DataTemplate MultiMaterialViewTemplate { get; set; }
        public DataTemplate MultiDecalViewTemplate { get; set; }
        public DataTemplate MultiBackgroundPlateViewTemplate { get; set; }
        public DataTemplate MultiBackgroundViewTemplate { get; set; }
        public DataTemplate MultiSelectionViewTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The as casts give null for a null item or a non-matching type, so a null item skips
            // every branch and reaches the base call.
            IBaseDataModelViewModel vm = item as IBaseDataModelViewModel;
            IMultiDataModelViewModel multiVm = item as IMultiDataModelViewModel;

            // The single view model check comes first, so an item that also implements
            // IMultiDataModelViewModel is never matched as a multi view model, even when its own
            // lookup returns null.
            if (vm != null)
            {
                DataTemplate template = GetDataTemplate(vm.BaseDataModel);

                if (template != null)
                {
                    return template;
                }
            }
            else if (multiVm != null)
            {
                DataTemplate template = GetMultiDataTemplate(multiVm);

                if (template != null)
                {
                    return template;
                }
            }
            else if (item is IList)
            {
                return MultiSelectionViewTemplate;
            }

            return base.SelectTemplate(item, container);
        }

        /// <summary>
        /// Checks run in order and the first matching interface wins, so a view model that
        /// implements two multi interfaces gets the template of the earlier check.
        /// </summary>
        public DataTemplate GetMultiDataTemplate(IMultiDataModelViewModel multiViewModel)
        {
            if (multiViewModel is IMultiModelViewModel)
            {
                return MultiModelViewTemplate;
            }
            else if (multiViewModel is IMultiPartViewModel)
            {
                return MultiPartViewTemplate;
            }
            else if (multiViewModel is IMultiMaterialViewModel)
            {
                return MultiMaterialViewTemplate;
            }
            else if (multiViewModel is IMultiDecalViewModel)
            {
                return MultiDecalViewTemplate;
            }
            else if (multiViewModel is IMultiBackgroundPlateViewModel)
            {
                return MultiBackgroundPlateViewTemplate;
            }
            else if (multiViewModel is IMultiBackgroundViewModel)
            {
                return MultiBackgroundViewTemplate;
            }
            else if (multiViewModel is IMultiCameraViewModel)
            {
                return MultiSelectionViewTemplate;
            }

            // Null means no match, and SelectTemplate turns it into the base fallback.
            return null;
        }

        /// <summary>
        /// The first matching interface wins here too: a model that implements both
        /// IModelInstanceDataModel and IPartInstanceDataModel gets ModelViewTemplate. A null model
        /// matches nothing and returns null.
        /// </summary>
        public DataTemplate GetDataTemplate(IBaseDataModel model)
        {
            if (model is IBackgroundDataModel)
            {
                return BackgroundViewTemplate;
            }
            else if (model is IBackgroundPlateDataModel)
            {
                return BackgroundPlateViewTemplate;
            }
            else if (model is ICameraDataModel)
            {
                return CameraViewTemplate;
            }
            else if (model is ILightDataModel)
            {
                return LightViewTemplate;
            }
            else if (model is IInventoryMaterialDataModel)
            {
                IInventoryMaterialDataModel material = model as IInventoryMaterialDataModel;
                // Among inventory materials, the wrapped Material object decides the template: an
                // IGenericUserMaterial gets the generic editor, and every other material gets the
                // standard one.
                if (material.Material is IGenericUserMaterial)
                {
                    return GenericMaterialViewTemplate;
                }
                else
                {
                    return MaterialViewTemplate;
                }
            }
            else if (model is IDecalDataModel)
            {
                return DecalViewTemplate;
            }
            else if (model is ICutPlaneDataModel)
            {
                return CutPlaneViewTemplate;
            }
            else if (model is IModelInstanceDataModel)
            {
                return ModelViewTemplate;
            }
            else if (model is IPatternInstanceDm)
            {
                return PatternViewTemplate;
            }
            else if (model is IPartInstanceDataModel)
            {
                return PartViewTemplate;
            }
            else if (model is IModelSetDataModel)
            {
                return ModelSetViewTemplate;
            }
            else if (model is IInventoryTextureDataModel)
            {
                return TextureViewTemplate;
            }

            return null;
        }
    }
}
