/*
 * Plain holder with public fields and no behaviour: a shader graph, a GUID list that starts empty
 * (the only field initialised here), and six strings, one per texture channel named by the field,
 * which stay null until assigned.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.Base;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.Interfaces.Neuray;
    using Daldarix.Common.Interfaces.Raytrace.Data;
    using Daldarix.LocalizationResources;

    public class MaterialImplInfo
    {
        public ShaderGraph shaderGraph;
        public Daldarix.Common.Base.Collections.GuidList TextureReferencesGuidList = new Common.Base.Collections.GuidList();

        public string diffuseTextureParameter;
        public string metallicTextureParameter;
        public string roughnessTextureParameter;
        public string specularTextureParameter;
        public string anisoTextureParameter;
        public string transparencyTextureParameter;
    }
}
