/*
 * Turns an inventory texture data model into a named image and texture declared through a renderer
 * transaction, and keeps them current while mapping is active. MapTexture stores the conversion
 * settings and models and picks unique names. ConstructTexture then declares the image, followed
 * by a texture that refers to it by name, and falls back to a 1x1 white image when no source
 * pixels are found. The instance BuildImage picks a proxy or asset image and converts it on the
 * GPU compute executor when enabled, or with CPU transforms otherwise; the static BuildImage then
 * places the bytes into the renderer image's LDR, HDR or RGBE arrays. StartMapping subscribes to
 * changes that lead to Rebuild, and CeaseMapping and Destroy undo this.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Image.TextureImageConversion;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.ComputeExecutors;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using System;
using System.ComponentModel;
using System.Linq;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.LocalizationResources;
using Image = Daldarix.Common.Interfaces.Raytrace.Data.Image;
using Texture = Daldarix.Common.Interfaces.Raytrace.Data.Texture;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers;

/// <summary>
/// Holds one image/texture pair per instance; ImageName and TextureName are the keys under which
/// both are declared, deleted and redeclared in transactions.
/// </summary>
public class TextureMapper : ANodeMapper, ITextureMapper
{
    /// <summary>
    /// Service lookup source for the device manager, drawing settings and user settings used by the
    /// GPU conversion path.
    /// </summary>
    private readonly IContext _context;
    /// <summary>
    /// Resolves a texture data model to an ITextureWrapper whose AssetImage supplies pixels, and
    /// raises ItemUpdated, which drives Rebuild while mapping.
    /// </summary>
    private readonly IAssetAccessor animationAssetAccessor;
    private readonly IImageManager imageManager;
    private readonly IAnimationDataProvider _animationDataProvider;   
    
    /// <summary>
    /// Set by every Construct* method, including the white fallback, so it is false only until the
    /// first image has been declared by this instance.
    /// </summary>
    private bool isValidTextureMap;
    /// <summary>
    /// Remembers the isBackground flag from MapTexture so Rebuild reconstructs with the same row
    /// handling.
    /// </summary>
    private bool isBackgroundTexture;
    public string ImageName { get; private set; }
    public string TextureName { get; private set; }
    
    public IInventoryTextureDataModel TextureDataModel { get; private set; }
    public IInventoryTextureDataModel AnimTextureDataModel { get; private set; }
    
    public TextureMappingImageConversion ImageConversion { get; private set; }
    public TextureMappingImageConversionToneMappingData ToneMapData { get; private set; }

    public Int2 Resolution { get; private set; }
    public bool IsHDR { get; private set; }
    public float Gamma { get; private set; }

    /// <summary>
    /// Largest per-channel difference still treated as grey; with pixel (0.5, 0.505, 0.5) every
    /// difference is 0.005, so the pixel counts as grey, while (0.5, 0.52, 0.5) differs by 0.02 and
    /// counts as colored.
    /// </summary>
    private const float ColorTolerance = 0.009f;
    /// <summary>
    /// Cached result of DetermineIsVectorMap; null means not yet computed, and Rebuild resets it
    /// because new pixels may change the answer.
    /// </summary>
    private bool? _isColorMap;

    /// <summary>
    /// Raised after Rebuild and after certain model property changes, so subscribers can refresh
    /// whatever depends on this texture's settings or names.
    /// </summary>
    public event EventHandler RequiresMaterialUpdate;

    public TextureMapper(IContext context, ITransactor transactor, IUniqueNamer uniqueNamer, IImageManager imageManager, IAssetAccessor animationAssetAccessor, IAnimationDataProvider animationDataProvider)
        : base(transactor, uniqueNamer)
    {
        _context = context;
        this.animationAssetAccessor = animationAssetAccessor;
        this.imageManager = imageManager;
        _animationDataProvider = animationDataProvider;
    }

    #region Events

    private void InvokeRequiresMaterialUpdate()
    {
        RequiresMaterialUpdate?.Invoke(this, EventArgs.Empty);
    }

    #endregion Events

    /// <summary>
    /// Returns false when there is no AnimTextureDataModel. With the heuristic enabled, the pixels
    /// come from TextureDataModel's asset; a missing asset yields true, otherwise the result is
    /// true when the analyzer reports no normal conversion is required. Without the heuristic it is
    /// the negation of DoNormalMapConversion.
    /// </summary>
    public bool DetermineIsNormalMap()
    {
        Dispatcher?.VerifyAccess();

        if (AnimTextureDataModel != null)
        {
            if (AnimTextureDataModel.TextureSettings.DoNormalMapHeuristicCheck)
            {
                var img = (ITextureWrapper)animationAssetAccessor.GetAsset(TextureDataModel);
                if (img == null) return true;
                return !NormalMapHeuristicAnalyzer.DoesRequireNormalConversion(img.AssetImage);
            }
            else
            {
                return !AnimTextureDataModel.TextureSettings.DoNormalMapConversion;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Scans every pixel and stops at the first one whose channels differ pairwise by more than
    /// ColorTolerance, caching true; a fully grey image or a missing AnimTextureDataModel caches
    /// false. A missing asset returns true without caching, so the next call retries.
    /// </summary>
    public bool DetermineIsVectorMap()
    {
       Dispatcher?.VerifyAccess();
       if (_isColorMap.HasValue)
       {
           return _isColorMap.Value;
       }
       
        if (AnimTextureDataModel != null)
        {
            var img = (ITextureWrapper)animationAssetAccessor.GetAsset(TextureDataModel);
            if (img == null) return true;
            var imageAsset = img.AssetImage;
            for (int y = 0; y < imageAsset.PrimaryImageBuffer.Height; ++y)
            {
                for (int x = 0; x < imageAsset.PrimaryImageBuffer.Width; ++x)
                {
                    var singlePixel = PixelAccessor.GetPixel(imageAsset.PrimaryImageBuffer, x, y);
                    if (Math.Abs(singlePixel.R - singlePixel.G) > ColorTolerance ||
                        Math.Abs(singlePixel.R - singlePixel.B) > ColorTolerance ||
                        Math.Abs(singlePixel.G - singlePixel.B) > ColorTolerance)
                    {
                        _isColorMap = true;
                        return _isColorMap.Value;
                    }
                }
            }
        }
        _isColorMap = false;
        return _isColorMap.Value;
    }
    
    /// <summary>
    /// State is assigned before ConstructTexture because BuildImage and BuildTexture read
    /// ImageConversion, ToneMapData, the models and Gamma from the properties, not from parameters.
    /// The default gamma of 0 is what ends up in Texture.Gamma.
    /// </summary>
    public void MapTexture(IInventoryTextureDataModel texture,
        IInventoryTextureDataModel animTex,
        TextureMappingImageConversion conversion,
        TextureMappingImageConversionToneMappingData toneMapData,
        ITransactionApi transaction,
        float gamma = 0.0f,
        bool isBackground = false)
    {
        Dispatcher?.VerifyAccess();

        ImageConversion = conversion;
        ToneMapData = toneMapData;
        TextureDataModel = texture;
        AnimTextureDataModel = animTex;
        Gamma = gamma;
        isBackgroundTexture = isBackground;

        // MakeUnique keeps names distinct when several mappers share a texture name, since the
        // transaction addresses images and textures by these strings.
        ImageName = UniqueNamer.MakeUnique($"{texture.Name}_image");
        TextureName = UniqueNamer.MakeUnique($"{texture.Name}_texture");
        ConstructTexture(texture, transaction, isBackground);
    }
    
    /// <summary>
    /// Clearing both models also means asset-update events are ignored afterwards, because
    /// ProjectAssetManagerAssetWrapperUpdated returns early when TextureDataModel is null. Gamma
    /// keeps its last value and is written into the texture.
    /// </summary>
    public void MapDefaultWhiteTexture(ITransactionApi transaction)
    {
        Dispatcher?.VerifyAccess();

        ImageConversion = TextureMappingImageConversion.NoConversion;

        TextureDataModel = null;
        AnimTextureDataModel = null;
        
        ImageName = UniqueNamer.MakeUnique("default_image");
        TextureName = UniqueNamer.MakeUnique("default_texture");
        ConstructWhiteTexture(transaction);
    }

    /// <summary>
    /// Same as MapDefaultWhiteTexture but the white image has the requested resolution instead of
    /// 1x1.
    /// </summary>
    public void MapDefaultFullWhiteTexture(ITransactionApi transaction, Int2 resolution)
    {
        Dispatcher?.VerifyAccess();

        ImageConversion = TextureMappingImageConversion.NoConversion;

        TextureDataModel = null;
        AnimTextureDataModel = null;

        ImageName = UniqueNamer.MakeUnique("default_image");
        TextureName = UniqueNamer.MakeUnique("default_texture");
        ConstructFullWhiteTexture(transaction, resolution);
    }
    
    /// <summary>
    /// On a null image a message is written and a 1x1 white image is declared under the same names,
    /// so a texture always exists for TextureName. IsHDR is only updated when a real image was
    /// built.
    /// </summary>
    private void ConstructTexture(IInventoryTextureDataModel texture, ITransactionApi transaction, bool isBackground = false)
    {
        using var ft = new FunctionTimer("BuildImage");
        var image = BuildImage(isBackground);
        if (image != null)
        {
            // The image is declared before the texture because the texture refers to it by
            // ImageName.
            transaction.DeclareImage(ImageName, image);
            var t = BuildTexture();
            transaction.DeclareTexture(TextureName, t);
            this.isValidTextureMap = true;
            this.IsHDR = image.IsHDR;
        }
        else
        {
            Console.Out.WriteLine("Invalid Texture found: " + texture.Name);
            ConstructWhiteTexture(transaction);
        }
    }

    /// <summary>
    /// Four 0xFF bytes form one opaque white pixel; the white_texture attribute tags the image as a
    /// placeholder.
    /// </summary>
    private void ConstructWhiteTexture(ITransactionApi transaction)
    {
        using var ft = new FunctionTimer("BuildImage");
        var image = new Image
        {
            LDRColorData = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF },
            Resolution = new Int2(1, 1)
        };
        image.Attributes.Add("white_texture", new AttributeEntry { Value = "" });
        transaction.DeclareImage(ImageName, image);
        var t = BuildTexture();
        transaction.DeclareTexture(TextureName, t);
        this.isValidTextureMap = true;
    }

    private void ConstructFullWhiteTexture(ITransactionApi transaction, Int2 resolution)
    {
        using var ft = new FunctionTimer("BuildImage");
        // Buffer size is width times height times four bytes, all set to 0xFF; for a 2x3
        // resolution that is 24 bytes.
        var image = new Image
        {
            LDRColorData = new byte[resolution.X * resolution.Y * 4],
            Resolution = new Int2(resolution.X, resolution.Y)
        };
        
        for (var i = 0; i < image.LDRColorData.Length; ++i)
        {
            image.LDRColorData[i] = 0xFF;
        }
        
        image.Attributes.Add("white_texture", new AttributeEntry { Value = "" });
        transaction.DeclareImage(ImageName, image);
        var t = BuildTexture();
        transaction.DeclareTexture(TextureName, t);
        this.isValidTextureMap = true;
    }

    /// <summary>
    /// The texture carries only the image name and the current Gamma, so it stays valid only while
    /// an image is declared under that name.
    /// </summary>
    private Texture BuildTexture()
    {
        if(Dispatcher != null)
        {
            Dispatcher.VerifyAccess();
        }
        
        return new Texture
        {
            Image = ImageName, Gamma = this.Gamma,
        };
    }

    /// <summary>
    /// Source order is AnimTextureDataModel's proxy image, then TextureDataModel's proxy image,
    /// then the asset accessor's full image; null comes back only when all three are missing.
    /// </summary>
    private Image BuildImage(bool isBackground = false)
    {
        if(Dispatcher != null)
        {
            Dispatcher.VerifyAccess();
        }

        Daldarix.Exchange.Imaging.Types.Image imageAsset;

        if (AnimTextureDataModel != null && AnimTextureDataModel.ProxyImage != null)
        {
            imageAsset = AnimTextureDataModel.ProxyImage;
        }
        else
        {
            imageAsset = TextureDataModel.ProxyImage;
        }

        if (imageAsset == null)
        {
            var img = (ITextureWrapper)animationAssetAccessor.GetAsset(TextureDataModel);
            if (img != null)
            {
                imageAsset = img.AssetImage;
            }
        }
        else
        {
            Log.Debug("Texture {0} is using a preview image.", TextureDataModel.Name);
        }

        if (imageAsset == null)
        {
            return null;
        }

        // Resolution records the source dimensions before any conversion.
        Resolution = new Int2(imageAsset.PrimaryImageBuffer.Width, imageAsset.PrimaryImageBuffer.Height);

        bool convertedToFullHDR, computeShadersUsed;
        // The fixed 1.27 is used as the gamma exponent, not the Gamma property, so the
        // DoModifyPixels skip for a power of 1.0 never applies here.
        var imageToUse = DoImageConversionOperations(imageAsset, ImageConversion, 1.27f, isBackground, out computeShadersUsed, out convertedToFullHDR);

        // RGBE data is handed through only when expansion is enabled and the GPU has not already
        // widened the image to full HDR; computeShadersUsed tells the static overload to skip its own row
        // and channel flips because the GPU path produced the buffer.
        return BuildImage(imageToUse, (AnimTextureDataModel?.TextureOperations.EnableRGBEExpansion ?? TextureDataModel.TextureOperations.EnableRGBEExpansion) && !convertedToFullHDR,
            computeShadersUsed,
            Transactor.Api.Details.Convert16bitToFloatBufferImages, isBackground);
    }
    
    /// <summary>
    /// Decides which conversion flags apply and where they run. With compute shaders enabled, RGBE
    /// and 16-bit sources may gain flags that widen them to FP16 or FP32 on the GPU. If no flag
    /// remains, the source is returned untouched. Otherwise the GPU executor runs, and on any
    /// exception the method resets both out flags and continues with CPU transforms on a copy.
    /// </summary>
    private Daldarix.Exchange.Imaging.Types.Image DoImageConversionOperations(Daldarix.Exchange.Imaging.Types.Image assetImage, TextureMappingImageConversion imageConversion, float gamma, bool isBackground, out bool computeShadersUsed, out bool convertedToFullHDR)
    {
        computeShadersUsed = false;
        convertedToFullHDR = false;
        
        // A setting on AnimTextureDataModel takes precedence; TextureDataModel is used only when
        // there is no animation model.
        var enableRgbeExpansion = AnimTextureDataModel?.TextureOperations.EnableRGBEExpansion ?? TextureDataModel.TextureOperations.EnableRGBEExpansion;
        // True for an ARGB8 source when RGBE expansion is disabled; it also tells
        // DoFullToneMapOfImage to swap red and blue around its adjustments.
        var isRgbeAndNeedsExpanding = 
            assetImage.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB8 && enableRgbeExpansion == false;
        
        var deviceManager = _context.Get<IDeviceManager>();
        var deviceContext = deviceManager.GetDeviceContextForTarget(null);
        var globalDrawingSettings = _context.Get<IGlobalDrawingSettings>();
        var userSettings = _context.Get<IUserSettings>();

        // None means no target buffer format was chosen; the output buffer then keeps the source
        // format.
        var converted = ImageBufferFormat.None;
        
        // === COMPUTE SHADER (GPU) CONVERSIONS ===
        if (globalDrawingSettings.EnableComputeShaders && userSettings.UseComputeShadersForImageConversion)
        {
            if (isRgbeAndNeedsExpanding)
            {
                imageConversion = imageConversion | TextureMappingImageConversion.ConvertRGBEToFP16;
                if (isBackground)
                    imageConversion = imageConversion | TextureMappingImageConversion.FlipY;
            }
            
            // Eight bytes per pixel is the size of an ARGB16F buffer. For 8192x8192 this is
            // 536,870,912 and passes the int.MaxValue check; for 16384x16384 it is 2,147,483,648,
            // so the GPU widening is skipped.
            ulong imageBufferSize = 8ul * (ulong)assetImage.Width * (ulong)assetImage.Height;

            if (assetImage.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB8 &&
                 enableRgbeExpansion)
            {
                if (Transactor.Api.Details.ComputeShadersConvertRGBETo16BitImages && imageBufferSize <= int.MaxValue)
                {
                    converted = ImageBufferFormat.ARGB16F;
                    // Both RGBE flags are set so the executor treats the ARGB8 bytes as RGBE and
                    // writes ARGB16F.
                    imageConversion |=
                        TextureMappingImageConversion.ConvertRGBEToFP16 |
                        TextureMappingImageConversion.ConvertRGBE8ToFP16;
                    
                    convertedToFullHDR = true;
                }
                else
                {
                    // CPU conversion fallback
                    if (imageConversion != TextureMappingImageConversion.NoConversion)
                        imageConversion |= TextureMappingImageConversion.ConvertRGBE8ToFP16 | TextureMappingImageConversion.ConvertRGBE32ToRGBE8;
                }
            }
            else if (assetImage.PrimaryImageBuffer.Format == ImageBufferFormat.RGBE8)
            {
                if (Transactor.Api.Details.ComputeShadersConvertRGBETo16BitImages  && imageBufferSize <= int.MaxValue)
                {
                    converted = ImageBufferFormat.ARGB16F;
                    
                    imageConversion |= TextureMappingImageConversion.ConvertRGBEToFP16;
                    convertedToFullHDR = true;
                }
                else
                {
                    // CPU conversion fallback
                    if (imageConversion != TextureMappingImageConversion.NoConversion)
                    {
                        converted = ImageBufferFormat.ARGB8;
                        imageConversion |= TextureMappingImageConversion.ConvertRGBE32ToRGBE8;
                    }
                }
            }
            else if (assetImage.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB16F &&
                 Transactor.Api.Details.ComputeShadersConvert16bitTo32bitImages && (imageBufferSize * 2) <= int.MaxValue)
            {
                // Doubling the size check accounts for ARGB32F using 16 bytes per pixel. CopyData
                // makes sure a GPU pass runs even when no other conversion was asked for, since
                // the widening happens inside that pass.
                converted = ImageBufferFormat.ARGB32F;
                if (imageConversion == TextureMappingImageConversion.NoConversion)
                    imageConversion |= TextureMappingImageConversion.CopyData;
                convertedToFullHDR = true;
            }
        }

        // Strip the ModifyPixels operation if it would not change anything.
        if (imageConversion.HasFlag(TextureMappingImageConversion.DoModifyPixels))
        {
            // If we're at a power of 1.0, we can just skip the whole mess, nothing will happen.
            if(gamma == 1.0f)
                imageConversion &= ~TextureMappingImageConversion.DoModifyPixels;
        }
        
            
        // If we're not doing image converting operations (gamma correction, channel swizzling, etc) we can just break and return the original image.
        if (imageConversion == TextureMappingImageConversion.NoConversion)
        {
            // The caller receives the same image instance, not a copy.
            return assetImage;
        }

        // If the compute shaders can be used, execute the image conversion compute shader.
        if (globalDrawingSettings.EnableComputeShaders && userSettings.UseComputeShadersForImageConversion)
        {
            // The executor can work from an existing wrapper; if the accessor has none, the
            // project's material textures are searched for one with the same Guid whose AssetImage
            // is this exact image instance.
            var texture = (ITextureWrapper)animationAssetAccessor.GetAsset(TextureDataModel);
            if (texture == null)
            {
                texture = _animationDataProvider.Project.Inventory.Materials
                    .SelectMany(m => m.DistTextures.Values)
                    .FirstOrDefault(wrapper => wrapper.Guid == TextureDataModel.Guid && wrapper.AssetImage == assetImage);
            }
            var textureWrapper = texture;
            computeShadersUsed = true;

            var texGamma = deviceContext.Get<TextureImageConversionComputeExecutor>();
            texGamma.Setup(imageConversion);

            // The output buffer uses the widened format only when a full HDR conversion was
            // chosen; the RGBE8 CPU fallback sets converted to ARGB8 without setting
            // convertedToFullHDR, so that case keeps the source format.
            var buffer = new ImageBuffer(convertedToFullHDR && converted != ImageBufferFormat.None ? converted : assetImage.PrimaryImageBuffer.Format, assetImage.PrimaryImageBuffer.Width, assetImage.PrimaryImageBuffer.Height);
                        
            var imageOut = new Daldarix.Exchange.Imaging.Types.Image
            {
                PrimaryImageBuffer = buffer,
            };

            try
            {
                // Without a texture wrapper, execute on the image directly.
                if (textureWrapper == null)
                {
                    imageOut.PrimaryImageBuffer.PixelData = texGamma.Execute(assetImage, converted, ToneMapData, gamma);
                }
                // If the texture wrapper informs us the texture is a normal map being converted, execute on the image directly.
                else if (textureWrapper.DoNormalMapConversion)
                {
                    imageOut.PrimaryImageBuffer.PixelData = texGamma.Execute(assetImage, converted, ToneMapData, gamma);
                }
                // If the texture wrapper's image requires resizing, execute on the image directly.
                else if (new ImageTranslatorTexture { DeviceContext = deviceContext.DeviceContext }.NeedsResizing(textureWrapper.Resolution))
                {
                    imageOut.PrimaryImageBuffer.PixelData = texGamma.Execute(assetImage, converted, ToneMapData, gamma);
                }
                // Otherwise execute with the texture wrapper.
                else
                {
                    imageOut.PrimaryImageBuffer.PixelData = texGamma.Execute(textureWrapper, converted, ToneMapData, gamma);
                }
                        
                texGamma.Dispose();
                        
                return imageOut;
            }
            catch (Exception)
            {
                // Any exception here leads to the CPU path with the same flags; flags the CPU
                // steps do not check have no effect there.
                Log.Warn("GPU: Image conversion failed. Falling back to CPU...");
                computeShadersUsed = false;
                convertedToFullHDR = false;
            }
        }

        // Perform CPU Image Operations:

        // Copy the image, adding a border if required.
        var imageCopy = imageConversion.HasFlag(TextureMappingImageConversion.CreateBordered) ? ImageTransformerBorderCreation.CopyAndAddBorder(assetImage, new Color4F(0.0f, 0.0f, 0.0f, 0.0f)) :
            ImageCopier.CopyImage(assetImage);

        // CPU steps run in a fixed order: copy with optional transparent border, tone map, gamma
        // exponent, alpha-or-premultiply, then X and Y flips.
        if (imageConversion.HasFlag(TextureMappingImageConversion.ApplyToneMap))
        {
            DoFullToneMapOfImage(imageCopy, ToneMapData, isRgbeAndNeedsExpanding);
        }

        if (imageConversion.HasFlag(TextureMappingImageConversion.DoModifyPixels))
        {
            ImageTransformerPerColor.ModifyPixels(imageCopy, 
                        c =>
            {
               // Each color is raised to the gamma passed in, which BuildImage supplies as 1.27.
               return c.Exponentiate(gamma);
            });
        }
        
        if (imageConversion.HasFlag(TextureMappingImageConversion.CopyResidentAlphaToAll))
        {
            // Alpha broadcast takes priority over premultiplication when both flags are set,
            // because of the else.
            ImageTransformerPerColor.ModifyPixels(imageCopy, c => new Color4F(c.a, c.a, c.a, 1.0f));
        }
        else if (imageConversion.HasFlag(TextureMappingImageConversion.ConvertRGBtoPremultiplied))
        {
            // Example: (0.8, 0.4, 0.2, 0.5) becomes (0.4, 0.2, 0.1, 0.5).
            ImageTransformerPerColor.ModifyPixels(imageCopy, c => new Color4F(c.r * c.a, c.g * c.a, c.b * c.a, c.a));
        }

        if (imageConversion.HasFlag(TextureMappingImageConversion.FlipX))
        {
            ImageTransformerFlipX.FlipX(imageCopy);
        }

        if (imageConversion.HasFlag(TextureMappingImageConversion.FlipY))
        {
            ImageTransformerFlipY.FlipY(imageCopy);
        }
        
        return imageCopy;
    }

    /// <summary>
    /// Applies contrast, saturation, input and output levels, hue and value to every pixel of the
    /// copy in place. When rbWillBeFlipped is set, red and blue are swapped before the adjustments
    /// and swapped back at the end, so the stored channel order is kept.
    /// </summary>
    private static void DoFullToneMapOfImage(Daldarix.Exchange.Imaging.Types.Image imageCopy, TextureMappingImageConversionToneMappingData tmd, bool rbWillBeFlipped)
    {
        ImageTransformerPerColor.ModifyPixels(imageCopy,
            c =>
            {
                if (rbWillBeFlipped)
                    c = new Color4F(c.B, c.G, c.R, c.A);

                // Do Contrast.
                float contrast = (tmd.ContrastFactor + 100) / 100;
                // The factor is squared; ContrastFactor 0 gives 1 and leaves colors unchanged,
                // while 100 gives 4, so 0.6 becomes (0.1 * 4) + 0.5 = 0.9.
                contrast *= contrast;
                c.r = ((c.r - 0.5f) * contrast) + 0.5f;
                c.g = ((c.g - 0.5f) * contrast) + 0.5f;
                c.b = ((c.b - 0.5f) * contrast) + 0.5f;

                // Saturation against the luminance.
                var intensity = c.CalcLuminance();
                // Saturation 1 keeps the channel, 0 replaces it by the luminance, and values in
                // between blend the two.
                c.r = (c.r * tmd.Saturation) + (intensity * (1.0f - tmd.Saturation));
                c.g = (c.g * tmd.Saturation) + (intensity * (1.0f - tmd.Saturation));
                c.b = (c.b * tmd.Saturation) + (intensity * (1.0f - tmd.Saturation));

                // Input black and input white just simulate the subtractive behavior of Photoshop's image adjustments, as this way it's much easier to implement and machine-controllable.
                c.r = Math.Max(0, ((c.r - tmd.InputBlack) / Math.Max(0.0001f, tmd.InputWhite - tmd.InputBlack)));
                // With InputBlack 0.1 and InputWhite 0.9, a channel of 0.5 maps to 0.4 / 0.8 = 0.5
                // and 0.05 clamps to 0. The 0.0001 floor keeps the divisor positive when
                // InputWhite is not above InputBlack.
                c.g = Math.Max(0, ((c.g - tmd.InputBlack) / Math.Max(0.0001f, tmd.InputWhite - tmd.InputBlack)));
                c.b = Math.Max(0, ((c.b - tmd.InputBlack) / Math.Max(0.0001f, tmd.InputWhite - tmd.InputBlack)));
                c = c.Exponentiate(tmd.InputGamma);

                // Output scale and output black translate. Scale the color into the range that was defined by the artist.
                c.r = ((tmd.OutputWhite - tmd.OutputBlack) * c.r) + tmd.OutputBlack;
                // With OutputBlack 0.2 and OutputWhite 0.8, a channel of 0.5 becomes 0.6 * 0.5 +
                // 0.2 = 0.5.
                c.g = ((tmd.OutputWhite - tmd.OutputBlack) * c.g) + tmd.OutputBlack;
                c.b = ((tmd.OutputWhite - tmd.OutputBlack) * c.b) + tmd.OutputBlack;

                // Create an HSV color space for hue rotation and value increase operations:
                var cx = new ColorHSVA(c);

                cx.Hue += tmd.Hue;

                // Only do negative values of value
                if(tmd.Value < 0.0f)
                    cx.Value += tmd.Value;

                var finalConvertedColor = cx.ToColor4F();

                // Do positive value offsets
                if (tmd.Value > 0.0f)
                {
                    // A positive Value lifts each channel toward 1; with Value 0.5 a channel of
                    // 0.2 becomes 0.2 * 0.5 + 0.5 = 0.6.
                    finalConvertedColor.r = (finalConvertedColor.r * (1.0f - tmd.Value)) + tmd.Value;
                    finalConvertedColor.g = (finalConvertedColor.g * (1.0f - tmd.Value)) + tmd.Value;
                    finalConvertedColor.b = (finalConvertedColor.b * (1.0f - tmd.Value)) + tmd.Value;
                }

                if (rbWillBeFlipped)
                    return new Color4F(finalConvertedColor.B, finalConvertedColor.G, finalConvertedColor.R, finalConvertedColor.A);

                return finalConvertedColor;
            });
    }

    #region Static Bix Image Format isms

    /// <summary>
    /// Copies rows from the last to the first, so for height 3 the output holds rows 3, 2, 1; each
    /// row is width times four bytes.
    /// </summary>
    private static byte[] ReverseRGBABytes(byte[] data, int width, int height)
    {
        var d = new byte[data.Length];
        var p = 0;
        for (int i = height; i > 0; --i)
        {
            foreach (var b in GetRow(data, width, i))
            {
                d[p++] = b;
            }
        }

        return d;
    }

    /// <summary>
    /// The row is one-based; the start offset is width * 4 * (row - 1), so for width 2, row 1
    /// starts at byte 0 and row 2 at byte 8.
    /// </summary>
    private static byte[] GetRow(byte[] buffer, int width, int row)
    {
        var data = new byte[width * 4];
        var stride = width * row * 4 - (width * 4);
        for (int i = 0; i < width * 4; ++i)
        {
            data[i] = buffer[stride++];
        }

        return data;
    }

    /// <summary>
    /// Swaps bytes 0 and 2 of each four-byte pixel, so [10, 20, 30, 40] becomes [30, 20, 10, 40];
    /// the data length is expected to be a multiple of four.
    /// </summary>
    private static byte[] FlipRB(byte[] data)
    {
        var d = new byte[data.Length];
        for (int p = 0; p < data.Length; p += 4)
        {
            d[p + 2] = data[p + 0];     // BLUE in MIDDLE
            d[p + 0] = data[p + 2];
            d[p + 1] = data[p + 1];     // GREEN
            d[p + 3] = data[p + 3];
        }

        return d;
    }

    /// <summary>
    /// By default ARGB8 pixels get red and blue swapped, and background images also get their rows
    /// reversed; when compute shaders produced the buffer both steps are skipped. ARGB16F goes to
    /// HDRColorData through the converter or stays as raw bytes in LDRColorData, ARGB32F stays raw,
    /// RGBE8 and RGBE-flagged ARGB8 are passed as RGBE data, and RGBEA8 throws. Other formats
    /// return an image with only its resolution set.
    /// </summary>
    public static Image BuildImage(Daldarix.Exchange.Imaging.Types.Image imageIn, bool useAsRgbe, bool computeShadersUsed, bool converts16bitToFloatBuffer, bool isBackground = false)
    {
        var flipY = true;
        var flipX = true;
        if (computeShadersUsed)
        {
            flipY = false;
            flipX = false;
        }
        
        var imageOut = new Image{Resolution = new Int2(imageIn.PrimaryImageBuffer.Width, imageIn.PrimaryImageBuffer.Height)};
        
        if (imageIn.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB8)
        {
            if (useAsRgbe)
            {
                imageOut.RGBEColorData = imageIn.PrimaryImageBuffer.PixelData;
            }
            else
            {
                if (isBackground)
                {
                    // Reverse rows
                    var reversed = flipY ? ReverseRGBABytes(imageIn.PrimaryImageBuffer.PixelData, imageIn.Width, imageIn.Height) : imageIn.PrimaryImageBuffer.PixelData;
                    imageOut.LDRColorData = flipX ? FlipRB(reversed) : reversed;
                }
                else
                {
                    imageOut.LDRColorData = flipX ? FlipRB(imageIn.PrimaryImageBuffer.PixelData) : imageIn.PrimaryImageBuffer.PixelData;
                }
            }
        }
        else if (imageIn.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB16F)
        {
            if (converts16bitToFloatBuffer)
            {
                imageOut.HDRColorData = PixelDataConverter.ConvertHDRPixelData(imageIn.PrimaryImageBuffer.PixelData, imageOut.Resolution.X, imageOut.Resolution.Y);
            }
            else
            {
                imageOut.LDRColorData = imageIn.PrimaryImageBuffer.PixelData;
            }
        }
        else if (imageIn.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB32F)
        {
            imageOut.LDRColorData = imageIn.PrimaryImageBuffer.PixelData;
        }

        if (imageIn.PrimaryImageBuffer.Format == ImageBufferFormat.RGBE8)
        {
            imageOut.RGBEColorData = imageIn.PrimaryImageBuffer.PixelData;
        }

        if (imageIn.PrimaryImageBuffer.Format == ImageBufferFormat.RGBEA8)
        {
            throw new NotImplementedException("RGBEA8 images not supported in textures (Where would it come from?)");
        }

        return imageOut;
    }

    #endregion Static Bix Image Format isms

    /// <summary>
    /// Writes defaults for every texture attribute under the prefix: a null texture reference, use
    /// flags off, clamping off, wrapping on, unit scale, white color scale and zero offsets,
    /// rotation and translation.
    /// </summary>
    public static void AssignMiaMaterialImagingParametersForNoTexture(string prefix, AttributeSet shader)
    {
        shader.AssignAttribute(prefix + "_tex", new Ref { Reference = null });

        shader.AssignAttribute(prefix + "_use_tex", false);
        shader.AssignAttribute(prefix + "_use_texf", 0.0f);
        
        shader.AssignAttribute(prefix + "_clamp_u", 0);
        shader.AssignAttribute(prefix + "_clamp_v", 0);
        shader.AssignAttribute(prefix + "_wrap_u", 1);

        shader.AssignAttribute(prefix + "_wrap_v", 1);
        shader.AssignAttribute(prefix + "_uv_transform", Float4.Origin);

        shader.AssignAttribute(prefix + "_color_scale", Color3F.White);
        shader.AssignAttribute(prefix + "_color_offset", Color3F.Black);
        shader.AssignAttribute(prefix + "_uv_offset", Float2.Origin);
        shader.AssignAttribute(prefix + "_tex_scale", new Float3(1.0f, 1.0f, 1.0f));
        shader.AssignAttribute(prefix + "_tex_rotation", Float3.Origin);
        shader.AssignAttribute(prefix + "_tex_translation", Float3.Origin);
    }

    /// <summary>
    /// Calls from another thread are forwarded synchronously to the dispatcher. IsMapping makes
    /// repeated calls subscribe only once.
    /// </summary>
    public override void StartMapping()
    {
        if (!Dispatcher.CheckAccess()) 
        {
            Dispatcher.Invoke(StartMapping);
            return;
        }
        if (IsMapping) return;

        IsMapping = true;
        
        animationAssetAccessor.ItemUpdated += ProjectAssetManagerAssetWrapperUpdated;

        if (AnimTextureDataModel != null)
        {
            AnimTextureDataModel.PropertyChanged += AnimTextureDataModelPropertyChanged;
        }
    }

    /// <summary>
    /// Unlike the other handlers, calls from other threads are queued with BeginInvoke and not
    /// awaited. Only updates whose key is this mapper's TextureDataModel trigger a rebuild.
    /// </summary>
    private void ProjectAssetManagerAssetWrapperUpdated(object sender, DataStoreEventArgs<IAssetHandleDataModel> e)
    {
        if (!Dispatcher.CheckAccess())
        {
            var method = new EventHandler<DataStoreEventArgs<IAssetHandleDataModel>>(ProjectAssetManagerAssetWrapperUpdated);
            Dispatcher.BeginInvoke(method, new object[] { sender, e });
            return;
        }

        if (TextureDataModel == null || e.Key != TextureDataModel) return;

        Rebuild();
    }

    /// <summary>
    /// Because isValidTextureMap is false only before the first construction, the first branch
    /// declares without deleting. Otherwise the old image and texture are deleted and redeclared
    /// under fresh unique names in the same transaction, and subscribers are notified since the
    /// names have changed.
    /// </summary>
    private void Rebuild()
    {
        _isColorMap = null;

        if (!isValidTextureMap)
        {
            using (var t = PushTransaction())
            {
                ConstructTexture(TextureDataModel, t, isBackgroundTexture);
            }
            InvokeRequiresMaterialUpdate();
            return;
        }

        using (var t = PushTransaction())
        {
            t.Delete(this.ImageName);
            t.Delete(this.TextureName);

            ImageName = UniqueNamer.MakeUnique($"{TextureDataModel.Name}_image");
            TextureName = UniqueNamer.MakeUnique($"{TextureDataModel.Name}_texture");
            ConstructTexture(TextureDataModel, t, isBackgroundTexture);
        }
        InvokeRequiresMaterialUpdate();
    }

    private void AnimTextureDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(new PropertyChangedDelegate(AnimTextureDataModelPropertyChanged), new object[] { sender, e });
            return;
        }
        Dispatcher?.VerifyAccess();
        
        // Setting changes only raise the update event, whereas a new ProxyImage requires a rebuild
        // because BuildImage reads its pixels from the proxy first.
        if(e.PropertyName == "TextureOperations" || e.PropertyName == "TextureSettings" || e.PropertyName == "Active")
            InvokeRequiresMaterialUpdate();
        else if (e.PropertyName == "ProxyImage")
            Rebuild();
    }

    /// <summary>
    /// Mirrors StartMapping; unsubscribes from the AnimTextureDataModel currently held, and does
    /// nothing when mapping is not active.
    /// </summary>
    public override void CeaseMapping()
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(CeaseMapping);
            return;
        }
        if (!IsMapping) return;
        IsMapping = false;

        animationAssetAccessor.ItemUpdated -= ProjectAssetManagerAssetWrapperUpdated;

        if (AnimTextureDataModel != null)
        {
            AnimTextureDataModel.PropertyChanged -= AnimTextureDataModelPropertyChanged;
        }
    }
    
    /// <summary>
    /// Stops listening first so no rebuild can redeclare the names after they are deleted in the
    /// given transaction.
    /// </summary>
    public override void Destroy(ITransactionApi trans)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(() => Destroy(trans));
            return;
        }
        CeaseMapping();
        trans.Delete(this.ImageName);
        trans.Delete(this.TextureName);
    }
}
