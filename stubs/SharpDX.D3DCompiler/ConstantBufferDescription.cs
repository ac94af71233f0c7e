// Stand-in for SharpDX.D3DCompiler (not served): the size and variable count of a reflected constant buffer.
namespace SharpDX.D3DCompiler
{
    public struct ConstantBufferDescription
    {
        public int VariableCount;
        public int Size;
    }
}
