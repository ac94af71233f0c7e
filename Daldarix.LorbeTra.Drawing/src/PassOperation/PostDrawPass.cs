/*
 * Finishes a drawing pass after its draw calls, and presents swap chains. PostDrawDrawingPass
 * resolves multisampled offscreen targets into their plain textures and signals pass completion.
 * It then builds mip maps on request and reads the chosen GPU surface back into a Bitmap,
 * BitmapImage, pooled memory stream or Image, according to the target's dump flags. Each result
 * stays in a field until an Acquire method hands it out, so a caller acquires after the pass that
 * produced it, and a later dump of the same kind overwrites it. PresentSwapChain presents the last
 * backbuffer pass in a sequence that has a live swap chain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

using Daldarix.Common.Interfaces.Framework;
using IDeviceContext = Daldarix.Common.Interfaces.Framework.IDeviceContext;
using Daldarix.Common.Interfaces.UI;

using Daldarix.Exchange.Imaging.Types;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;

using SharpDX.Direct3D11;
using SharpDX.DXGI;

using Image = Daldarix.Exchange.Imaging.Types.Image;


namespace Daldarix.LorbeTra.Drawing.PassOperation
{
    public class PostDrawPass : IPostDrawPass
    {


        /// <summary>
        /// Disposed and set to null whenever the device is disposed or lost.
        /// </summary>
        private Texture2D readSurface;
        private readonly INotifications notifications;
        private readonly SurfaceToBitmap surfaceToBitmap;
        private readonly SurfaceToImage _surfaceToImage;
        /// <summary>
        /// Results of the most recent dump of each kind, kept until acquired or overwritten by the
        /// next dump.
        /// </summary>
        private Bitmap rippedBitmap;
        private BitmapImage rippedBitmapImage;
        private Image _imageFromSurface;
        private MemoryStream rippedMemoryStream;

        /// <summary>
        /// Pool of readback streams. A stream is reused only while IsLocked reports false;
        /// otherwise a new one is added, so the pool grows by one each time every member is locked.
        /// </summary>
        private readonly List<LockableMemoryStream> allPossibleMemoryStreams = new List<LockableMemoryStream>();


        public PostDrawPass(IDeviceContext deviceContext, INotifications notifications, SurfaceToBitmap surfaceToBitmap,
                             SurfaceToImage surfaceToImage)
        {
            // Subscribes to the device's disposing and lost events so that readSurface is released
            // along with the device.
            deviceContext.DeviceDisposingEvent += deviceContext_DeviceDisposing;
            deviceContext.DeviceLostEvent += deviceContext_DeviceLost;
            this.notifications = notifications;
            this.surfaceToBitmap = surfaceToBitmap;
            _surfaceToImage = surfaceToImage;
        }


        public void PostDrawDrawingPass(IDrawingPass drawingPass)
        {
            // Only non-backbuffer targets are resolved here; backbuffer targets are the ones
            // PresentSwapChain looks for.
            if (drawingPass.DrawingTarget.TargetType != TargetSurfaces.TargetBackbuffer)
            {
                if (drawingPass.DrawingTarget.TargetD3DImage != null &&
                     drawingPass.DrawingTarget.TargetD3DImage.AntialiasedTarget != null)
                {
                    var src = drawingPass.DrawingTarget.TargetD3DImage.AntialiasedTarget;
                    var dst = drawingPass.DrawingTarget.TargetD3DImage.Target;
                    // Resolves subresource 0 of the multisampled surface into subresource 0 of the
                    // single-sampled target, using the source's own format.
                    drawingPass.ImmediateContext.ResolveSubresource(src, 0, dst, 0, src.Description.Format);
                }

                if (drawingPass.DrawingTarget.TargetTexture != null &&
                     drawingPass.DrawingTarget.TargetTexture.RequiresPostCopyToResolveAntialiasing())
                {
                    var src = drawingPass.DrawingTarget.TargetTexture.GetAntialiasedTexture();
                    var dst = drawingPass.DrawingTarget.TargetTexture.GetTexture();
                    drawingPass.ImmediateContext.ResolveSubresource(src, 0, dst, 0, src.Description.Format);
                }
            }

            // Completion is signalled after both resolves and before mip generation and readback.
            drawingPass.OnPassDrawingComplete();

            if (drawingPass.DrawingTarget.PostDrawBuildMipMaps)
            {
                drawingPass.DrawingTarget.BuildTargetMipMaps();
            }

            // Bitmap, BitmapImage and stream dumps can all happen in one pass. DumpToImage is
            // honoured only when none of these four flags is set.
            if (drawingPass.DrawingTarget.DumpToBitMap || drawingPass.DrawingTarget.DumpToBitmapImage ||
                 drawingPass.DrawingTarget.DumpToMemoryStream || drawingPass.DrawingTarget.DumpToHDRMemoryStream)
            {
                // Surface choice, where the last match wins: the texture's resource, then its
                // post-copy surface when it needs an antialiasing copy, then PostDrawCopyTarget's
                // surface when one is set. Example: a multisampled texture with a copy target is
                // read from the copy target.
                var surface = drawingPass.DrawingTarget.TargetTexture.GetUnderlyingResource();

                if (drawingPass.DrawingTarget.TargetTexture.RequiresPostCopyToResolveAntialiasing())
                {
                    surface = drawingPass.DrawingTarget.TargetTexture.GetRenderTargetPostCopySurface();
                }

                if (drawingPass.DrawingTarget.PostDrawCopyTarget != null)
                {
                    surface = drawingPass.DrawingTarget.PostDrawCopyTarget.GetRenderTargetPostCopySurface();
                }

                if (drawingPass.DrawingTarget.DumpToBitMap)
                {
                    var rippedBitmap = surfaceToBitmap.ConvertGPUSurfaceToBitmap(surface,
                                                                                  drawingPass.DrawingTarget.DropAlphaFromBitmapDump);
                    this.rippedBitmap = rippedBitmap;
                }
                if (drawingPass.DrawingTarget.DumpToBitmapImage)
                {
                    var rippedBitmapImage = surfaceToBitmap.ConvertGPUSurfaceToBitmapImage(surface,
                        drawingPass.DrawingTarget.
                            DropAlphaFromBitmapDump);
                    this.rippedBitmapImage = rippedBitmapImage;
                }
                // If both stream flags are set, the non-HDR conversion is used and the HDR one is
                // skipped.
                if (drawingPass.DrawingTarget.DumpToMemoryStream || drawingPass.DrawingTarget.DumpToHDRMemoryStream)
                {
                    LockableMemoryStream lockableMemoryStream = null;
                    foreach (var possibleMemoryStream in allPossibleMemoryStreams)
                    {
                        if (!possibleMemoryStream.IsLocked())
                        {
                            lockableMemoryStream = possibleMemoryStream;
                            break;
                        }
                    }

                    if (lockableMemoryStream == null)
                    {
                        lockableMemoryStream = new LockableMemoryStream();
                        allPossibleMemoryStreams.Add(lockableMemoryStream);
                    }

                    // Locks the chosen stream so that later passes skip it in the pool search
                    // while it is held in rippedMemoryStream.
                    lockableMemoryStream.SetLock(true);

                    rippedMemoryStream = lockableMemoryStream;

                    if (drawingPass.DrawingTarget.DumpToMemoryStream)
                    {
                        surfaceToBitmap.ConvertGPUSurfaceToMemoryStream(surface, rippedMemoryStream);
                    }
                    else
                    {
                        surfaceToBitmap.ConvertGPUSurfaceToHDRMemoryStream(surface, rippedMemoryStream);
                    }
                }
            }
            else if (drawingPass.DrawingTarget.DumpToImage)
            {
                // Same surface choice as the dump branch above: the last matching source wins.
                var surface = drawingPass.DrawingTarget.TargetTexture.GetUnderlyingResource();

                if (drawingPass.DrawingTarget.TargetTexture.RequiresPostCopyToResolveAntialiasing())
                {
                    surface = drawingPass.DrawingTarget.TargetTexture.GetRenderTargetPostCopySurface();
                }

                if (drawingPass.DrawingTarget.PostDrawCopyTarget != null)
                {
                    surface = drawingPass.DrawingTarget.PostDrawCopyTarget.GetRenderTargetPostCopySurface();
                }

                _imageFromSurface = _surfaceToImage.ConvertGPUSurfaceToImage(surface,
                                                                              drawingPass.DrawingTarget.DropAlphaFromBitmapDump);
            }
        }


        public void PresentSwapChain(IPassSequence sourcePasses, BaseFrameContext frame)
        {
            // Walks backwards so the last backbuffer pass with a non-null swap chain is presented.
            // The break means there is at most one Present per call.
            for (var i = sourcePasses.Passes.Count - 1; i >= 0; i--)
            {
                if (sourcePasses.Passes[i].DrawingTarget.TargetType == TargetSurfaces.TargetBackbuffer)
                {
                    if (sourcePasses.Passes[i].DrawingTarget.TargetSwapChain != null)
                    {
                        if (sourcePasses.Passes[i].DrawingTarget.TargetSwapChain.SwapChain != null)
                        {
                            DoPresentation(sourcePasses.Passes[i].DrawingTarget.TargetSwapChain, frame.DrawControl);
                            break;
                        }
                    }
                }
            }
        }


        public void DoPresentation(SwapChainEntry targetSwapChain, Common.Interfaces.Drawing.IDrawControl drawControl)
        {
            try
            {
                // A sync interval of 1 waits for one vertical blank before the frame is shown.
                targetSwapChain.SwapChain.Present(1, PresentFlags.None);
            }
            catch (SharpDX.SharpDXException ex)
            {
                // A failed Present is only written to the console; the count and last control
                // below are still updated.
                Console.WriteLine($"SlimDX.Direct3D11.SwapChain.Present() failed - {ex}");
            }

            targetSwapChain.PresentCount++;
            targetSwapChain.LastControlPresentedInto = drawControl;
        }


        /// <summary>
        /// Hands over the last bitmap dump and clears the field, so a second call returns null
        /// until another pass dumps.
        /// </summary>
        public Bitmap AcquireImage()
        {
            Bitmap acquired = rippedBitmap;
            rippedBitmap = null;
            return acquired;
        }


        public BitmapImage AcquireBitmapImage()
        {
            BitmapImage acquired = rippedBitmapImage;
            rippedBitmapImage = null;
            return acquired;
        }


        /// <summary>
        /// Unlike the bitmap getters, this leaves the field set, so repeated calls return the same
        /// stream.
        /// </summary>
        public MemoryStream AcquireMemoryStream()
        {
            return rippedMemoryStream;
        }


        /// <summary>
        /// Also leaves the field set, so the same Image is returned until the next DumpToImage pass
        /// replaces it.
        /// </summary>
        public Image AcquireDaldarixImage()
        {
            return _imageFromSurface;
        }


        /// <summary>
        /// Either device event drops the readback texture, and the null check makes a repeat call
        /// harmless.
        /// </summary>
        private void deviceContext_DeviceDisposing(object sender, EventArgs eventArgs)
        {
            if (readSurface != null)
            {
                readSurface.Dispose();
                readSurface = null;
            }
        }


        private void deviceContext_DeviceLost(object sender, EventArgs eventArgs)
        {
            if (readSurface != null)
            {
                readSurface.Dispose();
                readSurface = null;
            }
        }
    }
}
