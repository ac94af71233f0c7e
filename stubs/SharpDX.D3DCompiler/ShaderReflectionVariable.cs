// Stand-in for SharpDX.D3DCompiler (not served): a reflected shader variable.
using System;

namespace SharpDX.D3DCompiler
{
    public class ShaderReflectionVariable
    {
        public ShaderVariableDescription Description { get; private set; }

        public ShaderReflectionType GetVariableType()
        {
            throw new NotSupportedException(ShaderBytecode.NoCompiler);
        }
    }
}
