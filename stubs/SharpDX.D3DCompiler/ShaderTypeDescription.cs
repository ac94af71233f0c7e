// Stand-in for SharpDX.D3DCompiler (not served): the class and column count of a reflected type.
namespace SharpDX.D3DCompiler
{
    public struct ShaderTypeDescription
    {
        public ShaderVariableClass Class;
        public int ColumnCount;
    }
}
