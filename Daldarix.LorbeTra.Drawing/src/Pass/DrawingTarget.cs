/*
 * Chooses the surface a drawing pass renders into and binds it on the immediate context. The
 * surface can be the frame's swap-chain backbuffer, a D3DImage, an offscreen or temporary texture,
 * a caller-provided texture, or one face of a cube map. Callers first configure it with a
 * SetRenderTarget variant or leave the backbuffer default. ResolveRenderTarget then fills
 * backbuffer targets from the frame context's FrameTarget. StartWorld builds the active views,
 * binds them, sets the viewport and clears. EndWorld then resets the device context state. Most
 * surfaces come from the frame's DrawTargetManager; only the backbuffer view that StartWorld
 * creates itself is owned and disposed here.
 */
namespace Daldarix.LorbeTra.Drawing.Pass
{
    #region Using Directives

    using System;
    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Graphics.Framework;
    using Daldarix.Common.Graphics.Interfaces.Draw;
    using Daldarix.LorbeTra.Drawing.Base;
    using Daldarix.LorbeTra.Drawing.Interfaces;
    using Daldarix.LorbeTra.Drawing.Low;
    using SharpDX;
    using SharpDX.Direct3D;
    using SharpDX.Direct3D11;
    using SharpDX.DXGI;
    using Color4 = Daldarix.Common.Base.Types.Color4;
    using Format = SharpDX.DXGI.Format;
    using Rect = System.Windows.Rect;

    #endregion

    [System.Reflection.Obfuscation(Exclude = true)]
    public class DrawingTarget : Interfaces.IDrawingTarget, IDisposable
    {
        /// <summary>
        /// One logger is shared by all instances; StartWorld uses it to record SharpDX errors from
        /// binding targets before rethrowing them.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(DrawingTarget));

        private readonly IDrawingPass drawingPass;

        /// <summary>
        /// targetType decides which of the fields below StartWorld, TargetFormat and
        /// TargetResolution read. With the TargetBackbuffer default, ResolveRenderTarget supplies
        /// the surfaces from the frame context.
        /// </summary>
        private TargetSurfaces targetType = TargetSurfaces.TargetBackbuffer;
        private RenderTarget targetTexWrapper;
        /// <summary>
        /// Size and format recorded by SetTemporaryRenderTarget, so the getters can answer without
        /// asking the wrapper; the format is also the fallback for a backbuffer that has no swap
        /// chain.
        /// </summary>
        private Int2 temporaryTargetSize = new Int2(1, 1);
        private Format temporaryTargetFormat = Format.B8G8R8A8_UNorm;
        private RenderTarget targetDepthWrapper;
        /// <summary>
        /// postTargetCopy is set at most once through SetPostDrawTargetCopyTarget.
        /// postTargetCopySurface is assigned only on the antialiased D3DImage path of StartWorld.
        /// </summary>
        private RenderTarget postTargetCopy;
        private Texture2D postTargetCopySurface;

        private bool enableClearColor = true;
        private bool enableClearDepth = true;

        /// <summary>
        /// ownsActiveTarget is true only while activeTarget and activeTargetTexture were created by
        /// StartWorld from a swap chain. They are disposed at the next StartWorld or in Dispose.
        /// Views taken from wrappers or D3DImage entries are never disposed here.
        /// </summary>
        private Texture2D activeTargetTexture;
        private RenderTargetView activeTarget;
        private DepthStencilView activeDepth;
        private bool ownsActiveTarget = false;
        private Color4 clearColor = new Color4((byte)0, (byte)0, (byte)0, (byte)0);
        private SwapChainEntry targetSwapChain = null;
        private D3DImageEntry targetd3dImage = null;
        /// <summary>
        /// Starts as the frame viewport. Each Set*RenderTarget call replaces it with the full
        /// target size, unless SetRenderTargetViewport has set viewportOverridden.
        /// </summary>
        private Rect targetViewport = new Rect(0, 0, 1, 1);
        private bool postDrawBuildMipMaps;
        private CubeMapFaceEnum targetCubeMapFace;
        /// <summary>
        /// Only SetRenderTargetViewport sets this, and nothing in this class clears it, so one
        /// explicit viewport stays in force for later target changes.
        /// </summary>
        private bool viewportOverridden = false;

        /// <summary>
        /// The dump flags are only stored here and passed on by CopyTargetFrom; this class does not
        /// act on them itself.
        /// </summary>
        private bool dumpToBitmap = false;
        private bool dumpToBitmapImage = false;
        private bool dumpToMemoryStream = false;
        private bool dumpToHDRMemoryStream = false;
        private bool dropAlphaFromBitmapDump = false;

        public RenderTarget TargetTexture
        {
            get
            {
                return this.targetTexWrapper;
            }
        }

        public RenderTarget DepthTexture
        {
            get
            {
                return this.targetDepthWrapper;
            }
        }

        public SwapChainEntry TargetSwapChain
        {
            get
            {
                return this.targetSwapChain;
            }
        }

        public D3DImageEntry TargetD3DImage
        {
            get
            {
                return this.targetd3dImage;
            }
        }

        public TargetSurfaces TargetType
        {
            get
            {
                return this.targetType;
            }
            set
            {
                this.targetType = value;
            }
        }

        public Format TargetFormat
        {
            get
            {
                // Backbuffer targets report the swap chain's mode format when there is one.
                // D3DImage and control-less frames fall back to temporaryTargetFormat. None and
                // UseTemporaryForBitmap report R8G8B8A8_UNorm.
                switch (this.targetType)
                {
                    case TargetSurfaces.UseBackbuffer:
                    case TargetSurfaces.TargetBackbuffer:
                        if (this.targetSwapChain != null && this.targetSwapChain.SwapChain != null)
                        {
                            return this.targetSwapChain.SwapChain.Description.ModeDescription.Format;
                        }
                        else
                        {
                            return this.temporaryTargetFormat;
                        }
                    case TargetSurfaces.UseProvided:
                    case TargetSurfaces.UseProvidedCube:
                        return this.targetTexWrapper.Format;
                    case TargetSurfaces.UseTemporary:
                        return this.temporaryTargetFormat;
                    default:
                        return SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                }
            }
        }

        public Int2 TargetResolution
        {
            get
            {
                switch (this.targetType)
                {
                    case TargetSurfaces.UseBackbuffer:
                    case TargetSurfaces.TargetBackbuffer:
                        // For backbuffers the size is looked up in this order: swap chain, then
                        // D3DImage, then the draw control's pixel size, and finally the frame
                        // viewport with its width and height truncated to int.
                        if (this.targetSwapChain != null)
                        {
                            return this.targetSwapChain.Resolution;
                        }
                        else if (this.targetd3dImage != null)
                        {
                            return this.targetd3dImage.Resolution;
                        }
                        else if (this.drawingPass.FrameContext.DrawControl != null)
                        {
                            return this.drawingPass.FrameContext.DrawControl.PixelResolution;
                        }
                        else
                        {
                            return new Int2((int)this.drawingPass.FrameContext.Viewport.Width, (int)this.drawingPass.FrameContext.Viewport.Height);
                        }
                    case TargetSurfaces.UseProvided:
                    case TargetSurfaces.UseProvidedCube:
                        return this.targetTexWrapper.Resolution;
                    case TargetSurfaces.UseTemporary:
                        return this.temporaryTargetSize;
                    default:
                        return new Int2(1, 1);
                }
            }
        }

        public bool EnableClearColor
        {
            get
            {
                return this.enableClearColor;
            }
            set
            {
                this.enableClearColor = value;
            }
        }

        public bool EnableClearDepth
        {
            get
            {
                return this.enableClearDepth;
            }
            set
            {
                this.enableClearDepth = value;
            }
        }

        public Color4 ClearColor
        {
            get
            {
                return this.clearColor;
            }
            set
            {
                this.clearColor = value;
            }
        }

        public bool DumpToBitMap
        {
            get
            {
                return this.dumpToBitmap;
            }
            set
            {
                this.dumpToBitmap = value;
            }
        }

        public bool DumpToBitmapImage
        {
            get
            {
                return this.dumpToBitmapImage;
            }
            set
            {
                this.dumpToBitmapImage = value;
            }
        }

        public bool DumpToImage { get; set; }

        public bool DumpToMemoryStream
        {
            get
            {
                return this.dumpToMemoryStream;
            }
            set
            {
                this.dumpToMemoryStream = value;
            }
        }

        public bool DumpToHDRMemoryStream
        {
            get
            {
                return this.dumpToHDRMemoryStream;
            }
            set
            {
                this.dumpToHDRMemoryStream = value;
            }
        }

        public Float4 TargetSpread
        {
            get
            {
                // Gives half-texel and full-texel sizes in texture coordinates. At 800x600 this is
                // (0.000625, 0.000833, 0.00125, 0.001667). A zero dimension gives float infinity
                // rather than an exception. Each component re-evaluates TargetResolution.
                return new Float4(0.5f / this.TargetResolution.x, 0.5f / this.TargetResolution.y, 1f / this.TargetResolution.x, 1f / this.TargetResolution.y);
            }
        }

        public bool PostDrawBuildMipMaps
        {
            get
            {
                return postDrawBuildMipMaps;
            }
            set
            {
                postDrawBuildMipMaps = value;
            }
        }

        public RenderTarget PostDrawCopyTarget
        {
            get
            {
                return postTargetCopy;
            }
        }

        public Texture2D PostDrawCopySurface
        {
            get
            {
                return postTargetCopySurface;
            }
        }

        public Int2 ViewportSize
        {
            get
            {
                return new Int2((int)this.targetViewport.Width, (int)this.targetViewport.Height);
            }
            // Changes only width and height and keeps X and Y. Because Rect is a struct held in a
            // field, the assignments modify it in place. The setter does not set
            // viewportOverridden, so a later Set*RenderTarget call replaces this size.
            set
            {
                this.targetViewport.Width = value.x;
                this.targetViewport.Height = value.y;
            }
        }

        public bool TargetIsFramebuffer
        {
            get
            {
                return this.targetType == TargetSurfaces.TargetBackbuffer || this.targetType == TargetSurfaces.UseBackbuffer;
            }
        }

        public RenderTargetView ActivatedTargetSurface
        {
            get
            {
                return this.activeTarget;
            }
        }

        public Texture2D ActivatedTargetTexture
        {
            get
            {
                return this.activeTargetTexture;
            }
        }

        public DepthStencilView ActivatedDepthSurface
        {
            get
            {
                return this.activeDepth;
            }
        }

        /// <summary>
        /// Returns the same value as ClearColor, without a setter.
        /// </summary>
        public Color4 BackgroundColor
        {
            get
            {
                return this.clearColor;
            }
        }

        public bool DropAlphaFromBitmapDump
        {
            get
            {
                return this.dropAlphaFromBitmapDump;
            }
            set
            {
                this.dropAlphaFromBitmapDump = value;
            }
        }

        /// <summary>
        /// drawingPass.FrameContext must already be available, because its Viewport is read here.
        /// </summary>
        public DrawingTarget(IDrawingPass drawingPass)
        {
            this.drawingPass = drawingPass;
            // start out using the frame viewport
            this.targetViewport = drawingPass.FrameContext.Viewport;
        }

        /// <summary>
        /// Switches to a caller-owned texture. With autogendepth, a pooled D24S8 depth target is
        /// requested at the texture's size and antialiasing level, so color and depth can be bound
        /// together. Without it, any earlier depth target is kept.
        /// </summary>
        public void SetRenderTarget(RenderTarget targettexture, bool autogendepth)
        {
            this.targetType = TargetSurfaces.UseProvided;
            this.targetTexWrapper = targettexture;
            if (autogendepth)
            {
                this.targetDepthWrapper = this.drawingPass.FrameContext.DrawTargetManager.GetTemporaryDepthTarget(targettexture.Resolution, SharpDX.DXGI.Format.D24_UNorm_S8_UInt, targettexture.AntialiasingLevel, this.drawingPass.DeviceContext);
            }
            if (!this.viewportOverridden)
            {
                this.targetViewport = new Rect(0, 0, targettexture.Resolution.x, targettexture.Resolution.y);
            }
        }

        /// <summary>
        /// Passing a null depthbuffer makes StartWorld bind color only and turn depth clearing off.
        /// </summary>
        public void SetRenderTarget(RenderTarget targettexture, RenderTarget depthbuffer)
        {
            this.targetType = TargetSurfaces.UseProvided;
            this.targetTexWrapper = targettexture;
            this.targetDepthWrapper = depthbuffer;
            if (!this.viewportOverridden)
            {
                this.targetViewport = new Rect(0, 0, targettexture.Resolution.x, targettexture.Resolution.y);
            }
        }

        /// <summary>
        /// Fetches both color and optional depth from the frame's temporary pool with the same size
        /// and multisample level.
        /// </summary>
        public void SetTemporaryRenderTarget(Int2 size, Format texformat, int multisamplelevel, bool autogendepth)
        {
            this.targetType = TargetSurfaces.UseTemporary;
            this.temporaryTargetSize = size;
            this.temporaryTargetFormat = texformat;
            this.targetTexWrapper = this.drawingPass.FrameContext.DrawTargetManager.GetTemporaryRenderTarget(size, texformat, multisamplelevel, this.drawingPass.DeviceContext);
            if (autogendepth)
            {
                this.targetDepthWrapper = this.drawingPass.FrameContext.DrawTargetManager.GetTemporaryDepthTarget(size, SharpDX.DXGI.Format.D24_UNorm_S8_UInt, multisamplelevel, this.drawingPass.DeviceContext);
            }
            if (!this.viewportOverridden)
            {
                this.targetViewport = new Rect(0, 0, size.x, size.y);
            }
        }

        public void SetCubeRenderTarget(RenderTarget targettexture, CubeMapFaceEnum face, bool autogendepth)
        {
            this.targetType = TargetSurfaces.UseProvidedCube;
            this.targetTexWrapper = targettexture;
            this.targetCubeMapFace = face;
            // On DX10.1-capable devices, one plain 2D depth target with sample level 0 serves
            // every face. Otherwise a cube depth target is requested, and StartWorld picks the
            // matching face view from it.
            if (autogendepth && this.drawingPass.DeviceContext.IsDX101Capable)
            {
                this.targetDepthWrapper = this.drawingPass.FrameContext.DrawTargetManager.GetTemporaryDepthTarget(targettexture.Resolution, SharpDX.DXGI.Format.D24_UNorm_S8_UInt, 0, this.drawingPass.DeviceContext);
            }
            else if (autogendepth)
            {
                this.targetDepthWrapper = this.drawingPass.FrameContext.DrawTargetManager.GetTemporaryDepthCubeTarget(targettexture.Resolution, SharpDX.DXGI.Format.D24_UNorm_S8_UInt, this.drawingPass.DeviceContext);
            }
            if (!this.viewportOverridden)
            {
                this.targetViewport = new Rect(0, 0, targettexture.Resolution.x, targettexture.Resolution.y);
            }
        }

        /// <summary>
        /// With None, StartWorld leaves activeTarget null, so nothing is bound or cleared.
        /// ResolveRenderTarget still fetches frame surfaces in this state, but targetType stays
        /// None.
        /// </summary>
        public void SetNoRenderTarget()
        {
            this.targetType = TargetSurfaces.None;
        }

        public void SetRenderTargetViewport(Int2 size)
        {
            this.SetRenderTargetViewport(new Rect(0, 0, size.x, size.y));
        }

        /// <summary>
        /// Marks the viewport as explicit, so later target setters keep it.
        /// </summary>
        public void SetRenderTargetViewport(Rect viewport)
        {
            this.targetViewport = viewport;
            this.viewportOverridden = true;
        }

        /// <summary>
        /// Anything that is not a DrawingTarget is ignored silently. Surfaces are shared by
        /// reference, not duplicated. The viewport, clear flags and clear color, active views and
        /// their ownership, postTargetCopySurface and dropAlphaFromBitmapDump are left as they are.
        /// </summary>
        public void CopyTargetFrom(Interfaces.IDrawingTarget itarget)
        {
            DrawingTarget target = itarget as DrawingTarget;
            if (target == null)
            {
                return;
            }

            this.targetType = target.targetType;
            this.targetTexWrapper = target.targetTexWrapper;
            this.targetCubeMapFace = target.targetCubeMapFace;
            this.temporaryTargetSize = target.temporaryTargetSize;
            this.temporaryTargetFormat = target.temporaryTargetFormat;
            this.targetSwapChain = target.targetSwapChain;
            this.targetd3dImage = target.targetd3dImage;
            this.targetDepthWrapper = target.targetDepthWrapper;
            this.postDrawBuildMipMaps = target.postDrawBuildMipMaps;
            this.postTargetCopy = target.postTargetCopy;
            this.dumpToBitmap = target.dumpToBitmap;
            this.dumpToBitmapImage = target.dumpToBitmapImage;
            this.DumpToImage = target.DumpToImage;
            this.dumpToMemoryStream = target.DumpToMemoryStream;
            this.dumpToHDRMemoryStream = target.dumpToHDRMemoryStream;
        }

        public void SetPostDrawTargetCopyTarget(RenderTarget tex)
        {
            // Only one copy target is allowed per object, and nothing in this class resets it. A
            // second call therefore throws, even when it passes the same texture.
            if (this.postTargetCopy != null)
            {
                throw new NotImplementedException("Cannot have multiple post-draw copies.");
            }
            this.postTargetCopy = tex;
        }

        public void ResolveRenderTarget()
        {
            // Only TargetBackbuffer and None are resolved. UseBackbuffer keeps whatever swap
            // chain, D3DImage or textures were set earlier, which this class does only here or in
            // CopyTargetFrom. FrameTarget values without a case leave the fields unchanged.
            if (this.targetType == TargetSurfaces.TargetBackbuffer || this.targetType == TargetSurfaces.None)
            {
                switch (this.drawingPass.FrameContext.FrameTarget)
                {
                    case FrameTargets.Control:
                    case FrameTargets.ControlWithoutPresent:
                        {
                            this.targetSwapChain = this.drawingPass.FrameContext.DrawTargetManager.FindSwapChain(this.drawingPass.FrameContext.DrawControl);
                            // The depth buffer for a control's swap chain takes the global
                            // antialiasing level rather than level 0.
                            this.targetDepthWrapper = this.drawingPass.FrameContext.DrawTargetManager.GetTemporaryDepthTarget(this.targetSwapChain.Resolution, SharpDX.DXGI.Format.D24_UNorm_S8_UInt, this.drawingPass.DeviceContext.GlobalDrawingSettings.AntialiasingLevel, this.drawingPass.DeviceContext);
                            break;
                        }
                    case FrameTargets.D3DImage:
                        {
                            this.targetd3dImage = this.drawingPass.FrameContext.DrawTargetManager.GetD3DImageTarget(this.drawingPass.FrameContext.D3DImage);
                            // The frame resolution is written onto the entry so that
                            // TargetResolution and the depth target requested next agree on size.
                            this.targetd3dImage.Resolution = this.drawingPass.FrameContext.Resolution;
                            this.targetDepthWrapper = this.drawingPass.FrameContext.DrawTargetManager.GetTemporaryDepthTarget(this.targetd3dImage.Resolution, SharpDX.DXGI.Format.D24_UNorm_S8_UInt, 0, this.drawingPass.DeviceContext);
                            break;
                        }
                    case FrameTargets.OffscreenBuffer:
                        {
                            this.targetTexWrapper = this.drawingPass.FrameContext.DrawTargetManager.GetTemporaryRenderTarget(this.drawingPass.FrameContext.Resolution, this.drawingPass.FrameContext.OffscreenSurfaceFormat, 0, this.drawingPass.DeviceContext);
                            this.targetDepthWrapper = this.drawingPass.FrameContext.DrawTargetManager.GetTemporaryDepthTarget(this.drawingPass.FrameContext.Resolution, SharpDX.DXGI.Format.D24_UNorm_S8_UInt, 0, this.drawingPass.DeviceContext);
                            break;
                        }
                    case FrameTargets.OffscreenHDRBuffer:
                        {
                            // HDR output is always R16G16B16A16_Float; OffscreenSurfaceFormat is
                            // ignored.
                            this.targetTexWrapper = this.drawingPass.FrameContext.DrawTargetManager.GetTemporaryRenderTarget(this.drawingPass.FrameContext.Resolution, Format.R16G16B16A16_Float, 0, this.drawingPass.DeviceContext);
                            this.targetDepthWrapper = this.drawingPass.FrameContext.DrawTargetManager.GetTemporaryDepthTarget(this.drawingPass.FrameContext.Resolution, SharpDX.DXGI.Format.D24_UNorm_S8_UInt, 0, this.drawingPass.DeviceContext);
                            break;
                        }
                    case FrameTargets.OffscreenAntialiasedBuffer:
                        {
                            // Color and depth both use FrameTargetAntialiasingLevel, so their
                            // sample settings match when bound together.
                            this.targetTexWrapper = this.drawingPass.FrameContext.DrawTargetManager.GetTemporaryRenderTarget(this.drawingPass.FrameContext.Resolution, this.drawingPass.FrameContext.OffscreenSurfaceFormat, this.drawingPass.FrameContext.FrameTargetAntialiasingLevel, this.drawingPass.DeviceContext);
                            this.targetDepthWrapper = this.drawingPass.FrameContext.DrawTargetManager.GetTemporaryDepthTarget(this.drawingPass.FrameContext.Resolution, SharpDX.DXGI.Format.D24_UNorm_S8_UInt, this.drawingPass.FrameContext.FrameTargetAntialiasingLevel, this.drawingPass.DeviceContext);
                            break;
                        }
                }
            }
        }

        public bool StartWorld()
        {
            // Releases the view and texture created by the previous call before new ones are
            // looked up. Every StartWorld therefore starts from null views.
            if (this.ownsActiveTarget)
            {
                this.activeTarget.Dispose();
                this.activeTargetTexture.Dispose();
                this.ownsActiveTarget = false;
            }
            this.activeTarget = null;
            this.activeTargetTexture = null;
            this.activeDepth = null;
            switch (this.targetType)
            {
                case TargetSurfaces.UseBackbuffer:
                case TargetSurfaces.TargetBackbuffer:
                    {
                        if (this.targetSwapChain != null && this.targetSwapChain.SwapChain != null)
                        {
                            // Takes buffer 0 of the swap chain and wraps it in a new render target
                            // view on every call. Both are marked as owned so the next StartWorld
                            // or Dispose releases them. The depth view comes from the target
                            // ResolveRenderTarget requested.
                            Texture2D backbuffer = SharpDX.Direct3D11.Resource.FromSwapChain<Texture2D>(this.targetSwapChain.SwapChain, 0);
                            this.activeTargetTexture = backbuffer;
                            this.activeTarget = new RenderTargetView(this.drawingPass.Device, backbuffer);
                            this.ownsActiveTarget = true;
                            this.activeDepth = this.targetDepthWrapper.DepthStencilView;
                        }
                        else if (this.targetd3dImage != null && this.targetd3dImage.AntialiasedTarget != null)
                        {
                            // An antialiased D3DImage is drawn into its multisampled texture and
                            // that texture's own depth view. The image's plain Target is exposed
                            // through PostDrawCopySurface.
                            this.activeTargetTexture = this.targetd3dImage.AntialiasedTarget;
                            this.activeTarget = this.targetd3dImage.AntialiasedTargetView;
                            this.activeDepth = this.targetd3dImage.AntialiasedDepthView;
                            this.postTargetCopySurface = this.targetd3dImage.Target;
                        }
                        else if (this.targetd3dImage != null && this.targetd3dImage.Target != null)
                        {
                            this.activeTargetTexture = this.targetd3dImage.Target;
                            this.activeTarget = this.targetd3dImage.TargetView;
                            this.activeDepth = this.targetDepthWrapper.DepthStencilView;
                        }
                        else if (this.targetTexWrapper != null && this.targetDepthWrapper != null)
                        {
                            this.activeTargetTexture = this.targetTexWrapper.GetUnderlyingResource();
                            this.activeTarget = this.targetTexWrapper.AntialiasedRenderTargetView ?? this.targetTexWrapper.RenderTargetView;
                            this.activeDepth = this.targetDepthWrapper.DepthStencilView;
                        }
                        break;
                    }
                case TargetSurfaces.UseProvided:
                case TargetSurfaces.UseTemporary:
                    {
                        this.activeTargetTexture = this.targetTexWrapper.GetUnderlyingResource();
                        // Prefers the multisampled view when the wrapper has one and falls back to
                        // the plain view otherwise.
                        this.activeTarget = this.targetTexWrapper.AntialiasedRenderTargetView ?? this.targetTexWrapper.RenderTargetView;
                        if(this.targetDepthWrapper != null)
                        {
                            this.activeDepth = targetDepthWrapper.DepthStencilView;
                        }
                        break;
                    }
                case TargetSurfaces.UseProvidedCube:
                    {
                        // For cube faces only the face view is set, so ActivatedTargetTexture
                        // stays null.
                        this.activeTarget = this.targetTexWrapper.GetCubeMapFaceRenderTargetView(this.targetCubeMapFace);
                        if (this.targetDepthWrapper != null)
                        {
                            // A plain 2D depth target (the DX10.1 case) is shared by all faces; a
                            // cube depth target supplies the view for the selected face.
                            if (!this.targetDepthWrapper.IsCubeDepthTarget())
                            {
                                this.activeDepth = this.targetDepthWrapper.DepthStencilView;
                            }
                            else
                            {
                                this.activeDepth = this.targetDepthWrapper.GetCubeMapFaceDepthStencilView(this.targetCubeMapFace);
                            }
                        }
                        break;
                    }
                case TargetSurfaces.UseTemporaryForBitmap:
                    break;
                case TargetSurfaces.None:
                    break;
            }
            // Without a depth view, depth clearing is switched off on this object and stays off
            // until EnableClearDepth is set again.
            if (this.activeDepth == null)
            {
                this.enableClearDepth = false;
            }
            // With no active target (None, UseTemporaryForBitmap, or a backbuffer with nothing
            // resolved), binding, viewport and clears are all skipped, yet the method still
            // returns true.
            if (this.activeTarget != null)
            {
                try
                {
                    // activeDepth may be null here, in which case only the color target is bound.
                    this.drawingPass.ImmediateContext.OutputMerger.SetTargets(this.activeDepth, this.activeTarget);
                }
                catch (SharpDXException ex)
                {
                    _logger.Error(ex);
                    throw;
                }
                // Rect values are truncated to int, so Rect(0.5, 0, 799.9, 600) becomes a viewport
                // of (0, 0, 799, 600), with a depth range from 0 to 1.
                var viewport = new Viewport((int)this.targetViewport.X, (int)this.targetViewport.Y, (int)this.targetViewport.Width, (int)this.targetViewport.Height, 0.0f, 1.0f);
                this.drawingPass.ImmediateContext.Rasterizer.SetViewport(viewport);
                // Setting the viewport directly on the context bypasses the draw state manager, so
                // its raster state is flagged to be reapplied.
                this.drawingPass.DrawStateManager.SetRasterDirty();

                if (this.enableClearColor)
                {
                    // Clear the target.
                    this.drawingPass.ImmediateContext.ClearRenderTargetView(this.activeTarget, new SharpDX.Color4(this.clearColor.ToInt()));
                }

                if (this.enableClearDepth)
                {
                    // Clear the depth buffer
                    this.drawingPass.ImmediateContext.ClearDepthStencilView(this.activeDepth, DepthStencilClearFlags.Depth | DepthStencilClearFlags.Stencil, 1.0f, 0);
                }
            }

            return true;
        }

        public void EndWorld()
        {
            // ClearState unbinds the targets and all other pipeline state, and SetAllDirty makes
            // the state manager resend everything on the next draw. Owned views are not released
            // here; they are released at the next StartWorld or in Dispose.
            this.drawingPass.ImmediateContext.ClearState();
            this.drawingPass.DrawStateManager.SetAllDirty();
        }

        /// <summary>
        /// Flags every wrapper that is set. The swap-chain and D3DImage textures have no wrapper,
        /// so on those paths only the depth target, if any, is flagged.
        /// </summary>
        public void MarkRenderTargetAsWritten()
        {
            if (this.targetTexWrapper != null)
            {
                this.targetTexWrapper.RenderTargetWrittenTo();
            }
            if (this.targetDepthWrapper != null)
            {
                this.targetDepthWrapper.RenderTargetWrittenTo();
            }
            if (this.postTargetCopy != null)
            {
                this.postTargetCopy.RenderTargetWrittenTo();
            }
        }

        /// <summary>
        /// Uses the depth view bound by the last StartWorld and leaves the stencil untouched.
        /// </summary>
        public void ClearDepthOnly()
        {
            this.drawingPass.ImmediateContext.ClearDepthStencilView(this.activeDepth, DepthStencilClearFlags.Depth, 1.0f, 0);
        }

        public void BuildTargetMipMaps()
        {
            if (this.targetTexWrapper == null)
            {
                return;
            }

            // Only provided 2D and cube textures get mip maps; temporary and backbuffer targets
            // are skipped. The PostDrawBuildMipMaps flag is not read here.
            switch (targetType)
            {
                case TargetSurfaces.UseProvided:
                    this.targetTexWrapper.Build2DMipMaps(this.drawingPass.DeviceContext);
                    break;
                case TargetSurfaces.UseProvidedCube:
                    this.targetTexWrapper.BuildCubeMipMaps(this.drawingPass.DeviceContext);
                    break;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private bool _disposed = false;

        /// <summary>
        /// _disposed makes repeated calls do nothing. Only the owned backbuffer view and texture
        /// are released, and only when disposing is true. Wrappers, depth targets and entries
        /// obtained from DrawTargetManager are left alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            else
            {
                _disposed = true;
                if (disposing && this.ownsActiveTarget)
                {
                    this.activeTarget.Dispose();
                    this.activeTargetTexture.Dispose();
                    this.ownsActiveTarget = false;
                }
            }
        }

        #endregion
    }
}
