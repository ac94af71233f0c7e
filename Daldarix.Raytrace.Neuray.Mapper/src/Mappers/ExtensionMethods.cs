/*
 * Converts texture operation settings into tone-mapping data by copying the amplification, black,
 * gamma, white and saturation values one for one, swapping the output black and white levels when
 * inversion is on.
 */
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using TextureMappingImageConversionToneMappingData = Daldarix.Common.Interfaces.Image.TextureImageConversion.TextureMappingImageConversionToneMappingData;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public static class ExtensionMethods
    {
        public static TextureMappingImageConversionToneMappingData ToToneMapData(
            this TextureOperations texOps)
        {
            var ret = new TextureMappingImageConversionToneMappingData
            {
                Amplification = texOps.Amplification,
                InputBlack = texOps.InputBlack,
                InputGamma = texOps.InputGamma,
                InputWhite = texOps.InputWhite,
                OutputBlack = texOps.OutputBlack,
                OutputWhite = texOps.OutputWhite,
                Saturation = texOps.Saturation
            };
            // Swapping the output levels inverts the mapping: OutputBlack 0 and OutputWhite 1
            // become OutputBlack 1 and OutputWhite 0.
            if (texOps.EnableInversion)
            {
                var tmp = ret.OutputBlack;
                ret.OutputBlack = ret.OutputWhite;
                ret.OutputWhite = tmp;
            }

            return ret;
        }
    }
}
