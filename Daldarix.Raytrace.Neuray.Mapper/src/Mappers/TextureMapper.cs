/*
 * Turns an inventory texture data model into a named image and texture declared in a neuray
 * transaction, and keeps them current while mapping is active. MapTexture stores the models,
 * conversion flags and tone-map data, picks unique names, and builds the image: a proxy image or
 * asset image is optionally converted, then packed into LDR, HDR or RGBE pixel data by the static
 * BuildImage. If no image can be found, a 1x1 white texture is declared under the same names
 * instead. StartMapping subscribes to asset updates and animated-model property changes, which
 * rebuild the texture under fresh names and raise RequiresMaterialUpdate. Every entry point checks
 * access on the Dispatcher.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    using System;
    using System.ComponentModel;
    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.Base.General;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.Image;
    using Daldarix.Common.Interfaces.Asset;
    using Daldarix.Common.Interfaces.DataStore;
    using Daldarix.Common.Interfaces.Image;
    using Daldarix.Common.Interfaces.Neuray;
    using Daldarix.Common.Interfaces.Raytrace.Data;
    using Daldarix.Exchange.Imaging.Types;
    using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
    using TextureMappingImageConversionToneMappingData = Daldarix.Common.Interfaces.Image.TextureImageConversion.TextureMappingImageConversionToneMappingData;
    using Image = Daldarix.Common.Interfaces.Raytrace.Data.Image;

    public class TextureMapper : ANodeMapper, ITextureMapper
    {
        /// <summary>
        /// Serves both to fetch the asset image behind a texture data model and as the source of
        /// ItemUpdated events while mapping.
        /// </summary>
        private readonly IAssetAccessor animationAssetAccessor;
        private readonly IImageManager imageManager;
        /// <summary>
        /// Stays false until ConstructTexture or ConstructWhiteTexture has run; Rebuild uses it to
        /// decide whether old image and texture names must be deleted first.
        /// </summary>
        private bool isValidTextureMap;
        /// <summary>
        /// Stored so Rebuild can repeat the background row reversal chosen at MapTexture time.
        /// </summary>
        private bool isBackground;

        public event EventHandler RequiresMaterialUpdate;

        private void InvokeRequiresMaterialUpdate()
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler handler = this.RequiresMaterialUpdate;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Constructor.</summary>
        /// <param name="transactor">Access to a neuray transaction.</param>
        /// <param name="uniqueNamer">The unique namer.</param>
        /// <param name="imageManager">The image manager.</param>
        /// <param name="animationAssetAccessor">The asset accessor.</param>
        public TextureMapper(ITransactor transactor, IUniqueNamer uniqueNamer, IImageManager imageManager, IAssetAccessor animationAssetAccessor)
            : base(transactor, uniqueNamer)
        {
            this.animationAssetAccessor = animationAssetAccessor;
            this.imageManager = imageManager;
        }

        public string ImageName { get; private set; }

        public string TextureName { get; private set; }

        public IInventoryTextureDataModel TextureDataModel { get; private set; }

        public IInventoryTextureDataModel AnimTextureDataModel { get; private set; }

        public TextureMappingImageConversion ImageConversion { get; private set; }

        public TextureMappingImageConversionToneMappingData ToneMapData { get; private set; }

        public Int2 Resolution { get; private set; }

        public bool IsHDR { get; private set; }

        public bool DetermineIsNormalMap()
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // Without an animated model the texture is never treated as a normal map.
            if (this.AnimTextureDataModel != null)
            {
                if (this.AnimTextureDataModel.TextureSettings.DoNormalMapHeuristicCheck)
                {
                    // With the heuristic enabled, the decision comes from analysing the asset
                    // image, and a missing asset counts as a normal map.
                    ITextureWrapper textureAsset = (ITextureWrapper)this.animationAssetAccessor.GetAsset(this.TextureDataModel);
                    if (textureAsset == null)
                        return true;
                    return !NormalMapHeuristicAnalyzer.DoesRequireNormalConversion(textureAsset.AssetImage);
                }

                // Otherwise the answer is simply the inverse of the explicit conversion setting.
                return !this.AnimTextureDataModel.TextureSettings.DoNormalMapConversion;
            }

            return false;
        }

        /// <summary>The map texture.</summary>
        /// <param name="texture">The texture data model.</param>
        /// <param name="animTex">The animated texture data model.</param>
        /// <param name="conversion">The image conversion.</param>
        /// <param name="toneMapData">The tone mapping data.</param>
        /// <param name="transaction">The transaction.</param>
        /// <param name="isBackground">Whether the texture is a background.</param>
        public void MapTexture(IInventoryTextureDataModel texture, IInventoryTextureDataModel animTex, TextureMappingImageConversion conversion, TextureMappingImageConversionToneMappingData toneMapData, ITransactionApi transaction, bool isBackground = false)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // These fields must be set before ConstructTexture, because the instance BuildImage
            // and DoImageConversionOperations read them rather than taking parameters.
            this.ImageConversion = conversion;
            this.ToneMapData = toneMapData;
            this.TextureDataModel = texture;
            this.AnimTextureDataModel = animTex;
            this.isBackground = isBackground;

            // Names come from the data model name plus a suffix, for example "Wood" gives
            // "Wood_image" and "Wood_texture", passed through the unique namer so they do not
            // collide with other mappers.
            this.ImageName = this.UniqueNamer.MakeUnique(texture.Name + "_image");
            this.TextureName = this.UniqueNamer.MakeUnique(texture.Name + "_texture");

            this.ConstructTexture(texture, transaction, isBackground);
        }

        /// <summary>Create white texture.</summary>
        /// <param name="transaction">The transaction.</param>
        public void MapDefaultWhiteTexture(ITransactionApi transaction)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // Only the conversion and models are reset; ToneMapData and isBackground keep whatever
            // an earlier MapTexture set.
            this.ImageConversion = TextureMappingImageConversion.None;
            this.TextureDataModel = null;
            this.AnimTextureDataModel = null;

            this.ImageName = this.UniqueNamer.MakeUnique("default_image");
            this.TextureName = this.UniqueNamer.MakeUnique("default_texture");

            this.ConstructWhiteTexture(transaction);
        }

        public static Image BuildImage(Exchange.Imaging.Types.Image imageIn, bool useAsRgbe, bool isBackground = false)
        {
            // Resolution always comes from the primary buffer; a format matching none of the
            // branches below yields an image with a resolution but no colour data.
            Image img = new Image() { Resolution = new Int2(imageIn.PrimaryImageBuffer.Width, imageIn.PrimaryImageBuffer.Height) };
            if (imageIn.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB8)
            {
                if (useAsRgbe)
                {
                    // With RGBE expansion requested, the 8-bit bytes are passed through untouched
                    // and read as RGBE rather than as LDR colour.
                    img.RGBEColorData = imageIn.PrimaryImageBuffer.PixelData;
                }
                else if (isBackground)
                {
                    // Background images get their rows reversed before the red/blue swap, so the
                    // bottom row of the source becomes the first row written.
                    var reverseImg = ReverseRGBABytes(imageIn.PrimaryImageBuffer.PixelData, imageIn.Width, imageIn.Height);
                    img.LDRColorData = FlipRB(reverseImg);
                }
                else
                {
                    img.LDRColorData = FlipRB(imageIn.PrimaryImageBuffer.PixelData);
                }
            }
            else if (imageIn.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB16F)
            {
                // 16-bit float pixels are converted by PixelDataConverter, using the resolution
                // already stored in img, into 32-bit float HDR data.
                img.HDRColorData = PixelDataConverter.RGBA16FToRGB32FAndFlip(imageIn.PrimaryImageBuffer.PixelData, img.Resolution.X, img.Resolution.Y);
            }

            if (imageIn.PrimaryImageBuffer.Format == ImageBufferFormat.RGBE8)
            {
                img.RGBEColorData = imageIn.PrimaryImageBuffer.PixelData;
            }

            if (imageIn.PrimaryImageBuffer.Format == ImageBufferFormat.RGBEA8)
            {
                // RGBEA8 is rejected outright rather than producing an empty image.
                throw new NotImplementedException("RGBEA8 images not supported in textures (Where would it come from?)");
            }

            return img;
        }

        /// <summary>
        /// Writes attribute values for a shader slot with no texture; each name is the prefix plus
        /// a suffix, so prefix "diffuse" sets "diffuse_tex", "diffuse_use_tex" and so on. The
        /// texture reference is null and the use flags are off, while wrapping is on and scale,
        /// offset and transform values are neutral.
        /// </summary>
        public static void AssignMiaMaterialImagingParametersForNoTexture(
            string prefix,
            AttributeSet shader
        )
        {
            shader.AssignAttribute<Ref>(prefix + "_tex", new Ref() { Reference = null });
            shader.AssignAttribute<bool>(prefix + "_use_tex", false);
            shader.AssignAttribute<float>(prefix + "_use_texf", 0);
            shader.AssignAttribute<int>(prefix + "_clamp_u", 0);
            shader.AssignAttribute<int>(prefix + "_clamp_v", 0);
            shader.AssignAttribute<int>(prefix + "_wrap_u", 1);
            shader.AssignAttribute<int>(prefix + "_wrap_v", 1);
            shader.AssignAttribute<Float4>(prefix + "_uv_transform", Float4.Origin);
            shader.AssignAttribute<Color3F>(prefix + "_color_scale", Color3F.White);
            shader.AssignAttribute<Color3F>(prefix + "_color_offset", Color3F.Black);
            shader.AssignAttribute<Float2>(prefix + "_uv_offset", Float2.Origin);
            shader.AssignAttribute<Float3>(prefix + "_tex_scale", new Float3(1.0f, 1.0f, 1.0f));
            shader.AssignAttribute<Float3>(prefix + "_tex_rotation", Float3.Origin);
            shader.AssignAttribute<Float3>(prefix + "_tex_translation", Float3.Origin);
        }

        private void ConstructTexture(
            IInventoryTextureDataModel texture,
            ITransactionApi transaction,
            bool isBackground = false
        )
        {
            using (new FunctionTimer("BuildImage"))
            {
                var img = this.BuildImage(isBackground);
                if (img != null)
                {
                    // The image is declared before the texture because the texture built next
                    // refers to the image by ImageName.
                    transaction.DeclareImage(this.ImageName, img);
                    var tex = this.BuildTexture();
                    transaction.DeclareTexture(this.TextureName, tex);
                    this.isValidTextureMap = true;
                    // IsHDR is true when the image carries float HDR data or RGBE data, and false
                    // for plain LDR bytes.
                    var format = img.HDRColorData != null || img.RGBEColorData != null;
                    this.IsHDR = format;
                }
                else
                {
                    // The fallback reuses the ImageName and TextureName already chosen, so callers
                    // see the same names whether or not the real image was found.
                    Console.Out.WriteLine("Invalid Texture found: " + texture.Name);
                    // Make a default white texture instead
                    this.ConstructWhiteTexture(transaction);
                }
            }
        }

        private void ConstructWhiteTexture(ITransactionApi transaction)
        {
            using (new FunctionTimer("BuildImage"))
            {
                // Four bytes of 255 make a single opaque white LDR pixel.
                var img = new Image { LDRColorData = new byte[] { 255, 255, 255, 255 }, Resolution = new Int2(1, 1) };
                transaction.DeclareImage(this.ImageName, img);
                var tex = this.BuildTexture();
                transaction.DeclareTexture(this.TextureName, tex);
                this.isValidTextureMap = true;
            }
        }

        private Texture BuildTexture()
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // The texture holds only the image name, so the image with that name must already be
            // declared in the same transaction.
            return new Texture { Image = this.ImageName };
        }

        /// <summary>
        /// Builds an image for the TextureDataModel
        /// </summary>
        /// <param name="isBackground">Whether the texture is a background.</param>
        /// <returns>The image, or null if no image is available.</returns>
        private Image BuildImage(bool isBackground = false)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // We'll want to use the proxy image from the animated texture if it's available
            Exchange.Imaging.Types.Image assetImage;
            // Source priority: the animated model's proxy image, then the texture model's proxy
            // image, then the full asset image fetched from the accessor.
            if (this.AnimTextureDataModel != null && this.AnimTextureDataModel.ProxyImage != null)
            {
                assetImage = this.AnimTextureDataModel.ProxyImage;
            }
            else
            {
                assetImage = this.TextureDataModel.ProxyImage;
            }

            // The accessor is only consulted when neither proxy image exists, and its result is
            // cast to ITextureWrapper.
            if (assetImage == null)
            {
                var textureAsset = (ITextureWrapper)this.animationAssetAccessor.GetAsset(this.TextureDataModel);
                if (textureAsset != null)
                {
                    assetImage = textureAsset.AssetImage;
                }
            }
            else
            {
                Log.Debug("Texture {0} is using a preview image.", this.TextureDataModel.Name);
            }

            if (assetImage == null)
            {
                // Returning null lets ConstructTexture log the problem and fall back to the white
                // texture.
                return null;
            }

            // Resolution is recorded from the source before any conversion, so it describes the
            // unconverted image.
            this.Resolution = new Int2(assetImage.PrimaryImageBuffer.Width, assetImage.PrimaryImageBuffer.Height);

            // The animated model's settings win when it exists; otherwise the texture model's
            // setting is used. The same precedence applies to the RGBE flag below.
            var isBumpMap = this.AnimTextureDataModel?.TextureSettings.DoNormalMapConversion ?? this.TextureDataModel.TextureSettings.DoNormalMapConversion;

            if (!isBumpMap)
            {
                // Conversions are skipped for textures set for normal-map conversion; 1.27f is
                // passed as the gamma, so the InverseGamma flag is not stripped inside.
                assetImage = this.DoImageConversionOperations(assetImage, this.ImageConversion, 1.27f);
            }

            return BuildImage(assetImage, this.AnimTextureDataModel?.TextureOperations.EnableRGBEExpansion ?? this.TextureDataModel.TextureOperations.EnableRGBEExpansion, isBackground);
        }

        private Exchange.Imaging.Types.Image DoImageConversionOperations(Exchange.Imaging.Types.Image assetImage, TextureMappingImageConversion imageConversion, float gamma)
        {
            // skip gamma correction if gamma is 1
            if ((imageConversion & TextureMappingImageConversion.InverseGamma) != 0 && gamma == 1.0f)
            {
                imageConversion &= ~TextureMappingImageConversion.InverseGamma;
            }

            // With no operations left, the input image is returned as is rather than copied.
            if (imageConversion == TextureMappingImageConversion.None)
            {
                return assetImage;
            }

            // All later steps work on a copy, optionally with a transparent black border added, so
            // the source proxy or asset image is not modified.
            var imageCopy = (imageConversion & TextureMappingImageConversion.TransparentBorder) != 0
                ? ImageTransformerBorderCreation.CopyAndAddBorder(assetImage, new Color4F(0.0f, 0.0f, 0.0f, 0.0f))
                : ImageCopier.CopyImage(assetImage);

            // Order matters: tone mapping, then gamma, then alpha handling, then the horizontal
            // flip.
            if ((imageConversion & TextureMappingImageConversion.FullToneMap) != 0)
            {
                DoFullToneMapOfImage(imageCopy, this.ToneMapData);
            }

            if ((imageConversion & TextureMappingImageConversion.InverseGamma) != 0)
            {
                // Each colour is raised to the gamma passed in, which here is the value from the
                // caller.
                ImageTransformerPerColor.ModifyPixels(imageCopy, ((c) => c.Exponentiate(gamma)));
            }

            if ((imageConversion & TextureMappingImageConversion.ExtractAlpha) != 0)
            {
                // ExtractAlpha takes precedence over PremultiplyAlpha: colour (0.2, 0.4, 0.6, 0.5)
                // becomes (0.5, 0.5, 0.5, 1.0), whereas premultiplying would give (0.1, 0.2, 0.3,
                // 0.5).
                ImageTransformerPerColor.ModifyPixels(imageCopy, ((c) => new Color4F(c.a, c.a, c.a, 1.0f)));
            }
            else if ((imageConversion & TextureMappingImageConversion.PremultiplyAlpha) != 0)
            {
                ImageTransformerPerColor.ModifyPixels(imageCopy, ((c) => new Color4F(c.r * c.a, c.g * c.a, c.b * c.a, c.a)));
            }

            if ((imageConversion & TextureMappingImageConversion.FlipHorizontal) != 0)
            {
                ImageTransformerFlipX.FlipX(imageCopy);
            }

            return imageCopy;
        }

        /// <summary>
        /// Applies a per-pixel tone curve driven by tmd: saturation and amplification, input
        /// levels, gamma, then output levels; alpha is left to Exponentiate and otherwise
        /// untouched.
        /// </summary>
        private static void DoFullToneMapOfImage(Exchange.Imaging.Types.Image imageCopy, TextureMappingImageConversionToneMappingData tmd)
        {
            ImageTransformerPerColor.ModifyPixels(
                imageCopy
                ,
                ((c) =>
                {
                    // Luminance is taken once from the original colour, so all three channels
                    // blend towards the same grey.
                    float luminance = c.CalcLuminance();

                    // Saturation control.
                    // SAT = 0.0 for no saturation
                    // SAT = 1.0 for original saturation
                    // SAT > 1.0 super saturation
                    c.r = tmd.Amplification * (c.r * tmd.Saturation + luminance * (1 - tmd.Saturation));
                    c.g = tmd.Amplification * (c.g * tmd.Saturation + luminance * (1 - tmd.Saturation));
                    c.b = tmd.Amplification * (c.b * tmd.Saturation + luminance * (1 - tmd.Saturation));

                    // Input light levels control: Black and White Input
                    c.r = Math.Max(0.0f, (c.r - tmd.InputBlack) / Math.Max(0.0001f, tmd.InputWhite - tmd.InputBlack));
                    c.g = Math.Max(0.0f, (c.g - tmd.InputBlack) / Math.Max(0.0001f, tmd.InputWhite - tmd.InputBlack));
                    c.b = Math.Max(0.0f, (c.b - tmd.InputBlack) / Math.Max(0.0001f, tmd.InputWhite - tmd.InputBlack));

                    // Gamma control
                    c = c.Exponentiate(tmd.InputGamma);

                    // Output light levels control: Black and White Output
                    c.r = (tmd.OutputWhite - tmd.OutputBlack) * c.r + tmd.OutputBlack;
                    c.g = (tmd.OutputWhite - tmd.OutputBlack) * c.g + tmd.OutputBlack;
                    c.b = (tmd.OutputWhite - tmd.OutputBlack) * c.b + tmd.OutputBlack;

                    return c;
                })
            );
        }

        /// <summary>
        /// Reverses the row order of a 4-bytes-per-pixel buffer.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        static byte[] ReverseRGBABytes(byte[] data, int width, int height)
        {
            // The output has the same length as the input, and rows are copied whole, last row
            // first.
            byte[] reversedBytes = new byte[data.Length];
            int curIdx = 0;    // track where we are writing to in the reverse array.
            // Rows are counted from height down to 1 because GetRow takes 1-based row numbers;
            // height 3 copies rows 3, 2, 1.
            for (int i = height; i > 0; i--) //rows
            {
                foreach (byte b in GetRow(data, width, i))
                {
                    reversedBytes[curIdx++] = b;
                }
            }

            return reversedBytes;
        }

        /// <summary>
        /// Gets a row (1-based) of a 4-bytes-per-pixel buffer.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        private static byte[] GetRow(byte[] buffer, int width, int row)
        {
            // Each row spans width * 4 bytes.
            int size = width * 4;
            byte[] rowBuffer = new byte[size];
            // The start offset is width * 4 * (row - 1); for width 2 and row 3 that is 16 - 8...
            // more precisely 24 - 8 = 16.
            int bufferPos = ((width * row) * 4) - (width * 4);

            for (int i = 0; i < width * 4; i++)
            {
                rowBuffer[i] = buffer[bufferPos++];
            }

            return rowBuffer;
        }

        /// <summary>
        /// Flips R and B in a 4-wide BGRA format.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static byte[] FlipRB(byte[] data)
        {
            // Each 4-byte pixel has bytes 0 and 2 swapped and bytes 1 and 3 kept, so [10, 20, 30,
            // 40] becomes [30, 20, 10, 40].
            byte[] result = new byte[data.Length];

            for (int i = 0; i < data.Length; i += 4)
            {
                result[i] = data[i + 2];
                result[i + 2] = data[i];

                result[i + 1] = data[i + 1];
                result[i + 3] = data[i + 3];
            }

            return result;
        }

        /// <summary>
        /// Reconstructs the texture.
        /// </summary>
        private void Rebuild()
        {
            // When nothing was constructed yet, there is nothing to delete, so the existing names
            // are reused.
            if (!this.isValidTextureMap)
            {
                // Recover from previous failed state
                using (var transaction = this.PushTransaction())
                {
                    this.ConstructTexture(this.TextureDataModel, transaction, this.isBackground);
                }

                this.InvokeRequiresMaterialUpdate();

                return;
            }

            // Rebuild the texture
            using (var transaction = this.PushTransaction())
            {
                // The old image and texture are deleted and replaced under fresh unique names, so
                // any reference to the old TextureName is stale afterwards.
                transaction.Delete(this.ImageName);
                transaction.Delete(this.TextureName);

                this.ImageName = this.UniqueNamer.MakeUnique(this.TextureDataModel.Name + "_image");
                this.TextureName = this.UniqueNamer.MakeUnique(this.TextureDataModel.Name + "_texture");

                this.ConstructTexture(this.TextureDataModel, transaction, this.isBackground);
            }

            // The event is raised after the transaction is disposed, so listeners see the new
            // TextureName.
            this.InvokeRequiresMaterialUpdate();
        }

        /// <summary>The project asset manager asset updated.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ProjectAssetManagerAssetWrapperUpdated(object sender, DataStoreEventArgs<IAssetHandleDataModel> e)
        {
            // Off the dispatcher thread the call is re-queued asynchronously with the same
            // arguments and this call returns at once.
            if (!this.Dispatcher.CheckAccess())
            {
                var d = new EventHandler<DataStoreEventArgs<IAssetHandleDataModel>>(this.ProjectAssetManagerAssetWrapperUpdated);
                this.Dispatcher.BeginInvoke(d, sender, e);
                return;
            }

            var textureUpdated = e.Key;

            // Only an update whose key matches the current texture model triggers a rebuild; the
            // default white texture, with no model, ignores all updates.
            if (this.TextureDataModel == null || textureUpdated != this.TextureDataModel)
            {
                return;
            }

            this.Rebuild();
        }

        /// <summary>The anim texture data model property changed.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void AnimTextureDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                // Unlike the asset handler, this re-dispatch is synchronous, so the sender waits
                // until the change has been handled.
                this.Dispatcher.Invoke(new PropertyChangedDelegate(this.AnimTextureDataModelPropertyChanged), sender, e);
                return;
            }

            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // Settings changes only ask materials to refresh, while a new proxy image changes the
            // pixels and so needs a full rebuild.
            if (e.PropertyName == "TextureOperations" || e.PropertyName == "TextureSettings" || e.PropertyName == "Active")
            {
                this.InvokeRequiresMaterialUpdate();
            }
            else if (e.PropertyName == "ProxyImage")
            {
                this.Rebuild();
            }
        }

        /// <summary>Start mapping</summary>
        public override void StartMapping()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(this.StartMapping));
                return;
            }

            // Repeated calls are no-ops while IsMapping is true, so handlers are never subscribed
            // twice.
            if (this.IsMapping)
            {
                return;
            }

            this.IsMapping = true;

            this.animationAssetAccessor.ItemUpdated += this.ProjectAssetManagerAssetWrapperUpdated;
            // The animated model is only watched if it was set before this call, so MapTexture
            // must come first.
            if (this.AnimTextureDataModel != null)
            {
                this.AnimTextureDataModel.PropertyChanged += this.AnimTextureDataModelPropertyChanged;
            }
        }

        /// <summary>Cease mapping</summary>
        public override void CeaseMapping()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(this.CeaseMapping));
                return;
            }

            // Mirrors StartMapping: calls while not mapping do nothing, and each subscription made
            // there is removed here.
            if (!this.IsMapping)
            {
                return;
            }

            this.IsMapping = false;

            this.animationAssetAccessor.ItemUpdated -= this.ProjectAssetManagerAssetWrapperUpdated;

            if (this.AnimTextureDataModel != null)
            {
                this.AnimTextureDataModel.PropertyChanged -= this.AnimTextureDataModelPropertyChanged;
            }
        }

        /// <summary>The destroy.</summary>
        /// <param name="neuray">The transaction.</param>
        public override void Destroy(ITransactionApi neuray)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // Mapping stops before deletion so no update handler can rebuild the texture while or
            // after its names are deleted.
            this.CeaseMapping();

            neuray.Delete(this.ImageName);
            neuray.Delete(this.TextureName);
        }
    }
}
