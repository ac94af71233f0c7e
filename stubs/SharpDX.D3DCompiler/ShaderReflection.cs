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

    public struct ShaderDescription
    {
        public int ConstantBuffers;
        public int BoundResources;
    }

    public class ConstantBuffer
    {
        public ConstantBufferDescription Description { get; private set; }

        public ShaderReflectionVariable GetVariable(int index)
        {
            throw new NotSupportedException(ShaderBytecode.NoCompiler);
        }
    }

    public struct ConstantBufferDescription
    {
        public int VariableCount;
        public int Size;
    }

    public class ShaderReflectionVariable
    {
        public ShaderVariableDescription Description { get; private set; }

        public ShaderReflectionType GetVariableType()
        {
            throw new NotSupportedException(ShaderBytecode.NoCompiler);
        }
    }

    public struct ShaderVariableDescription
    {
        public string Name;
        public int StartOffset;
        public int Size;
        public ShaderVariableFlags Flags;
    }

    public class ShaderReflectionType
    {
        public ShaderTypeDescription Description { get; private set; }
    }

    public struct ShaderTypeDescription
    {
        public ShaderVariableClass Class;
        public int RowCount;
        public int ColumnCount;
    }

    public struct InputBindingDescription
    {
        public string Name;
        public ShaderInputType Type;
        public int BindPoint;
    }
}
