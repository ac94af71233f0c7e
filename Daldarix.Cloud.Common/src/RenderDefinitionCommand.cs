using System;
using System.Xml.Serialization;

namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// Base of the render definition commands: what a render job renders.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SingleFrameRenderDefinitionCommand))]
    [XmlInclude(typeof(AllCamerasRenderDefinitionCommand))]
    [XmlInclude(typeof(AllConfigurationsRenderDefinitionCommand))]
    [XmlInclude(typeof(PanoramicRenderDefinitionCommand))]
    [XmlInclude(typeof(PanoTurntableRenderDefinitionCommand))]
    [XmlInclude(typeof(AnimationRenderDefinitionCommand))]
    [XmlInclude(typeof(TurntableRenderDefinitionCommand))]
    [XmlInclude(typeof(SkyStudyRenderDefinitionCommand))]
    public class RenderDefinitionCommand
    {
    }
}
