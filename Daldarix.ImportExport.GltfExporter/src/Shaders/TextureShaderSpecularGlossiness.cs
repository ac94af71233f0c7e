/*
 * Produces a specular colour in rgb and glossiness in alpha. The specular colour comes from
 * mSpecularFactor or the specular texture, multiplied by the factor when blending. Its HSV value
 * is then scaled by a term derived from the index of refraction before clamping. Glossiness comes
 * from mGlossinessFactor or from the glossiness texture's red channel.
 */
using System.Drawing;

namespace Daldarix.ImportExport.GltfExporter.Shaders
{
    public class TextureShaderSpecularGlossiness : Shader
    {
        public Daldarix.Exchange.Common.Types.Float3 mSpecularFactor = new Daldarix.Exchange.Common.Types.Float3(1, 1, 1);
        public float mGlossinessFactor = 1.0f;
        ShaderTexture mSpecularTex;
        ShaderTexture mGlossinessTex;

        public bool mSpecularTexBlend = false;
        public bool mGlossinessTexBlend = false;

        float mIor = 1.0f;

        //These are directly dependant on the coefficient of reflection; here incalculated with IoR
        //It's a conversion term at specular shading to produce higher reflectance on grazing angles
        float mSchlickTerm = 1.0f;

        /// <summary>
        /// Set the index of refraction through this property, not through mIor, so that
        /// mSchlickTerm is recomputed. Until it is set, the term is 1 and leaves the colour's
        /// brightness unchanged.
        /// </summary>
        public float mIndexOfRefraction
        {
            get
            {
                return mIor;
            }
            set
            {
                mIor = value;
                mSchlickTerm = GltfUtility.Schlick(value);
            }
        }

        public ShaderTexture SetSpecularTexSource(Bitmap bmp)
        {
            mSpecularTex = GetShaderTexture(mSpecularTex, bmp);
            mSpecularTex.mSampling = ShaderTexture.Sampling.Bilinear;
            return mSpecularTex;
        }

        public ShaderTexture SetGlossinessTexSource(Bitmap bmp)
        {
            mGlossinessTex = GetShaderTexture(mGlossinessTex, bmp);
            mGlossinessTex.mSampling = ShaderTexture.Sampling.None;
            return mGlossinessTex;
        }

        public override ShaderFloat4 DoShading(float u, float v)
        {
            Daldarix.Exchange.Common.Types.Float3 specularColor = mSpecularFactor;

            if (mSpecularTex != null)
            {
                ShaderFloat4 texColor = mSpecularTex.Sample(u, v);
                if (mSpecularTexBlend)
                {
                    texColor.r *= specularColor.X;
                    texColor.g *= specularColor.Y;
                    texColor.b *= specularColor.Z;
                }
                specularColor = texColor.rgb;
            }

            float glossiness = mGlossinessFactor;

            if (mGlossinessTex != null)
            {
                ShaderFloat4 texColor = mGlossinessTex.Sample(u, v);
                if (mGlossinessTexBlend)
                {
                    texColor.r *= glossiness;
                }
                glossiness = texColor.r;
            }

            // Scaling only V keeps hue and saturation; for example, a term of 0.5 turns a V of 0.8
            // into 0.4. The result is converted back to RGB and passed through ColorClamp.
            Hsv hsv = Hsv.FromRGB(specularColor);

            hsv.V = hsv.V * mSchlickTerm;

            hsv.ToRGB(ref specularColor);
            specularColor = GltfUtility.ColorClamp(specularColor);

            return new ShaderFloat4(specularColor, glossiness);

        }
    }
}
