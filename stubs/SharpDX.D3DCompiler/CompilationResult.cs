// Stand-in for SharpDX.D3DCompiler (not served): the outcome of a compile, bytecode and the compiler's messages.
namespace SharpDX.D3DCompiler
{
    public class CompilationResult
    {
        public CompilationResult(ShaderBytecode bytecode, string message)
        {
            Bytecode = bytecode;
            Message = message;
        }

        public ShaderBytecode Bytecode { get; private set; }

        public string Message { get; private set; }

        public static implicit operator ShaderBytecode(CompilationResult result)
        {
            return result?.Bytecode;
        }
    }
}
