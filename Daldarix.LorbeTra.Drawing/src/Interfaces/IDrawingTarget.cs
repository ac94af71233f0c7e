namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    using Base;
    using Common.Base.Types;
    using Common.Graphics.Interfaces.Draw;
    using Drawing.Base;
    using Drawing.Low;
    using SharpDX.Direct3D11;
    using SharpDX.DXGI;
    using System;
    using System.Reflection;
    using System.Windows;

    /// <summary>
    /// This interface defines the properties and methods used to control the target to be 
    /// used by the drawing pass.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public interface IDrawingTarget : IDisposable
    {
        /// <summary>
        /// This property returns the current target rendertarget or null if swapchain is used.
        /// </summary>
        RenderTarget TargetTexture
        { get; }

        /// <summary>
        /// This property returns the actual depthtarget associated with the pass.
        /// </summary>
        RenderTarget DepthTexture
        { get; }

        /// <summary>
        /// This property returns the swapchain entry associated to draw with (or null)
        /// </summary>
        SwapChainEntry TargetSwapChain
        { get; }

        /// <summary>
        /// This property returns the D3DImage entry associated to draw with (or null)
        /// </summary>
        D3DImageEntry TargetD3DImage
        { get; }

        /// <summary>
        /// This property defines or gets the type of surface the pass should target for rendering.
        /// </summary>
        TargetSurfaces TargetType
        {get; set;}

        /// <summary>
        /// This property returns the target texture format (if it exists) or the swap chain back buffer format (if it exists) or a default format
        /// if nothing is wired in place yet.
        /// </summary>
        Format TargetFormat
        { get; }

        /// <summary>
        /// This property returns the target texture size, or the swap chain back buffer size (if it exists), or 800x600 if nothing exists yet.
        /// </summary>
        Int2 TargetResolution
        { get; }

        /// <summary>
        /// This property defines or gets whether or not the viewport should be cleared to the given color before each draw.
        /// </summary>
        bool EnableClearColor
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not the depth buffer should be cleared before each draw.
        /// </summary>
        bool EnableClearDepth
        { get; set; }

        /// <summary>
        /// This property defines or gets the color to clear the viewport against
        /// </summary>
        Color4 ClearColor
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not the pass generated data should also be dumped into the bitmap in the AppState
        /// </summary>
        bool DumpToBitMap
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not the pass generated data should also be dumped into the bitmap image in the AppState
        /// </summary>
        bool DumpToBitmapImage
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not the pass generated data should also be dumped into the image in the appstate
        /// </summary>
        bool DumpToImage
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not the pass generated data should also be dumped into the memory stream in the AppState
        /// </summary>
        bool DumpToMemoryStream
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not the pass generated data should be dumped into the memory stream as an hdr image in the AppState
        /// </summary>
        bool DumpToHDRMemoryStream
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not the pass generated data should be copied intot he bitmap dump without the alpha information.
        /// </summary>
        bool DropAlphaFromBitmapDump
        { get; set; }

        /// <summary>
        /// This property returns the u/v spread based upon the output to render target link, or null if the target doesn't allow.
        /// </summary>
        Float4 TargetSpread
        { get; }

        /// <summary>
        /// This property defines or gets whether use requests that the post draw copy target be built with mipmaps.
        /// </summary>
        bool PostDrawBuildMipMaps
        { get; set; }

        /// <summary>
        /// A helper method that returns the postdrawcopy target if set, or the actual TargetTexture if not
        /// </summary>
        RenderTarget PostDrawCopyTarget
        { get; }

        /// <summary>
        /// This property returns the postdrawcopy texture, which may be non-existent
        /// </summary>
        Texture2D PostDrawCopySurface
        { get; }

        /// <summary>
        /// This property defines or gets the viewport size.
        /// </summary>
        Int2 ViewportSize
        { get;set;}

        /// <summary>
        /// This property returns is the current target is the main framebuffer
        /// </summary>
        bool TargetIsFramebuffer
        { get;}

        /// <summary>
        /// This property exposes the actual active target surface.
        /// WARNING: This may or may not be used with any caching or default systems... it simply returns the active swapchain or rendertarget surface.
        /// </summary>
        RenderTargetView ActivatedTargetSurface
        { get; }

        /// <summary>
        /// This property returns the actual target texture view
        /// </summary>
        Texture2D ActivatedTargetTexture
        { get; }

        /// <summary>
        /// This property returns the enabled depth buffer for this target.
        /// WARNING: This may or may not be used with any caching or default systems... it simply returns the active swapchain or rendertarget surface.
        /// </summary>
        DepthStencilView ActivatedDepthSurface
        { get; }

        /// <summary>
        /// This method sets up this pass to render into a target texture and will try to capture the depth texture or set it internally
        /// in a somewhat unsafe manner.  This depth target *should* have been generated directly in conjunction with the render texture like 'GetTemporaryRenderTarget' 
        /// and 'GetTemporaryDepthTarget' provide.  Otherwise you may be in problems with the depth texture become invalid when the rendertarget surface is no longer used.
        /// </summary>
        /// <param name="targettexture">A square power of two target to render into</param>
        /// <param name="autogendepth">Whether or not to auto get a depth target that will be the correct size, or whether the user will upload a texture</param>
        void SetRenderTarget(RenderTarget targettexture, bool autogendepth);

        /// <summary>
        /// This method sets up this pass to render into a target texture using this target as their depth information.
        /// by setting this blindly, the depth target can be shared amongst all passes, which is efficient.
        /// Remark: Make sure to check the depthtexture near and far planes to make sure they are reasonable first!
        /// </summary>
        /// <param name="targettexture">A square power of two target to render into</param>
        /// <param name="depthbuffer">The target for the depthbuffer, already set externally to be the appropriate almost-far plane corresponding to the camera used.</param>
        void SetRenderTarget(RenderTarget targettexture, RenderTarget depthbuffer);

        /// <summary>
        /// A hybrid version of setrendertarget where the size and type are pushed, and a render target is acquired automatically.
        /// </summary>
        /// <param name="size">The size of the target</param>
        /// <param name="texformat">The target format.</param>
        /// <param name="multisamplelevel">The multisample level</param>
        /// <param name="autogendepth">If we should use any depth that we find sinc eit isn't technically required.</param>
        void SetTemporaryRenderTarget(Int2 size, Format texformat, int multisamplelevel, bool autogendepth);

        /// <summary>
        /// This method sets up this pass to render into one cubemap face
        /// </summary>
        /// <param name="targettexture">The cubemap texture</param>
        /// <param name="face">The face to set</param>
        /// <param name="autogendepth">If we should use any depth that we find sinc eit isn't technically required.</param>
        void SetCubeRenderTarget(RenderTarget targettexture, CubeMapFaceEnum face, bool autogendepth);

        /// <summary>
        /// This method sets up a viewport size to match the size of the specified target.
        /// </summary>
        /// <param name="size">The size of the target.</param>
        void SetRenderTargetViewport(Int2 size);

        /// <summary>
        /// This method sets up a viewport size to match the size of the specified viewport.
        /// </summary>
        /// <param name="viewport">The size of the target.</param>
        void SetRenderTargetViewport(Rect viewport);

        /// <summary>
        /// A helper method that copies the output to a particular rendertarget
        /// </summary>
        /// <param name="tex">The target texture to use.</param>
        void SetPostDrawTargetCopyTarget(RenderTarget tex);

        /// <summary>
        /// This method sets up the pass to render to no target, this will likely deactivate many of the targeting features in the pass
        /// </summary>
        void SetNoRenderTarget();

        /// <summary>
        /// This method is executed when all drawing is complete.  Required in instances like laying out the geometry shader for swizzle transforms
        /// after the dx11 requirement that all input/output is disabled for vertex/partial pipeline shaders in order to be able to re-read from the texture.
        /// </summary>
        void ResolveRenderTarget();

        /// <summary>
        /// This method associates the device context with the targets, and does a little bit of boilerplate stuff to make sure
        /// the targets are in the proper state
        /// </summary>
        /// <returns>True if the target had a real targeting of some surface or target texture (ie it is not set to 'None' or similar)</returns>
        bool StartWorld();

        /// <summary>
        /// This method finishes up the world rendering, with possibly some enforcement of target correctness, as well as other bits of
        /// housekeeping that may be related to the post-world-draw process.
        /// </summary>
        void EndWorld();

        /// <summary>
        /// This method marks the complete render target as written.  Basically it's to make sure that there aren't resize incompatibilities,
        /// </summary>
        void MarkRenderTargetAsWritten();

        /// <summary>
        /// This method clears the depth only against the current render target, if any.
        /// </summary>
        void ClearDepthOnly();

        /// <summary>
        /// This method builds the mipmaps on a rendertarget (if appropriate)
        /// </summary>
        void BuildTargetMipMaps();

        /// <summary>
        /// This method copies the settings in from the target passed in.
        /// </summary>
        /// <param name="drawingTarget">The other drawing target to copy from.</param>
        void CopyTargetFrom(IDrawingTarget drawingTarget);
    }
}
