/*
 * Groups a part instance with an instance name and a flag telling whether the part is patterned.
 */
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public class DecalPartAttachmentEntry
    {
        public string InstanceName { get; set; }

        public IPartInstanceDataModel PartInstance { get; set; }

        public bool IsOnPatternedPart { get; set; }
    }
}
