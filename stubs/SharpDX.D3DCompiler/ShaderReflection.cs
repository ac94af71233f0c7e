// Stand-in for SharpDX.D3DCompiler (not served): reflection over compiled bytecode; it needs the native d3dcompiler, which is not here.
using System;

namespace SharpDX.D3DCompiler
{
    public class ShaderReflection : IDisposable
    {
        public ShaderReflection(byte[] bytecode)
        {
            throw new NotSupportedException(ShaderBytecode.NoCompiler);
        }

        public ShaderDescription Description { get; private set; }

        public ConstantBuffer GetConstantBuffer(int index)
        {
            throw new NotSupportedException(ShaderBytecode.NoCompiler);
        }

        public InputBindingDescription GetResourceBindingDescription(int index)
        {
            throw new NotSupportedException(ShaderBytecode.NoCompiler);
        }

        public void Dispose()
        {
        }
    }
}
