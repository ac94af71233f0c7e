// Stand-in for SharpDX.D3DCompiler (not served): effect compiler options.
using System;

namespace SharpDX.D3DCompiler
{
    [Flags]
    public enum EffectFlags
    {
        None = 0
    }
}
