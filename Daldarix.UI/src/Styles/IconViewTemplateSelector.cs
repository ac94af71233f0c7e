/*
 * Picks the data template for each icon-view item by testing which view-model interface it
 * implements. Background items are further split by their BackgroundMode. The templates are plain
 * settable properties, so a template left unset makes matching items get null.
 */
using System.Windows;
using System.Windows.Controls;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Project.Base;

namespace Daldarix.UI.Styles
{
    public class IconViewTemplateSelector : DataTemplateSelector
    {
        #region Properties

        /// <summary>
        /// Fallback for items that match none of the interface tests in SelectTemplate.
        /// </summary>
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate AppearanceTemplate { get; set; }
        public DataTemplate DecalTemplate { get; set; }
        public DataTemplate EnvironmentDataTemplate { get; set; }
        public DataTemplate SunlightEnvironmentDataTemplate { get; set; }
        public DataTemplate BackplateDataTemplate { get; set; }
        public DataTemplate LightDataTemplate { get; set; }
        public DataTemplate CameraDataTemplate { get; set; }

        #endregion Properties

        #region Overrides of DataTemplateSelector

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The tests run in this order and the first match wins. For example, an item
            // implementing both IDecalViewModel and IMaterialViewModel gets DecalTemplate, so
            // reordering changes what such items show.
            if (item is IDecalViewModel)
            {
                return DecalTemplate;
            }
            else if (item is IMaterialViewModel)
            {
                return AppearanceTemplate;
            }
            else if (item is IBackgroundPlateViewModel)
            {
                return BackplateDataTemplate;
            }
            else if (item is ILightViewModel)
            {
                return LightDataTemplate;
            }
            else if (item is ICameraViewModel)
            {
                return CameraDataTemplate;
            }
            else if (item is IBackgroundViewModel)
            {
                IBackgroundViewModel b = item as IBackgroundViewModel;
                // Only Sunlight mode gets the sunlight template; every other BackgroundMode value
                // falls through to EnvironmentDataTemplate.
                if (b.BackgroundMode == BackgroundMode.Sunlight)
                {
                    return SunlightEnvironmentDataTemplate;
                }
                else
                {
                    return EnvironmentDataTemplate;
                }
            }
            // Null items also end here, because a null reference matches none of the type tests.
            return DefaultTemplate;
        }

        #endregion Overrides of DataTemplateSelector
    }
}
