/*
 * Returns opaque white (1, 1, 1, 1) for every vertex regardless of position or normal. The
 * constructor sets mOverwrite to true and mCreateIfNotExisting to false.
 */
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.ImportExport.GltfExporter.Shaders
{
    public class VertexColorFlattenerShader : VertexColorShader
    {
        public VertexColorFlattenerShader(MeshData data, Matrix34 objectToWorld) : base(data, objectToWorld)
        {
            mOverwrite = true;
            mCreateIfNotExisting = false;
        }

        public override ShaderFloat4 DoShading(Float3 p, Float3 n, int vertexBeingProcessed)
        {
            return new ShaderFloat4(1,1,1,1);
        }
    }
}
