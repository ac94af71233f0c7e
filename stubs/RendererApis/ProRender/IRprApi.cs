// Stand-in for the ProRender renderer adapter's API contract (LANLETRA.ProRender.Adapter.IRprApi); the renderer is not rebuilt.
using Daldarix.Common.Interfaces.Raytrace;

namespace LANLETRA.ProRender.Adapter
{
    public interface IRprApi : IRendererApi
    {
    }
}
