/*
 * Returns the Z component of uv in red, green and blue with alpha 1.0, ignoring position and
 * normal. For example, a uv.Z of 0.3 gives (0.3, 0.3, 0.3, 1).
 */
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using MeshData = Daldarix.Exchange.Scene.Types.MeshData;

namespace Daldarix.ImportExport.GltfExporter.Shaders
{
    public class VertexShaderDepthMap : VertexShader
    {
        public VertexShaderDepthMap(MeshData data, Matrix34 objectToWorld) : base(data)
        {
        }

        public override ShaderFloat4 DoShading(Float3 pos, Float3 normal, Float3 uv)
        {
            return new ShaderFloat4(uv.Z, uv.Z, uv.Z, 1.0f);
        }
    }
}
