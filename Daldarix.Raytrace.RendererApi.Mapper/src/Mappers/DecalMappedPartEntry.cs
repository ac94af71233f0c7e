/*
 * Pairs a part instance data model with a PositionWatcher in two settable properties; the class
 * holds no logic of its own.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.TransformHierarchy;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public class DecalMappedPartEntry
    {
        public IPartInstanceDataModel PartInstance { get; set; }
        public PositionWatcher PartPositionWatcher { get; set; }
    }
}
