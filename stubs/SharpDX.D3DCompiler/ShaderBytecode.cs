// Stand-in for SharpDX.D3DCompiler (not served): shader bytecode and the HLSL compiler entry points; compiling and preprocessing need the native d3dcompiler of a Direct3D device, which is not here.
using System;
using SharpDX.Direct3D;

namespace SharpDX.D3DCompiler
{
    public class ShaderBytecode : IDisposable
    {
        internal const string NoCompiler = "Compiling HLSL needs the native d3dcompiler of a Direct3D 11 device, which this machine lacks.";

        public ShaderBytecode(byte[] buffer)
        {
            Data = buffer;
        }

        public byte[] Data { get; private set; }

        public static CompilationResult Compile(string shaderSource, string entryPoint, string profile)
        {
            throw new CompilationException(NoCompiler);
        }

        public static CompilationResult Compile(string shaderSource, string entryPoint, string profile, ShaderFlags shaderFlags, EffectFlags effectFlags, ShaderMacro[] defines, Include include, string sourceFileName)
        {
            throw new CompilationException(NoCompiler);
        }

        public static string Preprocess(string shaderSource, ShaderMacro[] defines, Include include)
        {
            throw new CompilationException(NoCompiler);
        }

        public static implicit operator byte[](ShaderBytecode shaderBytecode)
        {
            return shaderBytecode?.Data;
        }

        public void Dispose()
        {
        }
    }
}
