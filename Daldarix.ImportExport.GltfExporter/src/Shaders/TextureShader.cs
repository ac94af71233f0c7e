/*
 * Shades by sampling one texture at (u, v). SetSource must be called before DoShading, which uses
 * the texture without a null check.
 */
using System.Drawing;

namespace Daldarix.ImportExport.GltfExporter.Shaders
{
    public class TextureShader : Shader
    {
        ShaderTexture mTex;
        public TextureShader()
        {
        }

        public ShaderTexture SetSource(Bitmap bmp)
        {
            mTex = GetShaderTexture(mTex, bmp);
            return mTex;
        }
        public override ShaderFloat4 DoShading(float u, float v)
        {
            return mTex.Sample(u, v);
        }
    }
}
