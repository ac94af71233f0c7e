// Stand-in for SharpDX.D3DCompiler (not served): the name, offset and flags of a reflected variable.
namespace SharpDX.D3DCompiler
{
    public struct ShaderVariableDescription
    {
        public string Name;
        public int StartOffset;
        public ShaderVariableFlags Flags;
    }
}
