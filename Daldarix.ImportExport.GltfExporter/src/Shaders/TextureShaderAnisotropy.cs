/*
 * Packs anisotropy into a colour: red and green hold the cosine and sine of a rotation read from
 * one texture's red channel, blue holds the strength from another texture's red channel, and alpha
 * is 1. Either texture may be unset, and its value then stays 0. With neither set, the output is
 * (1, 0, 0, 1).
 */
using System;
using System.Drawing;

namespace Daldarix.ImportExport.GltfExporter.Shaders
{
    public class TextureShaderAnisotropy : Shader
    {
        ShaderTexture mAnisotropyTex;
        ShaderTexture mAnisotropyRotationTex;

        public ShaderTexture SetAnisotropyTexSource(Bitmap bmp)
        {
            mAnisotropyTex = GetShaderTexture(mAnisotropyTex, bmp);
            mAnisotropyTex.mSampling = ShaderTexture.Sampling.Bilinear;
            return mAnisotropyTex;
        }

        public ShaderTexture SetAnisotropicRotationTexSource(Bitmap bmp)
        {
            mAnisotropyRotationTex = GetShaderTexture(mAnisotropyRotationTex, bmp);
            mAnisotropyRotationTex.mSampling = ShaderTexture.Sampling.Bilinear;
            return mAnisotropyRotationTex;
        }

        public override ShaderFloat4 DoShading(float u, float v)
        {
            float lAnisotropy = 0.0f;
            float lAnisotropyRotation = 0.0f;

            if (mAnisotropyTex != null)
            {
                lAnisotropy = mAnisotropyTex.Sample(u, v).r;
            }

            if (mAnisotropyRotationTex != null)
            {
                lAnisotropyRotation = mAnisotropyRotationTex.Sample(u, v).r;
            }

            // The red sample is used directly as an angle in radians.
            float cosValue = (float)Math.Cos(lAnisotropyRotation);
            float sinValue = (float)Math.Sin(lAnisotropyRotation);

            return new ShaderFloat4(cosValue, sinValue, lAnisotropy, 1.0f);
        }
    }
}
