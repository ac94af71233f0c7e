/*
 * Produces a base colour with alpha. The colour comes from mDiffuseFactor, optionally replaced or
 * multiplied by a bilinear-sampled diffuse texture. The alpha comes from mTransparencyFactor,
 * scaled by an unfiltered transparency texture. Each texture is optional and takes part only after
 * its Set method has been called.
 */
using System.Drawing;

namespace Daldarix.ImportExport.GltfExporter.Shaders
{
    public class TextureShaderDiffuseTransparency : Shader
    {
        ShaderTexture mDiffuseTex;
        ShaderTexture mTranspTex;

        public float mTransparencyFactor = 1.0f;
        public bool mDiffuseTexBlend = false;
        public bool mTransparencyTexFromBrightness = false;
        public bool mInvertTransparency = false;
        public Daldarix.Exchange.Common.Types.Float3 mDiffuseFactor = new Daldarix.Exchange.Common.Types.Float3(1,1,1);

        public ShaderTexture SetDiffuseTexSource(Bitmap bmp)
        {
            mDiffuseTex = GetShaderTexture(mDiffuseTex, bmp);
            mDiffuseTex.mSampling = ShaderTexture.Sampling.Bilinear;
            return mDiffuseTex;
        }

        public ShaderTexture SetTransparencyTexSource(Bitmap bmp)
        {
            mTranspTex = GetShaderTexture(mTranspTex, bmp);
            mTranspTex.mSampling = ShaderTexture.Sampling.None;
            return mTranspTex;
        }

        public override ShaderFloat4 DoShading(float u, float v)
        {
            float alpha = mTransparencyFactor;

            if (mTranspTex != null)
            {
                float factor = 1.0f;
                ShaderFloat4 sample = mTranspTex.Sample(u, v);
                // Brightness mode averages r, g and b; otherwise the texture's own alpha is used.
                // For example, a factor of 0.8 and a sample alpha of 0.5 give 0.4, or 0.6 when
                // inverted.
                if (mTransparencyTexFromBrightness)
                {
                    factor = ((sample.r + sample.g + sample.b) * 0.33333334f);
                }
                else
                {
                    factor = sample.a;
                }

                alpha = alpha * factor;
            }

            if (mInvertTransparency)
            {
                alpha = 1.0f - alpha;
            }


            Daldarix.Exchange.Common.Types.Float3 col = mDiffuseFactor;

            //If we have a texture, it is applied either multiplicatively or replacingly
            if (mDiffuseTex != null)
            {
                ShaderFloat4 texColor = mDiffuseTex.Sample(u, v);

                //If it is replacing, we're done
                if (mDiffuseTexBlend)
                {
                    texColor.r *= col.X;
                    texColor.g *= col.Y;
                    texColor.b *= col.Z;
                }
                // Without blending, the texture colour fully replaces mDiffuseFactor. Its alpha is
                // dropped, because alpha comes only from the transparency path.
                col = texColor.rgb;
            }

            return new ShaderFloat4(col, alpha);
        }
    }
}
