/*
 * Wraps a Direct3D 11 texture that can be drawn into and then sampled, in one of four shapes: 2D
 * color, 2D depth, six-face cube color or six-face cube depth. One of the Initialize methods only
 * records the shape, size, format and options. BuildDirectXTexture (or BuildTexture) then creates
 * the texture and views for that shape, and DisposeDirectXTexture releases them so a later build
 * can recreate them with the current settings. A multisampled 2D color target gets two textures: a
 * multisampled surface that drawing goes to and a single-sample texture that shaders sample.
 * Nothing here moves pixels between the two; RequiresPostCopyToResolveAntialiasing and
 * GetRenderTargetPostCopySurface tell the caller about that copy. A write counter, raised by
 * RenderTargetWrittenTo, holds IsUsableTexture false until the target has been drawn into, and the
 * Activate methods bind the texture with a sampler built from TextureSettings.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Interfaces.Draw;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Format = SharpDX.DXGI.Format;
using SharpDX.Mathematics.Interop;
using RawColor4Factory = SharpDX.Color4;

namespace Daldarix.LorbeTra.Drawing.Low
{
    /// <summary>
    /// Used to create a texture which can be rendered onto.  You can render onto it by activating it as if it were
    ///   a shader, binding a rendering surface to it, rendering to it, then releasing it from being bound to a rendering surface
    /// </summary>
    public class RenderTarget : IDirectXTextureWrapper, ITextureUsage, IDisposable
    {
		/// <summary>
		/// Shape of the target, chosen by whichever Initialize method ran last; Uninitialized holds
		/// until then and makes IsInitialized return false.
		/// </summary>
		[Obfuscation(Exclude=true)]
        private enum RenderTargetType
        {
            RenderTarget = 0,
            CubeTarget = 1,
            DepthTarget = 2,
            CubeDepthTarget = 3,
            Uninitialized = 4
        }

        /// <summary>
        /// The texture that shaders sample and that the Activate methods bind. For a multisampled
        /// 2D target it is the single-sample copy. Null means not built, which HasDirectXTexture
        /// and the guards in both Activate methods check.
        /// </summary>
        private Texture2D renderTarget = null;

        /// <summary>
        /// Made only for a 2D color target with multisampleLevel above zero; it is the multisampled
        /// surface that drawing goes to, and GetUnderlyingResource prefers it over renderTarget.
        /// </summary>
        private Texture2D antialiasedRenderTarget = null;
        private RenderTargetView antialiasedRenderTargetView = null;

        /// <summary>
        /// One view per cube face, each covering a single array slice of renderTarget, filled only
        /// for cube color targets; both the array index and the slice come from (int) of the face
        /// value.
        /// </summary>
        private RenderTargetView[] cubeFaceViews = new RenderTargetView[6];
        /// <summary>
        /// Per-face depth-stencil views, filled only for cube depth targets, with the same
        /// index-to-slice rule as cubeFaceViews.
        /// </summary>
        private DepthStencilView[] cubeFaceDepthViews = new DepthStencilView[6];

        /// <summary>
        /// Views are made during the build or lazily on first request; DisposeDirectXTexture
        /// disposes and nulls every one so a rebuild starts fresh.
        /// </summary>
        private RenderTargetView renderTargetView = null;
        private UnorderedAccessView unorderedAccessView = null;
        private DepthStencilView depthStencilView = null;
        /// <summary>
        /// Six-slice array view over a cube color target, made on the first call of
        /// GetCubeMapArrayRenderTargetView.
        /// </summary>
        private ShaderResourceView cubeArrayView = null;
        /// <summary>
        /// Shader view used for sampling and mip generation. It is built up front only for an
        /// R24G8_Typeless depth target; otherwise it is made on the first Activate or mipmap call
        /// and then reused.
        /// </summary>
        private ShaderResourceView shaderView = null;

        private RenderTargetType renderTargetType = RenderTargetType.Uninitialized;
        /// <summary>
        /// Stays 1x1 until an Initialize call, so ResolutionSpread gives finite values before then.
        /// </summary>
        private Int2 resolution = new Int2(1, 1);
        private bool useMipmaps = false;
        /// <summary>
        /// Zero or below builds a single-sample 2D target, while above zero splits a 2D color
        /// target into a multisampled surface plus a single-sample texture; cube builds do not read
        /// it.
        /// </summary>
        private int multisampleLevel = 0;
        private Format format = Format.R8G8B8A8_UNorm;
        private bool allowUnorderedAccessView = false;
        /// <summary>
        /// Counts RenderTargetWrittenTo calls, capped at 6. It starts at 6, so a never-initialized
        /// object reads as written. Each Initialize call and every build reset it to 0, so a fresh
        /// texture is not usable until it is drawn into.
        /// </summary>
        private int renderTargetHasBeenWrittenCount = 6;

        private string description = "";

        /// <summary>
        /// Sampler settings read by the Activate methods on every bind; changing them affects the
        /// next bind, not the texture itself.
        /// </summary>
        private TextureOperations texOps = new TextureOperations();
        private TextureSettings texSet = new TextureSettings();

        /// <summary>
        /// Clear color applied once, right after a 2D color texture is created, and only if
        /// InitializationClearColor was ever assigned.
        /// </summary>
        private Color4 initClearColor = Color4.Black;
        private bool doClearOnInit = false;

        public Color4 InitializationClearColor
        {
            get { return initClearColor; }
            // Assigning any color, Black included, turns on the clear at build time, and nothing
            // turns it off again.
            set { doClearOnInit = true; initClearColor = value; }
        }

        public TextureOperations TextureOperations => texOps;
        public TextureSettings TextureSettings => texSet;

        public Int2 Resolution { get { return resolution; } }
        public Format Format { get { return format; } }


        private bool _disposed = false;
        /// <summary>
        /// Releases the GPU texture and views through Dispose(true) and marks the object disposed,
        /// so later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// With disposing false only the flag is set; the Direct3D objects are released only on the
        /// managed disposal path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return; // Already disposed. Don't do this twice.
            }
            if (disposing)
            {
                DisposeDirectXTexture();
            }
            _disposed = true;
        }


        /// <summary>
        /// Sets the sampler defaults, clamp on all three axes with trilinear filtering; no GPU
        /// object exists until an Initialize method and then a build have run.
        /// </summary>
        public RenderTarget(string description)
        {
            this.description = description;

            texSet.AddressU = TextureAddress.Clamp;
            texSet.AddressV = TextureAddress.Clamp;
            texSet.AddressW = TextureAddress.Clamp;
            texSet.Filter = TextureFilter.MinMagMipLinear; 
        }

        /// <summary>
        /// Records the settings for a 2D color target, and BuildDirectXTexture makes the texture
        /// later. An already built texture is kept unchanged because the build returns early, so
        /// call DisposeDirectXTexture first to apply new settings. The unordered access option
        /// keeps whatever value it had before.
        /// </summary>
        public void InitializeRenderTarget(Int2 res, bool useMipmaps, Format format, int multisampleLevel, IDeviceContext deviceContext)
        {
            renderTargetType = RenderTargetType.RenderTarget;
            resolution = res;
            this.useMipmaps = useMipmaps;
            this.multisampleLevel = multisampleLevel;
            this.format = format;
            renderTargetHasBeenWrittenCount = 0;
        }

        /// <summary>
        /// Same as the overload above, but also sets whether the build adds the UnorderedAccess
        /// bind flag, which Direct3D needs before GetUnorderedAccessView can create its view.
        /// </summary>
        public void InitializeRenderTarget(Int2 res, bool useMipmaps, Format format, int multisampleLevel, bool allowUnorderedAccess, IDeviceContext deviceContext)
        {
            renderTargetType = RenderTargetType.RenderTarget;
            resolution = res;
            this.useMipmaps = useMipmaps;
            this.multisampleLevel = multisampleLevel;
            this.format = format;
            this.allowUnorderedAccessView = allowUnorderedAccess;
            renderTargetHasBeenWrittenCount = 0;
        }

        /// <summary>
        /// Records a 2D depth target. Mipmaps are forced off because the depth build always makes
        /// one mip level, and the format decides at build time whether a shader view is also made
        /// (only for R24G8_Typeless).
        /// </summary>
        public void InitializeDepthTarget(Int2 res, Format format, int multisampleLevel, IDeviceContext deviceContext)
        {
            renderTargetType = RenderTargetType.DepthTarget;
            resolution = res;
            useMipmaps = false;
            this.multisampleLevel = multisampleLevel;
            this.format = format;
            renderTargetHasBeenWrittenCount = 0;
        }

        /// <summary>
        /// Records a six-face cube color target. No multisample level is taken, because the cube
        /// build always asks for single sampling.
        /// </summary>
        public void InitializeCubeRenderTarget(Int2 res, bool usemipmaps, Format format, IDeviceContext deviceContext)
        {
            renderTargetType = RenderTargetType.CubeTarget;
            resolution = res;
            useMipmaps = usemipmaps;
            this.format = format;
            renderTargetHasBeenWrittenCount = 0;
        }

        /// <summary>
        /// Cube color overload that also sets the UnorderedAccess bind option, which
        /// GetCubeUnorderedAccessView relies on.
        /// </summary>
        public void InitializeCubeRenderTarget(Int2 res, bool usemipmaps, Format format, bool allowUnorderedAccess, IDeviceContext deviceContext)
        {
            renderTargetType = RenderTargetType.CubeTarget;
            resolution = res;
            useMipmaps = usemipmaps;
            allowUnorderedAccessView = allowUnorderedAccess;
            this.format = format;
            renderTargetHasBeenWrittenCount = 0;
        }

        /// <summary>
        /// Records a six-face cube depth target; the build makes one depth-stencil view per face
        /// and no shader view.
        /// </summary>
        public void InitializeCubeDepthTarget(Int2 res, bool usemipmaps, Format format, IDeviceContext deviceContext)
        {
            renderTargetType = RenderTargetType.CubeDepthTarget;
            resolution = res;
            useMipmaps = usemipmaps;
            this.format = format;
            renderTargetHasBeenWrittenCount = 0;
        }

        /// <summary>
        /// Half-texel size in x and y, then full texel size. For a 1024x512 target this gives
        /// (0.00048828125, 0.0009765625, 0.0009765625, 0.001953125). A zero dimension yields
        /// infinity because the division is done in float.
        /// </summary>
        public Float4 ResolutionSpread
        {
            get
            {
                Int2 res = Resolution;
                return new Float4(0.5f / res.x, 0.5f / res.y, 1f / res.x, 1f / res.y);
            }
        }

        /// <summary>
        /// True once any Initialize method has run, whether or not a texture has been built.
        /// </summary>
        public bool IsInitialized()
        {
            return renderTargetType != RenderTargetType.Uninitialized;
        }

        /// <summary>
        /// Usable means built and drawn into enough times, per IsWrittenRenderTarget: once for 2D
        /// and depth targets, six times for a cube color target.
        /// </summary>
        public bool IsUsableTexture()
        {
            if (!HasDirectXTexture())
                return false;

            if (!IsWrittenRenderTarget())
                return false;
            
            return true;
        }

        /// <summary>
        /// Builds only when no texture exists; BuildDirectXTexture makes the same check, so
        /// repeated calls have no further effect.
        /// </summary>
        public void BuildTexture(IDeviceContext deviceContext)
        {
            if (!HasDirectXTexture())
            {
                BuildDirectXTexture(deviceContext);
            }
        }

        /// <summary>
        /// Binds to the pixel stage with a sampler described by the current TextureSettings.
        /// </summary>
        public void ActivateTexture(IDeviceContext deviceContext, int textureslot, int samplerslot)
        {
            ActivateTexture(textureslot, samplerslot, deviceContext, CreateSamplerStateDescription(TextureSettings));
        }

        /// <summary>
        /// The sampler that the given texture settings describe.
        /// </summary>
        public static SamplerStateDescription CreateSamplerStateDescription(TextureSettings textureSettings)
        {
            //Create the sampler
            SamplerStateDescription desc = new SamplerStateDescription
            {
                AddressU = DirectXConversionHelpers.ToSharpDX(textureSettings.AddressU),
                AddressV = DirectXConversionHelpers.ToSharpDX(textureSettings.AddressV),
                AddressW = DirectXConversionHelpers.ToSharpDX(textureSettings.AddressW),
                BorderColor = new RawColor4Factory(textureSettings.BorderColor.ToInt()),
                ComparisonFunction = Comparison.Always,
                Filter = DirectXConversionHelpers.ToSharpDX(textureSettings.Filter),
                MaximumAnisotropy = 16,
                MaximumLod = float.MaxValue,
                MinimumLod = 0,
                MipLodBias = textureSettings.MipBias
            };

            // The result only describes the sampler; callers create the SamplerState from it, as
            // ActivateTexture does on every call. MaximumLod of float.MaxValue leaves every mip
            // level reachable.
            return desc;
        }

        /// <summary>
        /// Throws ApplicationException unless a texture has been built. A new SamplerState is
        /// created and set on the pixel stage on every call, while the shader view is created once
        /// and reused.
        /// </summary>
        public void ActivateTexture(int textureunit, int samplerunit, IDeviceContext deviceContext, SamplerStateDescription samplerDesc)
        {
            if (renderTarget == null)
            {
                throw new ApplicationException("Attempted to activate an uninitialized RenderTarget.");
            }

            SamplerState sampler = new SamplerState(deviceContext.Device, samplerDesc);

            // For an R24G8_Typeless depth target the build already set this view with the
            // R24_UNorm_X8_Typeless format, so the default view is not made in that case.
            if (shaderView == null)
                shaderView = new ShaderResourceView(deviceContext.Device, renderTarget);

            deviceContext.ImmediateContext.PixelShader.SetSampler(samplerunit, sampler);
            deviceContext.ImmediateContext.PixelShader.SetShaderResource(textureunit, shaderView);
        }

        /// <summary>
        /// Compute-stage counterpart of ActivateTexture. Passing -1 as samplerunit skips the
        /// sampler, and -1 as textureunit skips the texture binding. The fields set below are taken
        /// from TextureSettings whatever the caller passed in them.
        /// </summary>
        public void ActivateTextureForCompute(int textureunit, int samplerunit, IDeviceContext deviceContext, SamplerStateDescription samplerDesc = default)
        {
            if (renderTarget == null)
            {
                throw new ApplicationException("Attempted to activate an uninitialized RenderTarget.");
            }

            if (shaderView == null)
                shaderView = new ShaderResourceView(deviceContext.Device, renderTarget);

            if (samplerunit != -1)
            {
                samplerDesc.AddressU = DirectXConversionHelpers.ToSharpDX(TextureSettings.AddressU);
                samplerDesc.AddressV = DirectXConversionHelpers.ToSharpDX(TextureSettings.AddressV);
                samplerDesc.AddressW = DirectXConversionHelpers.ToSharpDX(TextureSettings.AddressW);
                samplerDesc.BorderColor = new RawColor4Factory(TextureSettings.BorderColor.ToInt());
                samplerDesc.ComparisonFunction = Comparison.Always;
                samplerDesc.Filter = DirectXConversionHelpers.ToSharpDX(TextureSettings.Filter);
                samplerDesc.MaximumAnisotropy = 16;
                samplerDesc.MaximumLod = float.MaxValue;
                samplerDesc.MinimumLod = 0;
                samplerDesc.MipLodBias = TextureSettings.MipBias;

                // As in ActivateTexture, a new sampler object is made on every bind.
                SamplerState sampler = new SamplerState(deviceContext.Device, samplerDesc);

                deviceContext.ImmediateContext.ComputeShader.SetSampler(samplerunit, sampler);
            }

            if (textureunit != -1)
            {
                deviceContext.ImmediateContext.ComputeShader.SetShaderResource(textureunit, shaderView);
            }
        }

        /// <summary>
        /// Only renderTarget is checked; the build creates the views together with it, so its
        /// presence stands for a built target.
        /// </summary>
        public bool HasDirectXTexture()
        {
            if (renderTarget == null)
                return false;

            return true;
        }

        /// <summary>
        /// Creates the texture and views for the shape recorded by the last Initialize call, and
        /// does nothing if a texture already exists. For Uninitialized no case matches, so nothing
        /// is created and HasDirectXTexture stays false.
        /// </summary>
        public void BuildDirectXTexture(IDeviceContext deviceContext)
        {
            if (HasDirectXTexture())
            {
                return;
            }

            SampleDescription sampleDescription;
            Texture2DDescription textureDescription;
            DepthStencilViewDescription viewDescription;

            switch (renderTargetType)
            {
                // 2D depth buffer with one mip and one slice; its sample count is derived from
                // multisampleLevel.
                case RenderTargetType.DepthTarget:

                    sampleDescription = D3DHelpers.DetermineMultisampleSettingsFromMultisampleLevel(deviceContext, multisampleLevel);

                    textureDescription = new Texture2DDescription
                    {
                        ArraySize = 1,
                        BindFlags = BindFlags.DepthStencil,
                        CpuAccessFlags = CpuAccessFlags.None,
                        Format = format,
                        Height = resolution.y,
                        Width = resolution.x,
                        MipLevels = 1,
                        OptionFlags = ResourceOptionFlags.None,
                        SampleDescription = sampleDescription,
                        Usage = ResourceUsage.Default
                    };

                    // A typeless depth format lets the same memory be written through a typed
                    // depth view and read through a typed shader view, so only this format also
                    // gets the ShaderResource bind flag.
                    if (format == Format.R24G8_Typeless)
                    {
                        textureDescription.BindFlags |= BindFlags.ShaderResource;
                    }

                    renderTarget = new Texture2D(deviceContext.Device, textureDescription);

                    ConsoleOutput.Debug("Created Depth Target: " + resolution + ", " + format);
                    
					VramTracker.AddBaseTexture(renderTarget, description);

                    // The view format starts as the texture format, which fits typed depth
                    // formats. For the typeless case it is replaced below by D24_UNorm_S8_UInt,
                    // because a depth-stencil view needs a typed format.
                    viewDescription = new DepthStencilViewDescription
                    {
                        Format = renderTarget.Description.Format,
                        Dimension = (multisampleLevel == 0) ? DepthStencilViewDimension.Texture2D : DepthStencilViewDimension.Texture2DMultisampled,
                        Flags = DepthStencilViewFlags.None
                    };
                    if (format == Format.R24G8_Typeless)
                    {
                        viewDescription.Format = Format.D24_UNorm_S8_UInt;
                    }

                    viewDescription.Texture2DArray.MipSlice = 0;
                    viewDescription.Texture2DArray.FirstArraySlice = 0;
                    viewDescription.Texture2DArray.ArraySize = 1;

                    depthStencilView = new DepthStencilView(deviceContext.Device, renderTarget, viewDescription);

                    // Shader reads see the 24 depth bits as unorm and ignore the stencil bits.
                    if (format == Format.R24G8_Typeless)
                    {
                        ShaderResourceViewDescription srvDesc = new ShaderResourceViewDescription
                        {
                            Format = Format.R24_UNorm_X8_Typeless,
                            Dimension = (multisampleLevel == 0) ? ShaderResourceViewDimension.Texture2D : ShaderResourceViewDimension.Texture2DMultisampled,
                        };
                        srvDesc.Texture2DArray.ArraySize = 1;
                        srvDesc.Texture2DArray.FirstArraySlice = 0;
                        srvDesc.Texture2D.MipLevels = 1;

                        shaderView = new ShaderResourceView(deviceContext.Device, renderTarget, srvDesc);
                    }

                    renderTargetHasBeenWrittenCount = 0;
                    break;
                // 2D color. A level of zero or below builds one single-sample texture that is both
                // drawn into and sampled. A positive level builds two textures in the else branch.
                case RenderTargetType.RenderTarget:

                    if (multisampleLevel <= 0)
                    {
                        // The level is passed as given, which on this path is zero or negative.
                        sampleDescription = D3DHelpers.DetermineMultisampleSettingsFromMultisampleLevel(deviceContext, multisampleLevel);

                        textureDescription = new Texture2DDescription
                        {
                            ArraySize = 1,
                            BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
                            CpuAccessFlags = CpuAccessFlags.None,
                            Format = format,
                            Height = resolution.y,
                            Width = resolution.x,
                            MipLevels = (useMipmaps) ? BasicMath.CalcMipLevels(resolution) : 1,
                            OptionFlags = (useMipmaps) ? ResourceOptionFlags.GenerateMipMaps : ResourceOptionFlags.None,
                            SampleDescription = sampleDescription,
                            Usage = ResourceUsage.Default
                        };

                        // Unordered access is offered only on this single-sample path; the
                        // multisampled branch never adds the flag.
                        if (allowUnorderedAccessView)
                            textureDescription.BindFlags |= BindFlags.UnorderedAccess;

                        renderTarget = new Texture2D(deviceContext.Device, textureDescription);

                        ConsoleOutput.Debug("Created Render Target: " + resolution + ", " + format);

                        VramTracker.AddBaseTexture(renderTarget, description);

                        renderTargetView = new RenderTargetView(deviceContext.Device, renderTarget);

                        // Clears only the freshly made texture. Later rebuilds clear again,
                        // because doClearOnInit stays set.
                        if (doClearOnInit)
                        {
                            deviceContext.ImmediateContext.ClearRenderTargetView(renderTargetView, new RawColor4Factory(
                                (float)initClearColor.R, (float)initClearColor.G, (float)initClearColor.B,
                                (float)initClearColor.A));
                        }

                        renderTargetHasBeenWrittenCount = 0;
                    }
                    else
                    {
                        // Multisampled path: first the multisampled surface, bound only as a
                        // render target because it is drawn into but not sampled.
                        sampleDescription = D3DHelpers.DetermineMultisampleSettingsFromMultisampleLevel(deviceContext, multisampleLevel);

                        textureDescription = new Texture2DDescription
                        {
                            ArraySize = 1,
                            BindFlags = BindFlags.RenderTarget,
                            CpuAccessFlags = CpuAccessFlags.None,
                            Format = format,
                            Height = resolution.y,
                            Width = resolution.x,
                            MipLevels = 1,
                            OptionFlags = ResourceOptionFlags.None,
                            SampleDescription = sampleDescription,
                            Usage = ResourceUsage.Default
                        };

                        antialiasedRenderTarget = new Texture2D(deviceContext.Device, textureDescription);


                        // Both textures of this branch are registered with VramTracker under the
                        // same description, and DisposeDirectXTexture removes both.
                        VramTracker.AddBaseTexture(antialiasedRenderTarget, description);


                        antialiasedRenderTargetView = new RenderTargetView(deviceContext.Device, antialiasedRenderTarget);

                        // Next comes the single-sample texture of the same size and format, which
                        // shaders sample and which may carry mipmaps. It gets level 0 sampling
                        // whatever multisampleLevel is.
                        textureDescription = new Texture2DDescription
                        {
                            ArraySize = 1,
                            BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
                            CpuAccessFlags = CpuAccessFlags.None,
                            Format = format,
                            Height = resolution.y,
                            Width = resolution.x,
                            MipLevels = (useMipmaps) ? BasicMath.CalcMipLevels(resolution) : 1,
                            OptionFlags = (useMipmaps) ? ResourceOptionFlags.GenerateMipMaps : ResourceOptionFlags.None,
                            SampleDescription = D3DHelpers.DetermineMultisampleSettingsFromMultisampleLevel(deviceContext, 0),
                            Usage = ResourceUsage.Default
                        };

                        renderTarget = new Texture2D(deviceContext.Device, textureDescription);

                        renderTargetView = new RenderTargetView(deviceContext.Device, renderTarget);

                        // The clear goes to the single-sample texture only; the multisampled
                        // surface is not cleared here.
                        if (doClearOnInit)
                        {
                            deviceContext.ImmediateContext.ClearRenderTargetView(renderTargetView, new RawColor4Factory(
                                (float)initClearColor.R, (float)initClearColor.G, (float)initClearColor.B,
                                (float)initClearColor.A));
                        }

                        ConsoleOutput.Debug("Created Render Target: " + resolution + ", " + format);


                        VramTracker.AddBaseTexture(renderTarget, description);

                    }
                    renderTargetHasBeenWrittenCount = 0;
                    break;
                // Cube color: six array slices flagged TextureCube and always single-sampled; the
                // mip generation flag is added only when mipmaps were requested.
                case RenderTargetType.CubeTarget:

                    sampleDescription = D3DHelpers.DetermineMultisampleSettingsFromMultisampleLevel(deviceContext, 0);

                    textureDescription = new Texture2DDescription
                    {
                        ArraySize = 6,
                        BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
                        CpuAccessFlags = CpuAccessFlags.None,
                        Format = format,
                        Height = resolution.y,
                        Width = resolution.x,
                        MipLevels = (useMipmaps) ? BasicMath.CalcMipLevels(resolution) : 1,
                        OptionFlags = (useMipmaps) ? ResourceOptionFlags.GenerateMipMaps | ResourceOptionFlags.TextureCube : ResourceOptionFlags.TextureCube,
                        SampleDescription = sampleDescription,
                        Usage = ResourceUsage.Default
                    };

                    if (allowUnorderedAccessView)
                        textureDescription.BindFlags |= BindFlags.UnorderedAccess;

                    renderTarget = new Texture2D(deviceContext.Device, textureDescription);


                    // Each face view targets mip 0 of its own slice, so drawing through one face
                    // view leaves the other faces untouched.
                    cubeFaceViews[0] = GenerateCubeFaceRenderTargetView(deviceContext, CubeMapFaceEnum.PositiveX);
                    cubeFaceViews[1] = GenerateCubeFaceRenderTargetView(deviceContext, CubeMapFaceEnum.NegativeX);
                    cubeFaceViews[2] = GenerateCubeFaceRenderTargetView(deviceContext, CubeMapFaceEnum.PositiveY);
                    cubeFaceViews[3] = GenerateCubeFaceRenderTargetView(deviceContext, CubeMapFaceEnum.NegativeY);
                    cubeFaceViews[4] = GenerateCubeFaceRenderTargetView(deviceContext, CubeMapFaceEnum.PositiveZ);
                    cubeFaceViews[5] = GenerateCubeFaceRenderTargetView(deviceContext, CubeMapFaceEnum.NegativeZ);

                    ConsoleOutput.Debug("Created Cube Target: " + resolution + ", " + format);


                    VramTracker.AddBaseTexture(renderTarget, description);



                    renderTargetHasBeenWrittenCount = 0;
                    break;
                // Cube depth: six slices with the depth-stencil bind only, so no render target or
                // shader view is made here.
                case RenderTargetType.CubeDepthTarget:

                    sampleDescription = D3DHelpers.DetermineMultisampleSettingsFromMultisampleLevel(deviceContext, 0);

                    textureDescription = new Texture2DDescription
                    {
                        ArraySize = 6,
                        BindFlags = BindFlags.DepthStencil,
                        CpuAccessFlags = CpuAccessFlags.None,
                        Format = format,
                        Height = resolution.y,
                        Width = resolution.x,
                        MipLevels = (useMipmaps) ? BasicMath.CalcMipLevels(resolution) : 1,
                        OptionFlags = ResourceOptionFlags.TextureCube,
                        SampleDescription = sampleDescription,
                        Usage = ResourceUsage.Default
                    };

                    renderTarget = new Texture2D(deviceContext.Device, textureDescription);


                    // One depth-stencil view per face at mip 0, indexed the same way as the color
                    // face views.
                    cubeFaceDepthViews[0] = GenerateCubeFaceDepthStencilView(deviceContext, CubeMapFaceEnum.PositiveX);
                    cubeFaceDepthViews[1] = GenerateCubeFaceDepthStencilView(deviceContext, CubeMapFaceEnum.NegativeX);
                    cubeFaceDepthViews[2] = GenerateCubeFaceDepthStencilView(deviceContext, CubeMapFaceEnum.PositiveY);
                    cubeFaceDepthViews[3] = GenerateCubeFaceDepthStencilView(deviceContext, CubeMapFaceEnum.NegativeY);
                    cubeFaceDepthViews[4] = GenerateCubeFaceDepthStencilView(deviceContext, CubeMapFaceEnum.PositiveZ);
                    cubeFaceDepthViews[5] = GenerateCubeFaceDepthStencilView(deviceContext, CubeMapFaceEnum.NegativeZ);

                    ConsoleOutput.Debug("Created Cube Depth Target: " + resolution + ", " + format);

                    VramTracker.AddBaseTexture(renderTarget, description);


                    renderTargetHasBeenWrittenCount = 0;
                    break;
            }
        }

        /// <summary>
        /// Releases textures, then views. Each reference is nulled so HasDirectXTexture turns false
        /// and a later build recreates everything with the current settings. Views returned by
        /// GetCubeUnorderedAccessView are not stored here and stay with the caller.
        /// </summary>
        public void DisposeDirectXTexture()
        {
            if (renderTarget != null)
            {
                // Removed from VramTracker before disposal, matching the AddBaseTexture call in
                // each build branch.
                VramTracker.RemoveBaseTexture(renderTarget, description);
                renderTarget.Dispose();
            }
            if (antialiasedRenderTarget != null)
            {
                VramTracker.RemoveBaseTexture(antialiasedRenderTarget, description);
                antialiasedRenderTarget.Dispose();
            }
            if (renderTargetView != null)
            {
                renderTargetView.Dispose();
                renderTargetView = null;
            }
            if (depthStencilView != null)
            {
                depthStencilView.Dispose();
                depthStencilView = null;
            }
            if (antialiasedRenderTargetView != null)
            {
                antialiasedRenderTargetView.Dispose();
                antialiasedRenderTargetView = null;
            }
            if (shaderView != null)
            {
                shaderView.Dispose();
                shaderView = null;
            }
            if (unorderedAccessView != null)
            {
                unorderedAccessView.Dispose();
                unorderedAccessView = null;
            }
            if (cubeArrayView != null)
            {
                cubeArrayView.Dispose();
                cubeArrayView = null;
            }
            // Both face arrays are walked together; depending on the shape, at most one of them
            // holds views.
            for (int i = 0; i < 6; i++)
            {
                if (cubeFaceViews[i] != null)
                {
                    cubeFaceViews[i].Dispose();
                    cubeFaceViews[i] = null;
                }
                if (cubeFaceDepthViews[i] != null)
                {
                    cubeFaceDepthViews[i].Dispose();
                    cubeFaceDepthViews[i] = null;
                }
            }
            // The texture references are nulled last, after their views were released.
            renderTarget = null;
            antialiasedRenderTarget = null;
        }

        /// <summary>
        /// Reports whether an Initialize method has run, not whether a texture is built.
        /// </summary>
        public override string ToString()
        {
            if (!IsInitialized())
                return "Render Target (Uninitialized)";
            
            return "Render Target (" + Resolution + ")(" + description + ")";
        }

        /// <summary>
        /// Direct3D fills the lower mips from mip 0 through the shader view, which works only when
        /// the texture was built with mipmaps and so carries the GenerateMipMaps flag. For a
        /// multisampled 2D target this acts on the single-sample texture, so its mip 0 must already
        /// hold the resolved image.
        /// </summary>
        public void Build2DMipMaps(IDeviceContext deviceContext)
        {
            if (shaderView == null)
                shaderView = new ShaderResourceView(deviceContext.Device, renderTarget);

            deviceContext.ImmediateContext.GenerateMips(shaderView);
        }

        /// <summary>
        /// Same call as Build2DMipMaps; the view made without a description covers the whole
        /// resource, so every face gets its mips.
        /// </summary>
        public void BuildCubeMipMaps(IDeviceContext deviceContext)
        {
            if (shaderView == null)
                shaderView = new ShaderResourceView(deviceContext.Device, renderTarget);

            deviceContext.ImmediateContext.GenerateMips(shaderView);
        }

        /// <summary>
        /// Cube color targets need six writes, one per face, and every other shape needs one.
        /// Example: after five RenderTargetWrittenTo calls a cube target is not yet written, and
        /// the sixth makes it so.
        /// </summary>
        public bool IsWrittenRenderTarget()
        {
            if (IsCubeTarget())
            {
                return (renderTargetHasBeenWrittenCount >= 6);
            }
            return (renderTargetHasBeenWrittenCount >= 1);
        }
        /// <summary>
        /// Call once per finished draw into the target, or once per face for a cube; the cap at 6
        /// keeps the count bounded.
        /// </summary>
        public void RenderTargetWrittenTo()
        {
            if (renderTargetHasBeenWrittenCount < 6)
                renderTargetHasBeenWrittenCount++;
        }


        /// <summary>
        /// Returns the surface that drawing lands in: the multisampled texture when one exists,
        /// otherwise the single texture.
        /// </summary>
        public Texture2D GetUnderlyingResource()
        {
            if (antialiasedRenderTarget != null)
            {
                return antialiasedRenderTarget;
            }
            return renderTarget;
        }

        /// <summary>
        /// Null unless the 2D target was built multisampled.
        /// </summary>
        public Texture2D GetAntialiasedTexture()
        {
            return antialiasedRenderTarget;
        }

        /// <summary>
        /// The texture shaders sample. For a multisampled target its content comes only from the
        /// copy out of the multisampled surface.
        /// </summary>
        public Texture2D GetTexture()
        {
            return renderTarget;
        }

        /// <summary>
        /// Null for depth and cube shapes. For a multisampled 2D target this view writes the
        /// single-sample texture, not the multisampled one.
        /// </summary>
        public RenderTargetView RenderTargetView => renderTargetView;
        /// <summary>
        /// Set only for a 2D depth target.
        /// </summary>
        public DepthStencilView DepthStencilView => depthStencilView;
        public RenderTargetView AntialiasedRenderTargetView => antialiasedRenderTargetView;

        /// <summary>
        /// Created once and cached. It stays null for cube targets and needs the UnorderedAccess
        /// bind flag from build time.
        /// </summary>
        public UnorderedAccessView GetUnorderedAccessView(IDeviceContext deviceContext)
        {
            if (unorderedAccessView == null)
            {
                GenerateUnorderedAccessView(deviceContext);
            }
            return unorderedAccessView;
        }

        /// <summary>
        /// Builds a new view on every call and does not keep it, so the caller owns and disposes
        /// it; returns null for anything but a cube color target.
        /// </summary>
        public UnorderedAccessView GetCubeUnorderedAccessView(IDeviceContext deviceContext, uint mipslice)
        {
            return GenerateCubeUnorderedAccessView(deviceContext, mipslice);
        }

        /// <summary>
        /// Holds a view only for a built cube color target, otherwise null; a cast value outside 0
        /// to 5 makes the array lookup throw.
        /// </summary>
        public RenderTargetView GetCubeMapFaceRenderTargetView(CubeMapFaceEnum e)
        {
            return cubeFaceViews[(int)e];
        }

        public DepthStencilView GetCubeMapFaceDepthStencilView(CubeMapFaceEnum e)
        {
            return cubeFaceDepthViews[(int)e];
        }


        /// <summary>
        /// Called during the cube build after renderTarget exists, since the view format is read
        /// from the texture.
        /// </summary>
        private RenderTargetView GenerateCubeFaceRenderTargetView(IDeviceContext deviceContext, CubeMapFaceEnum cubeFace)
        {
            RenderTargetViewDescription viewDescription = new RenderTargetViewDescription
            {
                Format = renderTarget.Description.Format,
                Dimension = RenderTargetViewDimension.Texture2DArray,
            };
            viewDescription.Texture2DArray.MipSlice = 0;
            viewDescription.Texture2DArray.FirstArraySlice = (int)cubeFace;
            viewDescription.Texture2DArray.ArraySize = 1;

            RenderTargetView view = new RenderTargetView(deviceContext.Device, renderTarget, viewDescription);


            return view;
        }

        private DepthStencilView GenerateCubeFaceDepthStencilView(IDeviceContext deviceContext, CubeMapFaceEnum targetCubeMapFace)
        {
            DepthStencilViewDescription viewDescription = new DepthStencilViewDescription
            {
                Format = renderTarget.Description.Format,
                Dimension = DepthStencilViewDimension.Texture2DArray,
            };
            viewDescription.Texture2DArray.MipSlice = 0;
            viewDescription.Texture2DArray.FirstArraySlice = (int)targetCubeMapFace;
            viewDescription.Texture2DArray.ArraySize = 1;

            DepthStencilView view = new DepthStencilView(deviceContext.Device, renderTarget, viewDescription);


            return view;
        }

        /// <summary>
        /// Only non-cube targets get a view here, covering mip 0 of the texture in the recorded
        /// format; for cube targets the field stays null.
        /// </summary>
        private void GenerateUnorderedAccessView(IDeviceContext deviceContext)
        {
            UnorderedAccessViewDescription viewDescription = new UnorderedAccessViewDescription();

            if (!IsCubeTarget())
            {
                viewDescription.Format = format;
                viewDescription.Dimension = UnorderedAccessViewDimension.Texture2D;
                viewDescription.Buffer.FirstElement = 0;
                viewDescription.Buffer.ElementCount = 1;
                viewDescription.Buffer.Flags = UnorderedAccessViewBufferFlags.None;
                viewDescription.Texture2DArray.FirstArraySlice = 0;
                viewDescription.Texture2DArray.ArraySize = 1;
                viewDescription.Texture3D.MipSlice = 0;
                viewDescription.Texture3D.FirstWSlice = 0;
                viewDescription.Texture3D.WSize = 1;


                unorderedAccessView = new UnorderedAccessView(deviceContext.Device, renderTarget, viewDescription);
            }
        }

        /// <summary>
        /// The local shadows the field, so this view is never cached. It spans every array slice of
        /// the texture (six for a cube) at the chosen mip level.
        /// </summary>
        private UnorderedAccessView GenerateCubeUnorderedAccessView(IDeviceContext deviceContext, uint mipslice)
        {
            UnorderedAccessView unorderedAccessView = null;
            UnorderedAccessViewDescription viewDescription = new UnorderedAccessViewDescription();

            if (IsCubeTarget())
            {
                viewDescription.Format = renderTarget.Description.Format;
                viewDescription.Dimension = UnorderedAccessViewDimension.Texture2DArray;
                viewDescription.Buffer.Flags = UnorderedAccessViewBufferFlags.None;
                viewDescription.Texture2DArray.MipSlice = (int)mipslice;
                viewDescription.Texture2DArray.FirstArraySlice = 0;
                viewDescription.Texture2DArray.ArraySize = renderTarget.Description.ArraySize;
                unorderedAccessView = new UnorderedAccessView(deviceContext.Device, renderTarget, viewDescription);
            }


            return unorderedAccessView;
        }

        /// <summary>
        /// Cached after the first creation; stays null for anything but a cube color target.
        /// </summary>
        public ShaderResourceView GetCubeMapArrayRenderTargetView(IDeviceContext deviceContext)
        {
            if (cubeArrayView == null)
            {
                GenerateCubeArrayAccessView(deviceContext);
            }
            return cubeArrayView;
        }

        /// <summary>
        /// Views all six faces as a plain 2D array instead of a cube, limited to the top mip level,
        /// so shaders address faces by slice index.
        /// </summary>
        private void GenerateCubeArrayAccessView(IDeviceContext deviceContext)
        {
            if (IsCubeTarget())
            {
                ShaderResourceViewDescription viewDescription = new ShaderResourceViewDescription
                {
                    Format = format,
                    Dimension = SharpDX.Direct3D.ShaderResourceViewDimension.Texture2DArray,
                };
                viewDescription.Buffer.FirstElement = 0;
                viewDescription.Buffer.ElementCount = 1;
                viewDescription.Texture2DArray.ArraySize = 6;
                viewDescription.Texture2DArray.FirstArraySlice = 0;
                viewDescription.Texture2DArray.MipLevels = 1;
                viewDescription.Texture2DArray.MostDetailedMip = 0;
                viewDescription.BufferEx.Flags = ShaderResourceViewExtendedBufferFlags.None;



                cubeArrayView = new ShaderResourceView(deviceContext.Device, renderTarget, viewDescription);
            }
        }

        /// <summary>
        /// Non-null only for a multisampled 2D color target, where it is the single-sample texture
        /// that the multisampled surface must be resolved into.
        /// </summary>
        public Texture2D GetRenderTargetPostCopySurface()
        {
            if(antialiasedRenderTarget != null)
            {
                return renderTarget;
            }
            
            return null;
        }

        /// <summary>
        /// True for a 2D color or 2D depth target with a positive level; the build never
        /// multisamples cube shapes. A multisampled depth target has no second texture, so
        /// GetRenderTargetPostCopySurface returns null for it.
        /// </summary>
        public bool RequiresPostCopyToResolveAntialiasing()
        {
            return (renderTargetType == RenderTargetType.RenderTarget || 
                renderTargetType == RenderTargetType.DepthTarget) && multisampleLevel > 0;
        }

        public bool IsDepthTarget()
        {
            return (renderTargetType == RenderTargetType.DepthTarget);
        }

        public bool Is2DTarget()
        {
            return (renderTargetType == RenderTargetType.RenderTarget);
        }

        /// <summary>
        /// Only the cube color shape counts here. Cube depth answers IsCubeDepthTarget instead and
        /// so needs a single write in IsWrittenRenderTarget.
        /// </summary>
        public bool IsCubeTarget()
        {
            return (renderTargetType == RenderTargetType.CubeTarget);
        }

        public bool IsCubeDepthTarget()
        {
            return (renderTargetType == RenderTargetType.CubeDepthTarget);
        }

        public string Description => description;
        /// <summary>
        /// The multisample level last given to InitializeRenderTarget or InitializeDepthTarget; the
        /// cube initializers leave it at its previous value.
        /// </summary>
        public int AntialiasingLevel => multisampleLevel;
    }
}
