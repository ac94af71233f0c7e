/*
 * Carries one material as a message payload that is set once at construction.
 */
namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizMaterialChanged
    {
        public RprVizMaterial Material { get; private set; }

        public RprVizMaterialChanged(RprVizMaterial material)
        {
            Material = material;
        }
    }
}
