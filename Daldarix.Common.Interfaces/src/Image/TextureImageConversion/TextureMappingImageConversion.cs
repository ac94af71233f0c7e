namespace Daldarix.Common.Interfaces.Image.TextureImageConversion
{
    using global::System;
    using global::System.Reflection;

    /// <summary>
    /// Convert an input image in a manner used for prepping a texture
    /// </summary>
    [Flags]
    [Obfuscation(Exclude = true)]
    public enum TextureMappingImageConversion
    {
        /// <summary>
        /// Do nothing
        /// </summary>
        None = 0,

        /// <summary>
        /// Extract the alpha channel from the image
        /// </summary>
        ExtractAlpha = 1,

        /// <summary>
        /// Inverse gamma0
        /// </summary>
        InverseGamma = 2,

        /// <summary>
        /// Linear Gamma
        /// </summary>
        LinearGamma = 4,

        /// <summary>
        /// Transparency Map used when image sampling goes past the border, 
        /// return the transparency value (0) instead of border and tint what
        /// is sampling (opaque reject, transparency default behavior)
        /// </summary>
        TransparentBorder = 8,

        /// <summary>
        /// transform all the texels of the image into floats to support images with more than 16-bits per channel
        /// </summary>
        FullToneMap = 16,

        /// <summary>
        /// Pre-multiplies RGB with alpha
        /// </summary>
        PremultiplyAlpha = 32,

        /// <summary>
        /// Flip image horizontally
        /// </summary>
        FlipHorizontal = 64,

        /// <summary>
        /// Flip image vertically
        /// </summary>
        FlipVertical = 128,

        /// <summary>
        /// Occurs when we are loading a 32-bit image as a heightmap
        /// For these we do not want any premultiplication applied and instead
        /// we would like to keep the 32-bit format
        /// </summary>
        HeightMap = 256,

        /// <summary>
        /// For Rhinoceros, flip rgb channels
        /// </summary>
        FlipRB = 512,
        
        /// <summary>
        /// Decode Radiance/RGBE (.HDR)
        /// </summary>
        DecodeRGBE = 1024,

        /// <summary>
        /// Encode Radiance/RGBE (.HDR)
        /// </summary>
        EncodeRGBE = 2048,

        /// <summary>
        /// Allow for reading and writing to the StructuredBuffer (Texture)
        /// </summary>
        ReadWrite = 4096,

        /// <summary>
        /// Restricts writing to this UAV to just one thread per pixel which allows for enabling known caching on certain drivers
        /// Note: Only useful when ReadWrite enabled
        /// </summary>
        WriteRestrict = 8192,

        /// <summary>
        /// Resize the image using bilinear filtering
        /// </summary>
        ResizeBilinear = 16384,

        /// <summary>
        /// Applies a blend shader to the input -> output
        /// </summary>
        Blend = 32768,

        /// <summary>
        /// Kill Alpha by setting all to 1.0f
        /// </summary>
        KillAlpha = 65536,

        /// <summary>
        /// Sun Sky - Generate data for compute steps, like power
        /// </summary>
        GenerateSunSky = 1 << 17,

        /// <summary>
        /// Applies a sun sky shader step to help seed data (populates atomic coeffieicnts)
        /// </summary>
        SeedSunSky = 1 << 18,

        /// <summary>
        /// Applies a sun sky shader to interpolate the sky into a cubemap
        /// </summary>
        InterpolateSunSky = 1 << 19,

        /// <summary>
        /// Host or Texture which takes a bump map and converts it into a normal map
        /// </summary>
        ConvertBumpToNormal = 1 << 20,

        /// <summary>
        /// Draws a procedural texture (the sun sky) into the output
        /// </summary>
        DrawProceduralTexture = 1 << 21,

        /// <summary>
        /// Antialiases the output
        /// </summary>
        AAOutput = 1 << 22,

        /// <summary>
        /// Antialiases an ARGB image direction by direction, in place
        /// </summary>
        DirectionalAARGB = 1 << 23,

        /// <summary>
        /// Converts on the GPU in a single pass
        /// </summary>
        GPU1 = 1 << 24,

        /// <summary>
        /// Composes an equirectangular image
        /// </summary>
        Equirect = 1 << 25,

        /// <summary>
        /// Converts linear RGB to sRGB
        /// </summary>
        RgbToSrgb = 1 << 26,

        /// <summary>
        /// Converts sRGB to linear RGB
        /// </summary>
        SrgbToRgb = 1 << 27,

        /// <summary>
        /// Converts RGBE bytes to half floats
        /// </summary>
        ConvertRGBE8ToFP16 = 1 << 28,

        /// <summary>
        /// Converts 32-bit RGBE pixels to RGBE bytes
        /// </summary>
        ConvertRGBE32ToRGBE8 = 1 << 29,

        /// <summary>
        /// Copies the data unchanged
        /// </summary>
        CopyData = 1 << 30,

        /// <summary>
        /// Converts HDR images loaded as floats to bytes
        /// </summary>
        ApplyByteConversionToHDRImages = 1 << 31,

        // The names the renderer mappers use for the conversions above
        NoConversion = None,
        Standard = None,
        ToneMapping = FullToneMap,
        HasToneMapping = FullToneMap,
        ApplyToneMap = FullToneMap,
        ConvertAlphaToMono = ExtractAlpha,
        CopyResidentAlphaToAll = ExtractAlpha,
        Flip = PremultiplyAlpha,
        ConvertRGBtoPremultiplied = PremultiplyAlpha,
        DoModifyPixels = InverseGamma,
        CreateBordered = TransparentBorder,
        FlipX = FlipHorizontal,
        FlipImageX = FlipHorizontal,
        FlipY = FlipVertical,
        ConvertToHeightMap = HeightMap,
        ConvertRGBEToFP16 = DecodeRGBE,
        RgbeExpand = DecodeRGBE,
        // A DXT source is read into the ARGB8 target the exporter asks for: the data is copied
        DxtDecompress = CopyData,
    }
}
