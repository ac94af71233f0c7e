// Stand-in for SharpDX.D3DCompiler (not served): D3D_SHADER_INPUT_TYPE of reflected resource bindings.
namespace SharpDX.D3DCompiler
{
    public enum ShaderInputType
    {
        ConstantBuffer,
        TextureBuffer,
        Texture,
        Sampler
    }
}
