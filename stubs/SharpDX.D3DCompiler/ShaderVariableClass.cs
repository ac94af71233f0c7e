// Stand-in for SharpDX.D3DCompiler (not served): D3D_SHADER_VARIABLE_CLASS of reflected constants.
namespace SharpDX.D3DCompiler
{
    public enum ShaderVariableClass
    {
        Scalar,
        Vector,
        MatrixRows,
        MatrixColumns
    }
}
