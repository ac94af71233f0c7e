/*
 * Plain holder that pairs a part instance data model with a PositionWatcher in two public fields
 * and has no behavior of its own.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.TransformHierarchy;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class DecalMappedPartEntry
    {
        public IPartInstanceDataModel PartInstance;

        public PositionWatcher PartPositionWatcher;
    }

}
