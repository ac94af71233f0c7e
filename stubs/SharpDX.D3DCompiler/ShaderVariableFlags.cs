// Stand-in for SharpDX.D3DCompiler (not served): D3D_SHADER_VARIABLE_FLAGS of reflected constants.
using System;

namespace SharpDX.D3DCompiler
{
    [Flags]
    public enum ShaderVariableFlags
    {
        None = 0,
        Used = 2
    }
}
