/*
 * Two shaders that turn a diffuse/transparency texture plus a specular color into
 * metallic-workflow outputs per (u, v). Both take the specular color from mSpecularFactor, or from
 * the specular texture when one is set, optionally multiplied by that factor. The first returns
 * the metallic value from ConvertSpecularToMetallic.ComputeMetallic in blue. The second reads
 * metallic from a third texture's blue channel and returns the diffuse from ComputeMetallicDiffuse
 * with the source alpha. DoShading samples the diffuse texture (and, in the second shader, the
 * metallic texture) without null checks, so these must be set first.
 */
using System.Drawing;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.ImportExport.GltfExporter.Shaders
{
    class TextureShaderSpecularToMetallic : Shader
    {
        public Float3 mSpecularFactor = new Float3(0.0f, 0.0f, 0.0f);
        ShaderTexture mDTTex;
        ShaderTexture mSpecularTex;

        public bool mSpecularTexBlend;

        public ShaderTexture SetDiffuseTransparencyTexSource(Bitmap bmp)
        {
            // Each Set call passes the old field in, keeps what comes back, and sets bilinear
            // sampling on it.
            mDTTex = GetShaderTexture(mDTTex, bmp);
            mDTTex.mSampling = ShaderTexture.Sampling.Bilinear;
            return mDTTex;
        }

        public ShaderTexture SetSpecularTexSource(Bitmap bmp)
        {
            mSpecularTex = GetShaderTexture(mSpecularTex, bmp);
            mSpecularTex.mSampling = ShaderTexture.Sampling.Bilinear;
            return mSpecularTex;
        }

        public override ShaderFloat4 DoShading(float u, float v)
        {
            Float3 diff = mDTTex.Sample(u, v).rgb;
            Float3 spec = mSpecularFactor;
            if (mSpecularTex != null)
            {
                ShaderFloat4 sp = mSpecularTex.Sample(u, v);

                // Example: a sample of (0.5, 0.5, 0.5) times a factor of (0.4, 0.2, 0) gives (0.2,
                // 0.1, 0). With blending off, the raw sample replaces the factor.
                if (mSpecularTexBlend)
                {
                    sp.r *= spec.X;
                    sp.g *= spec.Y;
                    sp.b *= spec.Z;
                }

                spec = sp.rgb;
            }

            float m = ConvertSpecularToMetallic.ComputeMetallic(diff, spec);

            // Only blue carries data; red, green and alpha are zero.
            return new ShaderFloat4(0, 0, m, 0);
        }
    }

    class TextureShaderSpecularToMetallicDiffuse : Shader
    {
        public Float3 mSpecularFactor = Float3.Origin;
        ShaderTexture mDTTex;
        ShaderTexture mSpecularTex;
        ShaderTexture mMetallicTex;

        public bool mSpecularTexBlend;

        public ShaderTexture SetDiffuseTransparencyTexSource(Bitmap bmp)
        {
            mDTTex = GetShaderTexture(mDTTex, bmp);
            mDTTex.mSampling = ShaderTexture.Sampling.Bilinear;
            return mDTTex;
        }

        public ShaderTexture SetSpecularTexSource(Bitmap bmp)
        {
            mSpecularTex = GetShaderTexture(mSpecularTex, bmp);
            mSpecularTex.mSampling = ShaderTexture.Sampling.Bilinear;
            return mSpecularTex;
        }

        public ShaderTexture SetMetallicTexSource(Bitmap bmp)
        {
            mMetallicTex = GetShaderTexture(mMetallicTex, bmp);
            mMetallicTex.mSampling = ShaderTexture.Sampling.Bilinear;
            return mMetallicTex;
        }

        public override ShaderFloat4 DoShading(float u, float v)
        {
            ShaderFloat4 diffTrans = mDTTex.Sample(u, v);
            Float3 spec = mSpecularFactor;
            if (mSpecularTex != null)
            {
                ShaderFloat4 sp = mSpecularTex.Sample(u, v);

                if (mSpecularTexBlend)
                {
                    sp.r *= spec.X;
                    sp.g *= spec.Y;
                    sp.b *= spec.Z;
                }

                spec = sp.rgb;
            }

            // Blue is the channel the first shader writes metallic to.
            float metallic = mMetallicTex.Sample(u, v).b;
            Float3 diff = ConvertSpecularToMetallic.ComputeMetallicDiffuse(diffTrans.rgb, spec, metallic);
            return new ShaderFloat4(diff, diffTrans.a);
        }
    }
}
