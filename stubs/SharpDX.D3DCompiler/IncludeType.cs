// Stand-in for SharpDX.D3DCompiler (not served): whether an #include names a local or a system file.
namespace SharpDX.D3DCompiler
{
    public enum IncludeType
    {
        Local,
        System
    }
}
