/*
 * Name-keyed collection of shaders. Adding a shader whose name is null is ignored instead of
 * stored.
 */
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizShaders : RprVizCollection<RprVizShader>
    {
        public void Add(RprVizShader shader)
        {
            if (shader.Name == null)
            {
                return;
            }
            Add(shader.Name, shader);
        }
    }
}
