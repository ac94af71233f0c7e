// Stand-in for SharpDX.D3DCompiler (not served): compiler options.
using System;

namespace SharpDX.D3DCompiler
{
    [Flags]
    public enum ShaderFlags
    {
        None = 0,
        OptimizationLevel3 = 1 << 15
    }
}
