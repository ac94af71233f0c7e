// Stand-in for SharpDX.D3DCompiler (not served): a reflected constant buffer.
using System;

namespace SharpDX.D3DCompiler
{
    public class ConstantBuffer
    {
        public ConstantBufferDescription Description { get; private set; }

        public ShaderReflectionVariable GetVariable(int index)
        {
            throw new NotSupportedException(ShaderBytecode.NoCompiler);
        }
    }
}
