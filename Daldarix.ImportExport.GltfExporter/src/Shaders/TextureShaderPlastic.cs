using System.Drawing;

namespace Daldarix.ImportExport.GltfExporter.Shaders
{
    public class TextureShaderPlastic : Shader
    {
        ShaderTexture mTexColor;
        ShaderTexture mTexTransp;
        ShaderFloat4 mTransparencyValue;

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

        public void SetTransparencyValue(Exchange.Common.Types.Float3 transparencyValue)
        {
            mTransparencyValue = new ShaderFloat4(transparencyValue.X, transparencyValue.Y, transparencyValue.Z, 1.0f);
        }

        private ShaderFloat4 GetColorAt(float u, float v)
        {
            if (mTexColor != null)
            {
                return mTexColor.Sample(u, v);
            }
            else
            {
                return mDefaultColorF;
            }
        }

        private ShaderFloat4 GetTransparencyAt(float u, float v)
        {
            if (mTexTransp != null)
            {
                return mTexTransp.Sample(u, v);
            }
            else
            {
                return mTransparencyValue;
            }
        }

        public override ShaderFloat4 DoShading(float u, float v)
        {
            //Note that the u, v is upside down at this point in the pipeline, because the flip is performed later

            ShaderFloat4 lCol = GetColorAt(u, v);
            ShaderFloat4 lTransp = GetTransparencyAt(u, v);

            //If we have a transparency texture, then use that transparency
            if (mTexTransp != null)
            {
                // A transparency texture's RGB average replaces the colour's alpha outright.
                lCol.a = (lTransp.r + lTransp.g + lTransp.b) * 0.33333334f;
            }
            else
            {
                // no transparency, don't clip the clear coat
                if(lTransp.r >= 0.01f || lTransp.g >= 0.01f || lTransp.b >= 0.01f)
                {
                    //Adjust transp by brightness
                    float newLum = MappingCurves.PlasticTransparency(lCol.Luminance());
                    // The luminance curve is applied again after blending, so the alpha follows
                    // the blended colour, not the original.
                    lCol = (lCol * newLum + lTransp * (1.0f - newLum));
                    newLum = MappingCurves.PlasticTransparency(lCol.Luminance());
                    lCol.a = newLum;
                }
                else
                {
                    //Alpha bitching to clean up alpha fringing in transparency
                    lCol = lCol * lCol.a;
                    lCol.a = 1.0f;
                }

            }
            return lCol;
        }
    }
}
