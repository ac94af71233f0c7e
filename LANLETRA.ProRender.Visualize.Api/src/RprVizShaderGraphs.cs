/*
 * Name-keyed collection of shader graph data, used through the base collection's Has, Add and
 * Update.
 */
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizShaderGraphs : RprVizCollection<ShaderGraph>
    {
    }
}
