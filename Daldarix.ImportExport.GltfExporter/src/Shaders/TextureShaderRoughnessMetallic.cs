/*
 * Builds a packed roughness/metallic texel in the glTF layout: green holds roughness, blue holds
 * metallic, red is 0 and alpha is 1. Each value starts from its scalar field, which defaults to
 * roughness 1 and metallic 0. When a texture is set, its red channel replaces the scalar, or is
 * multiplied by it when the matching blend flag is true.
 */
using System.Drawing;

namespace Daldarix.ImportExport.GltfExporter.Shaders
{
    internal class TextureShaderRoughnessMetallic : Shader
    {
        public float mRoughness = 1.0f;
        public float mMetallic;
        ShaderTexture mRoughnessTex;
        ShaderTexture mMetallicTex;

        public bool mRoughnessTexBlend = false;
        public bool mMetallicTexBlend = false;

        public ShaderTexture SetMetallicTexSource(Bitmap bmp)
        {
            mMetallicTex = GetShaderTexture(mMetallicTex, bmp);
            mMetallicTex.mSampling = ShaderTexture.Sampling.None;
            return mMetallicTex;
        }

        public ShaderTexture SetRoughnessTexSource(Bitmap bmp)
        {
            mRoughnessTex = GetShaderTexture(mRoughnessTex, bmp);
            mRoughnessTex.mSampling = ShaderTexture.Sampling.None;
            return mRoughnessTex;
        }

        public override ShaderFloat4 DoShading(float u, float v)
        {
            float ourm = mMetallic;

            if (mMetallicTex != null)
            {
                // For example, red 0.5 with mMetallic 0.4 gives 0.2 when blending and 0.5
                // otherwise.
                ourm = mMetallicTex.Sample(u, v).r;

                if (mMetallicTexBlend)
                {
                    ourm *= mMetallic;
                }
            }

            float ourr = mRoughness;

            if (mRoughnessTex != null)
            {
                ourr = mRoughnessTex.Sample(u, v).r;

                if (mRoughnessTexBlend)
                {
                    ourr *= mRoughness;
                }
            }

            return new ShaderFloat4(0, ourr, ourm, 1.0f);

        }
    }
}
