// Stand-in for SharpDX.D3DCompiler (not served): the counts reflection reports for a shader.
namespace SharpDX.D3DCompiler
{
    public struct ShaderDescription
    {
        public int ConstantBuffers;
        public int BoundResources;
    }
}
