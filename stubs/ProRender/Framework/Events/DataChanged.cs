// Stand-in for the ProRender framework's scene-data messages (LANLETRA.ProRender.Framework.Events.*DataChanged): each carries the new data to the renderer.
using LANLETRA.ProRender.Framework.Data;

namespace LANLETRA.ProRender.Framework.Events
{
    public abstract class DataChanged<T>
    {
        protected DataChanged(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }

    public class SceneDataChanged : DataChanged<SceneData> { public SceneDataChanged(SceneData data) : base(data) { } }

    public class FloorDataChanged : DataChanged<FloorData> { public FloorDataChanged(FloorData data) : base(data) { } }

    public class CameraDataChanged : DataChanged<CameraData> { public CameraDataChanged(CameraData data) : base(data) { } }

    public class FiltersDataChanged : DataChanged<FiltersData> { public FiltersDataChanged(FiltersData data) : base(data) { } }

    public class PostEffectsDataChanged : DataChanged<PostEffectsData> { public PostEffectsDataChanged(PostEffectsData data) : base(data) { } }

    public class BackgroundDataChanged : DataChanged<BackgroundData> { public BackgroundDataChanged(BackgroundData data) : base(data) { } }

    public class ClippingDataChanged : DataChanged<ClippingData> { public ClippingDataChanged(ClippingData data) : base(data) { } }
}
