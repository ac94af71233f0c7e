// Stand-in for SharpDX.D3DCompiler (not served): a reflected resource binding.
namespace SharpDX.D3DCompiler
{
    public struct InputBindingDescription
    {
        public string Name;
        public ShaderInputType Type;
        public int BindPoint;
    }
}
