/*
 * Pairs a part instance with an instance name as a plain data holder.
 */
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class DecalPartAttachmentEntry
    {
        public IPartInstanceDataModel PartInstance;
        public string InstanceName;

    }
}
