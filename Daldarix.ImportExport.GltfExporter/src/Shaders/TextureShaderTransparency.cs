/*
 * Turns one source texture into a grey transparency value per (u, v), written to all four
 * channels. It uses the sampled alpha by default, or the mean of red, green and blue after
 * SetAlphaFromAverage(true). SetSource must run before DoShading.
 */
using System.Drawing;
using Daldarix.Exchange.Scene.Types;
using MeshData = Daldarix.Exchange.Scene.Types.MeshData;

namespace Daldarix.ImportExport.GltfExporter.Shaders
{
    public class TextureShaderTransparency : Shader
    {
        private ShaderTexture mTex;
        private bool mAlphaFromAverage;

        public TextureShaderTransparency()
        { }

        public ShaderTexture SetSource(Bitmap bmp)
        {
            mTex = GetShaderTexture(mTex, bmp);
            return mTex;
        }

        public void SetAlphaFromAverage(bool av)
        {
            mAlphaFromAverage = av;
        }

        public override ShaderFloat4 DoShading(float u, float v)
        {
            ShaderFloat4 col = mTex.Sample(u, v);
            float trans = col.a;
            if (mAlphaFromAverage)
            {
                // For example, (0.9, 0.6, 0.3) gives 0.6.
                trans = (col.r + col.g + col.b) * (1f / 3f);
            }
            
            return new ShaderFloat4(trans, trans, trans, trans);
        }
    }
}
