using System;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    // Specifies a set of flags that can be combined to perform textures conversion.

    [Flags]
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum TextureMappingImageConversion
    {
        // Conversion specifying no alterations to the image
        None = 0,

        // Conversion specifying adding an alpha channel where pixel alpha = luminance of rgb channels
        ExtractAlpha = 1,

        // Conversion specifying the gamma of the texture is the inverse of what is expected
        InverseGamma = 2,

        // Conversion specifying a transparent edge around the image
        TransparentBorder = 4,

        // Conversion specifying all possible transformations need to be done to tone map the image
        FullToneMap = 8,

        // Conversion specifying that each color channel should be multiplied by its alpha channel
        PremultiplyAlpha = 16,

        // Conversion specifying the image should be flipped about its horizontal axis
        FlipHorizontal = 32
    }

}
