/*
 * Builds tone-mapping data for texture image conversion from a set of texture operations, copying
 * each level, gamma, hue, saturation, value, amplification and contrast setting across one to one.
 */
using Daldarix.Common.Interfaces.Image.TextureImageConversion;
using Daldarix.Common.Graphics.Direct3DWrapper;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public static class ExtensionMethods
    {
        public static TextureMappingImageConversionToneMappingData ToToneMapData(this TextureOperations texOps)
        {
            TextureMappingImageConversionToneMappingData toneMapData = new TextureMappingImageConversionToneMappingData()
            {
                Amplification = texOps.Amplification,
                InputBlack = texOps.InputBlack,
                InputGamma = texOps.InputGamma,
                InputWhite = texOps.InputWhite,
                OutputBlack = texOps.OutputBlack,
                OutputWhite = texOps.OutputWhite,
                Hue = texOps.Hue,
                Saturation = texOps.Saturation,
                Value = texOps.Value,
                ContrastFactor = texOps.ContrastFactor
            };

            // Inversion swaps the output black and white points after the copy, so output black 0
            // and white 1 become black 1 and white 0.
            if (texOps.EnableInversion)
            {
                float oldBlack = toneMapData.OutputBlack;
                toneMapData.OutputBlack = toneMapData.OutputWhite;
                toneMapData.OutputWhite = oldBlack;
            }
            return toneMapData;
        }
    }
}
