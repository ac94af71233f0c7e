/*
 * Lists three surface detail techniques (bump, normal and displacement), whose Description
 * resource keys are paired with EnumLocalizedConverter for localized labels.
 */
using System.ComponentModel;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum BumpTechnique
    {
        [Description("NodePropertiesResources.NodePropertiesResource.NP_Bump")]
        Bump,
        [Description("NodePropertiesResources.NodePropertiesResource.TVM_Normal_Label")]
        Normal,
        [Description("NodePropertiesResources.NodePropertiesResource.TVM_Displacement_Label")]
        Displacement
    }
}
