/*
 * Holds a texture asset either as a CPU-side image or as a device texture, together with its
 * resolution, format, description and normal-map flags. Each of the three Initialize methods sets
 * the description, fills in the image or texture, raises AssetUpdated and then runs the normal-map
 * heuristic, which may overwrite the conversion flag. ApplySettings and the flag setters raise
 * AssetUpdated only when a value actually changes. Dispose releases the device texture, while
 * Clone shares both the image and the texture with the original.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using SharpDX.Direct3D11;

namespace Daldarix.Common.Asset.Direct3DWrapper
{
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Graphics.Framework;
    using Daldarix.Common.Image;
    using Daldarix.Common.Interfaces.Draw;
    using Daldarix.Exchange.Imaging;
    using System.ComponentModel;
    using System.IO;
    using Daldarix.Exchange.Imaging.Types;
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.Common.Interfaces.Asset;
    using Daldarix.Common.Interfaces.Contexts;
    using System.Xml.Serialization;
    using Graphics.Direct3DWrapper;

    /// <summary>
    /// A Wrapper for an image for use in Direct3D.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class TextureWrapper : ITextureWrapper
    {
        #region Fields
        private Guid guid = Guid.NewGuid();
        /// <summary>
        /// Image, texture, resolution and format are not serialized, so after deserialization only
        /// the Guid, flags and description remain until an Initialize method runs again.
        /// </summary>
        [NonSerialized]
        private Image assetImage = null;
        [NonSerialized]
        private BaseTexture assetTexture = null;
        [NonSerialized]
        private Int2 imageResolution = new Int2();
        [NonSerialized]
        private Format imageFormat;
        /// <summary>
        /// Set by the caller, but overwritten by DoPostImageLoadOps whenever the heuristic flag is
        /// on.
        /// </summary>
        private bool doNormalMapConversion = false;
        private bool doNormalMapHeuristic = false;
        private bool disallowResolutionAttempts = false;
        private string description = string.Empty;

        #endregion

        #region Events

        [field: NonSerialized]
        public event EventHandler AssetUpdated;

        [field: NonSerialized]
        public event EventHandler AssetDisposed;

        /// <summary>
        /// Raises the AssetUpdated event.
        /// </summary>
        protected void OnAssetUpdated()
        {
            if (AssetUpdated != null)
                AssetUpdated(this, EventArgs.Empty);
        }

        protected void OnAssetDisposed()
        {
            if (AssetDisposed != null)
                AssetDisposed(this, EventArgs.Empty);
        }
        #endregion


        public bool DisallowResolutionAttempts
        {
            get
            {
                return disallowResolutionAttempts;
            }

            set
            {
                this.disallowResolutionAttempts = value;
            }
        }

        #region Properties
        /// <summary>
        /// Gets and Sets a unique <c>Guid</c> for this object.
        /// </summary>
        public Guid Guid
        {
            [System.Diagnostics.DebuggerStepThrough]
            get => guid;

            set => guid = value;
        }


        public bool DoNormalMapConversion
        {
            get { return doNormalMapConversion; }
            set
            {
                // Assigning the current value returns early, so AssetUpdated fires only on a real
                // change.
                if (doNormalMapConversion == value)
                    return;
                doNormalMapConversion = value;
                OnAssetUpdated();
            }
        }
        public bool DoNormalMapHeuristicCheck
        {
            get { return doNormalMapHeuristic; }
            set
            {
                if (doNormalMapHeuristic == value)
                    return;
                doNormalMapHeuristic = value;
                OnAssetUpdated();
            }
        }
      



        void DoPostImageLoadOps()
        {
            // With the heuristic on, the conversion flag is decided by analysing the image, and a
            // wrapper that holds only a device texture has no image and is forced to convert. The
            // flag is written directly, so no AssetUpdated is raised here.
            if (doNormalMapHeuristic)
            {
                if (AssetImage == null)
                    doNormalMapConversion = true;
                else
                    doNormalMapConversion = NormalMapHeuristicAnalyzer.DoesRequireNormalConversion(AssetImage);
            }
        }

        public void ReleaseImage()
        {
            // Keeps the device texture and the recorded resolution and format, so IsUsableTexture
            // stays true if a texture exists.
            assetImage = null;
        }
        /// <summary>
        /// Gets the resolution of this Texture.
        /// </summary>
        public Int2 Resolution
        {
            get
            {
                return imageResolution;
            }
        }

        /// <summary>
        /// Gets the format of this texture.
        /// </summary>
        public Format Format
        {
            get
            {
                return imageFormat;
            }
        }

        /// <summary>
        /// Gets the texture Resolution spread.
        /// </summary>
        public Float4 ResolutionSpread
        {
            get
            {
                // Half-texel and full-texel sizes in UV units: a 256x128 texture gives
                // (0.001953125, 0.00390625, 0.00390625, 0.0078125). A zero dimension produces
                // infinity through float division.
                Int2 v = Resolution;
                return new Float4(0.5f / v.x, 0.5f / v.y, 1f / v.x, 1f / v.y);
            }
        }


        /// <summary>
        /// Gets the Aspect Ratio of this Texture.
        /// </summary>
        public float AspectRatio
        {
            get
            {
                // Width over height, for example 1920x1080 gives about 1.778; a zero height
                // produces infinity or NaN.
                var size = Resolution;
                return (((float)size.x) / ((float)size.y));
            }
        }


        public Image AssetImage
        {
            get
            {
                return assetImage;
            }
        }


        public BaseTexture AssetTexture
        {
            get
            {
                return assetTexture;
            }
        }

        public bool IsRgbe { get; private set; }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public TextureWrapper()
        {

        }

        public void InitializeFromImage(Image image, string description)
        {
            this.description = description;
            this.assetImage = image;
            // Resolution comes from the primary buffer. The float formats map to
            // R32G32B32A32_Float and every other format maps to R8G8B8A8_UNorm.
            this.imageResolution = new Int2(image.PrimaryImageBuffer.Width, image.PrimaryImageBuffer.Height);

            switch (image.PrimaryImageBuffer.Format)
            {
                case ImageBufferFormat.ARGB32F:
                case ImageBufferFormat.RGBE8:
                    this.imageFormat = Format.R32G32B32A32_Float;
                    break;
                default:
                    this.imageFormat = Format.R8G8B8A8_UNorm;
                    break;
            }


            // A float buffer whose description starts with "Image:" and ends in .hdr or .exr (in
            // any case) is relabeled RGBE8 on the caller's image. imageFormat stays as already
            // chosen because both formats map to the same device format.
            if (image.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB32F)
            {
                var ext = Path.GetExtension(description);
                if (ext != null && description.StartsWith("Image:"))
                {
                    if (ext.ToLowerInvariant().Equals(".hdr") || ext.ToLowerInvariant().Equals(".exr"))
                        image.PrimaryImageBuffer.Format = ImageBufferFormat.RGBE8;
                }
            }

            // IsRgbe is only ever set to true here, for RGBE8 and ARGB16F buffers.
            if (image.PrimaryImageBuffer.Format == ImageBufferFormat.RGBE8 || image.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB16F)
                this.IsRgbe = true;

            OnAssetUpdated();
            DoPostImageLoadOps();
        }

        public void InitializeFromResourceHandle(Assembly assetHandleAssembly, string resourceHandlename, IDeviceContext deviceContext)
        {
            this.description = resourceHandlename;
            Stream resource = assetHandleAssembly.GetManifestResourceStream(resourceHandlename);

            if (resource == null)
                throw new ApplicationException("Failed to load resource texture '" + resourceHandlename + "'.");

            // The full stream length is passed as an int byte count.
            var texture = Texture2DUtils.FromStream(deviceContext.Device, resource, (int)resource.Length);

            if (texture != null)
            {
                // A texture with six array slices is treated as a cube map. If loading returns
                // null, the previous texture, resolution and format stay, and the update still
                // fires.
                if (texture.Description.ArraySize == 6)
                    this.assetTexture = new TextureCubeAdapter() { TextureResource = texture };
                else
                    this.assetTexture = new Texture2DAdapter() { TextureResource = texture };
                this.imageResolution = this.assetTexture.Resolution;
                this.imageFormat = DirectXConversionHelpers.FromSharpDX(assetTexture.Format);
            }

            OnAssetUpdated();
            DoPostImageLoadOps();
        }

        public void InitializeProcedural(IDeviceAdapterBaseContext deviceAdapterContext, ProceduralTextureType type, ProceduralTextureData data, IDeviceContext deviceContext)
        {
            this.description = type.ToString();
            // The current image, which may be null, is passed to the generator as input.
            this.assetTexture = ProceduralTextureCreator.GenerateProcedural(deviceAdapterContext, type, data, deviceContext, AssetImage);

            this.imageResolution = assetTexture.Resolution;
            this.imageFormat = DirectXConversionHelpers.FromSharpDX(assetTexture.Format);

            OnAssetUpdated();
            DoPostImageLoadOps();
        }

        /// <summary>
        /// Checks if this asset contains a usable Texture. Either as an Image or a Texture object.
        /// </summary>
        /// <returns></returns>
        public bool IsUsableTexture()
        {
            return (assetImage != null || assetTexture != null);
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(description))
                return description;
            return "Texture Asset";
        }


        #region IDisposable
        private bool _disposed = false;
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            // AssetDisposed is raised before anything is released, and the device texture is
            // disposed only when disposing is true. Because Clone shares the texture, disposing
            // one wrapper disposes the texture its clones still hold.
            OnAssetDisposed();
            if (disposing)
            {
                assetImage = null;
                assetTexture?.Dispose();
                assetTexture = null;
            }
            _disposed = true;
        }
        #endregion

        public object Clone()
        {
            // The clone shares the image and texture objects and keeps the same Guid. Resolution,
            // format, description and IsRgbe are copied as well.
            return new TextureWrapper()
            {
                guid = this.guid,
                assetImage = this.AssetImage,
                assetTexture = this.AssetTexture,
                imageResolution = this.imageResolution,
                imageFormat = this.imageFormat,
                description = this.description,
                IsRgbe = this.IsRgbe,
                doNormalMapConversion = this.doNormalMapConversion,
                doNormalMapHeuristic = this.doNormalMapHeuristic
            };
        }


        public void ApplySettings(bool doNormalMapHeuristic, bool doNormalMapConversion)
        {
            // Only a change to either flag reruns the heuristic and raises AssetUpdated. With the
            // heuristic on, the analysed result replaces the conversion flag passed in, so passing
            // true for conversion can end as false if the image does not need it.
            bool docheck = (this.doNormalMapConversion != doNormalMapConversion || this.doNormalMapHeuristic != doNormalMapHeuristic);
            this.doNormalMapConversion = doNormalMapConversion;
            this.doNormalMapHeuristic = doNormalMapHeuristic;
            if (docheck)
            {
                DoPostImageLoadOps();
                OnAssetUpdated();
            }
        }
    }
}
