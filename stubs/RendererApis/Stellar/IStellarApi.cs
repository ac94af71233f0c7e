// Stand-in for the Stellar renderer adapter's API contract (Daldarix.Raytrace.Stellar.Adapter.Api.IStellarApi); the renderer is not rebuilt.
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.Stellar.Adapter.Api
{
    public interface IStellarApi : IRendererApi
    {
    }
}
