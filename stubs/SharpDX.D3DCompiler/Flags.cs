// Stand-in for SharpDX.D3DCompiler (not served): compiler options and reflection enums.
using System;

namespace SharpDX.D3DCompiler
{
    [Flags]
    public enum ShaderFlags
    {
        None = 0,
        OptimizationLevel3 = 1 << 15
    }

    [Flags]
    public enum EffectFlags
    {
        None = 0
    }

    [Flags]
    public enum ShaderVariableFlags
    {
        None = 0,
        Used = 2
    }

    public enum ShaderVariableClass
    {
        Scalar,
        Vector,
        MatrixRows,
        MatrixColumns
    }

    public enum ShaderInputType
    {
        ConstantBuffer,
        TextureBuffer,
        Texture,
        Sampler
    }
}
