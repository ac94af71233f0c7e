// Stand-in for SharpDX.D3DCompiler (not served): the type of a reflected variable.
namespace SharpDX.D3DCompiler
{
    public class ShaderReflectionType
    {
        public ShaderTypeDescription Description { get; private set; }
    }
}
