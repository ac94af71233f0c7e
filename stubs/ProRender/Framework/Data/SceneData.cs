// Stand-in for the ProRender framework's scene settings (LANLETRA.ProRender.Framework.Data.SceneData and its parts).
namespace LANLETRA.ProRender.Framework.Data
{
    public class SceneData : DataObject
    {
        public FloorData Floor { get; set; } = new FloorData();
        public PostEffectsData PostProcess { get; set; } = new PostEffectsData();
        public FiltersData Filters { get; set; } = new FiltersData();
        public QualityData Quality { get; set; } = new QualityData();
        public RenderData Render { get; set; } = new RenderData();
        public FrameBuffersData FrameBuffers { get; set; } = new FrameBuffersData();
        public ResolutionData Resolution { get; set; } = new ResolutionData();
    }

    public class QualityData : DataObject
    {
        public uint MaxRayBounces { get; set; }
    }

    public class RenderData : DataObject
    {
        public float MinMaterialRoughness { get; set; }
    }

    /// <summary>
    /// Frame size in pixels; layers stack vertically, HeightScale of them.
    /// </summary>
    public class ResolutionData : DataObject
    {
        public uint Width { get; set; }
        public uint Height { get; set; }
        public int HeightScale { get; set; } = 1;
    }

    public class FloorData : DataObject
    {
        public float Width { get; set; }
        public float Depth { get; set; }
        public float ShadowIntensity { get; set; }
        public float ReflectionIntensity { get; set; }
        public float ReflectionRoughness { get; set; }
    }
}
