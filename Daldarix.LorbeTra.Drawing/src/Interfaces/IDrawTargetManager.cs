namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    using Base;
    using Common.Base.Types;
    using Common.Interfaces.Drawing;
    using Common.Interfaces.Framework;
    using Drawing.Base;
    using Drawing.Events;
    using Drawing.Low;
    using SharpDX.DXGI;
    using System;
    using System.Reflection;
    using System.Windows.Interop;

    /// <summary>
    /// This interface handles how swapchains or temporary targets are managed in the Drawing System.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public interface IDrawTargetManager
    {
        #region Events
        /// <summary>
        /// This event occurs when a new swapchain is created
        /// </summary>
        event EventHandler<SwapChainChangedArgs> SwapChainCreated;

        /// <summary>
        /// This event occurs when a swap chain is destroyed
        /// </summary>
        event EventHandler<SwapChainChangedArgs> SwapChainDestroyed;
        #endregion

        #region Target Management
        /// <summary>
        /// This method generates an available render target of the given size and pixel format.
        /// </summary>
        /// <param name="size">The size in pixels of the render target.</param>
        /// <param name="format">The pixel format of the render target.</param>
        /// <param name="multisamplelevel">The multisample level (not using this param is equivalent to a multisample level of '1').</param>
        /// <param name="deviceContext">Supply the device context upon which any creation will occur</param>
        /// <returns>A free render target in the given size and format, or null if no render targets are available.</returns>
        RenderTarget GetTemporaryRenderTarget(Int2 size, Format format, int multisamplelevel, IDeviceContext deviceContext);

        /// <summary>
        /// This method generates an available render target of the given size and pixel format, but also tries to easily make sure it is not the same target that is currently activated as a render target already.
        /// </summary>
        /// <param name="size">The size in pixels of the render target.</param>
        /// <param name="format">The pixel format of the render target.</param>
        /// <param name="multisamplelevel">The multisample level (not using this param is equivalent to a multisample level of '1').</param>
        /// <param name="notthis">The render target that should not be returned even if in the wrong format and size.</param>
        /// <param name="deviceContext">Supply the device context upon which any creation will occur</param>
        /// <returns>A free render target in the given size and format which is not the target specified, or null if no render targets are available.</returns>
        RenderTarget GetTemporaryRenderTarget(Int2 size, Format format, int multisamplelevel, RenderTarget notthis, IDeviceContext deviceContext);

        /// <summary>
        /// This method generates an available render target of the given size and pixel format.
        /// </summary>
        /// <param name="size">The size in pixels of the render target.</param>
        /// <param name="format">The pixel format of the render target.</param>
        /// <param name="multisamplelevel">The multisample level (not using this param is equivalent to a multisample level of '1').</param>
        /// <param name="allowUnorderedAccess">True if the RenderTarget should be created in such a way that is is legal to write to it during a pixel shader or similar</param>
        /// <param name="deviceContext">Supply the device context upon which any creation will occur</param>
        /// <returns>A free render target in the given size and format, or null if no render targets are available.</returns>
        RenderTarget GetTemporaryRenderTarget(Int2 size, Format format, int multisamplelevel, bool allowUnorderedAccess, IDeviceContext deviceContext);

        /// <summary>
        /// This method generates an available render target of the given size and pixel format, but also tries to easily make sure it is not the same target that is currently activated as a render target already.
        /// </summary>
        /// <param name="size">The size in pixels of the render target.</param>
        /// <param name="format">The pixel format of the render target.</param>
        /// <param name="multisamplelevel">The multisample level (not using this param is equivalent to a multisample level of '1').</param>
        /// <param name="allowUnorderedAccess">True if the RenderTarget should be created in such a way that is is legal to write to it during a pixel shader or similar</param>
        /// <param name="notthis">The render target that should not be returned even if in the wrong format and size.</param>
        /// <param name="deviceContext">Supply the device context upon which any creation will occur</param>
        /// <returns>A free render target in the given size and format which is not the target specified, or null if no render targets are available.</returns>
        RenderTarget GetTemporaryRenderTarget(Int2 size, Format format, int multisamplelevel, bool allowUnorderedAccess, RenderTarget notthis, IDeviceContext deviceContext);

        /// <summary>
        /// This method returns a cubemap of the proper size and format (cannot be multisampled)
        /// </summary>
        /// <param name="size">The size (x and y) of each cube face</param>
        /// <param name="format">The pixel format</param>
        /// <param name="allowUnorderedAccess">True if the cube target needs UAV flagging</param>
        /// <param name="deviceContext">Supply the device context upon which any creation will occur</param>
        /// <returns>The proper generated target.</returns>
        RenderTarget GetTemporaryRenderCubeTarget(Int2 size, Format format, bool allowUnorderedAccess, IDeviceContext deviceContext);

        /// <summary>
        /// This method returns a cubemap of the proper size and format (cannot be multisampled)
        /// </summary>
        /// <param name="size">The size (x and y) of each cube face</param>
        /// <param name="format">The pixel format</param>
        /// <param name="allowUnorderedAccess">True if the cube target needs UAV flagging</param>
        /// <param name="isMipmapped">Is Mipmapped</param>
        /// <param name="deviceContext">Supply the device context upon which any creation will occur</param>
        /// <returns>The proper generated target.</returns>
        RenderTarget GetTemporaryRenderCubeTarget(Int2 size, Format format, bool allowUnorderedAccess, bool isMipmapped, IDeviceContext deviceContext);

        /// <summary>
        /// This method generates an available depth used render target of the given size and pixel format.
        /// </summary>
        /// <param name="Size">The size in pixels of the depth render target.</param>
        /// <param name="depthFormat">The pixel format of the depth render target.</param>
        /// <param name="multisamplingLevel">The multisample level (not using this param is equivalent to a multisample level of '1').</param>
        /// <param name="deviceContext">Supply the device context upon which any creation will occur</param>
        /// <returns>A free render target in the given size and format, or null if no render targets are available.</returns>
        RenderTarget GetTemporaryDepthTarget(Int2 Size, Format depthFormat, int multisamplingLevel, IDeviceContext deviceContext);

        /// <summary>
        /// This method generates an available depth used render target of the given size and pixel format.
        /// </summary>
        /// <param name="Size">The size in pixels of the depth render target.</param>
        /// <param name="depthFormat">The pixel format of the depth render target.</param>
        /// <param name="deviceContext">Supply the device context upon which any creation will occur</param>
        /// <returns>A free cubmap depth render target in the given size and format, or null if an error occurs.</returns>
        RenderTarget GetTemporaryDepthCubeTarget(Int2 Size, Format depthFormat, IDeviceContext deviceContext);

        /// <summary>
        /// Given a draw control, return the swap chain that is associated w/ it, or null if none is found.
        /// </summary>
        /// <param name="drawControl">The draw control to find the swap chain from.</param>
        /// <returns>The swap chain</returns>
        SwapChainEntry FindSwapChain(IDrawControl drawControl);

        /// <summary>
        /// This method returns the D3D image target associated with the D3DImage, or generates such an entry if it doesn't exist.
        /// </summary>
        /// <param name="d3DImage">The image to get the target from.</param>
        /// <returns>Established image target</returns>
        D3DImageEntry GetD3DImageTarget(D3DImage d3DImage);
        #endregion

        #region Target Convenience
        /// <summary>
        /// This functions basically swaps all the back buffers of any draw controls that have a swapchain.
        /// </summary>
        /// <param name="deviceContext">Supply the device context upon which any creation will occur</param>
        /// <param name="drawControl">The draw control around which you want the buffers swapped</param>
        /// <param name="viewportsize">The size in pixels of the drawcontrol's viewport</param>
        void SwapAccumulationBuffer(IDeviceContext deviceContext, IDrawControl drawControl, Int2 viewportsize);

        /// <summary>
        /// This method queries the current front render target used for accumulation in a given drawcontrol, or null if none is yet allocated on the given draw control.
        /// </summary>
        /// <param name="deviceContext">Supply the device context upon which any creation will occur</param>
        /// <param name="drawControl">The draw control that is used for reading in the frame buffer.  If the draw control has no swap chain,
        /// the render target in AppState is returned.</param>
        /// <param name="viewportsize">The size of the viewport to determine if the buffer is suitable for return.</param>
        /// <returns>The front buffer used for accumulation</returns>
        RenderTarget GetAccumulationFrontBuffer(IDeviceContext deviceContext, IDrawControl drawControl, Int2 viewportsize);

        /// <summary>
        /// This method queries the current back render target used for accumulation in a given draw control, or null if none is yet allocated on the given draw control.
        /// </summary>
        /// <param name="deviceContext">Supply the device context upon which any creation will occur</param>
        /// <param name="drawControl">The draw control that is used for writing to in the frame buffer.  If the draw control has no swap chain,
        /// the render target in AppState is returned.</param>
        /// <param name="viewportsize">The size of the viewport to determine if the buffer is suitable for return.</param>
        /// <returns>The back buffer used for accumulation</returns>
        RenderTarget GetAccumulationBackBuffer(IDeviceContext deviceContext, IDrawControl drawControl, Int2 viewportsize);

        /// <summary>
        /// This method queries the current input render target used for accumulation in a given drawcontrol, or null if none is yet allocated on the given draw control.
        /// </summary>
        /// <param name="deviceContext">Supply the device context upon which any creation will occur</param>
        /// <param name="drawControl">The draw control that is used for reading in the frame buffer</param>
        /// <param name="viewportsize">The size of the viewport to determine if the buffer is suitable for return.</param>
        /// <returns>The light buffer to use for accumulation</returns>
        RenderTarget GetAccumulationInput(IDeviceContext deviceContext, IDrawControl drawControl, Int2 viewportsize);
        #endregion

        #region Accumulation
        /// <summary>
        /// This method queries the accumulation count on a given draw control for a certain size
        /// </summary>
        /// <param name="drawControl">The draw control to query</param>
        /// <param name="viewportsize">The size of the viewport to determine if the buffer is suitable for return.</param>
        /// <returns>The number of frames currently accumulated, if it is suitable.  Returns 0 if nothing accumulated or the size changed since last CLEAR.</returns>
        int GetAccumulationCount(IDrawControl drawControl, Int2 viewportsize);

        /// <summary>
        /// This method forces the accumulation count to be changed.  Should only be used internally on a CLEAR.
        /// </summary>
        /// <param name="drawControl">The draw control to affect</param>
        /// <param name="viewportsize">The size of the viewport to determine if the buffer is suitable for return.</param>
        /// <param name="count">The specified size</param>
        void SetAccumulationCount(IDrawControl drawControl, Int2 viewportsize, int count);
        #endregion

        #region Flushing
        /// <summary>
        /// This method removes all temporarily created targets from the pool.
        /// </summary>
        void FlushTemporaryTargets();

        /// <summary>
        /// This method gets rid of all swap chains.
        /// </summary>
        void FlushSwapChains();

        /// <summary>
        /// This method gets rid of all accumulation buffers.
        /// </summary>
        void FlushAccumulationBuffers();

        /// <summary>
        /// This method gets rid of all the accumulation buffers on a given draw control
        /// </summary>
        /// <param name="drawControl">The draw control to flush from.</param>
        void FlushAccumulationBuffers(IDrawControl drawControl, Int2 viewportSize);
        #endregion
    }
}
