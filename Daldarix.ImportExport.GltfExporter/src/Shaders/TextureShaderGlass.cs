/*
 * Shades glass transparency as a grey value taken from the red channel of the transparency
 * texture. SetSourceTransparency must be called first, because DoShading samples that texture
 * without a null check.
 */
using System.Drawing;

namespace Daldarix.ImportExport.GltfExporter.Shaders
{
    public class TextureShaderGlass : Shader
    {
        ShaderTexture mTexColor;
        ShaderTexture mTexTransp;
        float mTransparencyValue;

        public ShaderTexture SetSourceColor(Bitmap bmp)
        {
            mTexColor = GetShaderTexture(mTexColor, bmp);
            return mTexColor;
        }

        public ShaderTexture SetSourceTransparency(Bitmap bmp)
        {
            mTexTransp = GetShaderTexture(mTexTransp, bmp);
            return mTexTransp;
        }

        public void SetTransparencyValue(float transparencyValue)
        {
            mTransparencyValue = transparencyValue;
        }

        public override ShaderFloat4 DoShading(float u, float v)
        {
            ShaderFloat4 sample = mTexTransp.Sample(u, v);
            // Red 0 maps to 0.1 and red 1 maps to 0.85, and the result is written to all four
            // channels.
            float a = 0.1f + (sample.r * 0.75f);
            return new ShaderFloat4(a, a, a, a);
        }
    }
}
