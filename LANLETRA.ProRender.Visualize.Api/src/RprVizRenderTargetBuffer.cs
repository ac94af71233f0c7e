/*
 * Copies a renderer's frame buffer into one unmanaged pixel block that callers read as one or more
 * layers stacked vertically. StoreFromRenderTarget takes the layer count, the HDR and float flags
 * and the target type from an RprVizRenderTarget, and sizes the block. Inside the frame buffer
 * accessor's callback it fetches color data into the reusable _frame and writes the tile into the
 * block. For most target types it then fetches alpha and writes it into the fourth byte of each
 * pixel. GetData hands out pointers into the block and Dispose frees it, and both share _lock with
 * the copy step.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using Daldarix.Common.Interfaces.Neuray;
using LANLETRA.ProRender.CADKit.Utilities;
using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Logging;
using LANLETRA.ProRender.Engine.Core;
using LANLETRA.ProRender.Engine.Core.Rpr;
using LANLETRA.ProRender.Engine.FrameBuffers;
using PixelFormat = System.Windows.Media.PixelFormat;
using PixelFormats = System.Windows.Media.PixelFormats;
using LANLETRA.ProRender.Framework.Maths;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizRenderTargetBuffer : IRenderTargetBuffer
    {
        /// <summary>
        /// _width is in pixels. _height is the total height of all stacked layers, and the Height
        /// property divides it by _layerCount.
        /// </summary>
        public int _width;
        public int _height;

        /// <summary>
        /// Set by SetSize: 16 for HDR or float data (four floats per pixel), otherwise 4 (four
        /// bytes per pixel).
        /// </summary>
        private int _bytesPerPixel;

        // IRenderTargetData interface
        public int Width { get { return _width; } }

        /// <summary>
        /// Per-layer height: with _height 960 and two layers this returns 480.
        /// </summary>
        public int Height { get { return _height / _layerCount; } }

        public bool IsFloat { get; private set; }

        public bool IsHDR { get; private set; }

        private RenderTargetType Type { get; set; }

        private RprRenderer Renderer { get; }

        /// <summary>
        /// Starts at 1 so that Height can divide before StoreFromRenderTarget has run.
        /// </summary>
        private int _layerCount = 1;

        /// <summary>
        /// Unmanaged block from Marshal.AllocHGlobal, owned by this object and released only
        /// through FreeBuffer.
        /// </summary>
        private IntPtr _data = IntPtr.Zero;

        /// <summary>
        /// Reused between fetches: its Pixels array is passed back to the accessor each time, and
        /// it holds whichever of color or alpha was fetched last.
        /// </summary>
        private RprFrameBufferData128 _frame = new RprFrameBufferData128();

        private object _lock = new object();

        public RprVizRenderTargetBuffer(RprVizContext context)
        {
            Renderer = context.Renderer;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Runs under the lock, so a GetData call or a copy in progress can't be handed the
                // pointer while it is being freed.
                FreeBuffer();
                _frame.Dispose();
            }
        }

        public int GetBufferCount()
        {
            // There is only one buffer, so the bufferIndex arguments of the other methods are
            // ignored.
            return 1;
        }

        public IntPtr GetData(int bufferIndex, int layerIndex)
        {
            lock (_lock)
            {
                // Out-of-range layer indexes are clamped: with 2 layers, -3 gives 0 and 5 gives 1.
                layerIndex = Math.Max(0, Math.Min(layerIndex, _layerCount - 1));
                // The offset uses the buffer's bytes per pixel. With 4 bytes per pixel, Width 640
                // and Height 480, layer 1 starts at 4 * 640 * 480 = 1,228,800 bytes.
                return layerIndex <= 0 ? _data : IntPtr.Add(_data, layerIndex * _bytesPerPixel * Width * Height);
            }
        }

        public int GetLayerCount(int bufferIndex)
        {
            return _layerCount;
        }

        /// <summary>
        /// Brings frame buffer data from the render target
        /// </summary>
        public void StoreFromRenderTarget(IRenderTarget renderTarget, bool swapRedAndBlue)
        {
            // The flags are copied before sizing because SetSize reads IsHDR and IsFloat to choose
            // the bytes per pixel.
            _layerCount = renderTarget.GetLayerCount(0);
            IsHDR = renderTarget.IsHDR;
            IsFloat = renderTarget.IsFloat;
            Type = (renderTarget as RprVizRenderTarget).Type;
            // Memory is allocated here only while no size is set, and the block is sized for all
            // layers stacked vertically.
            if (Width == 0 || _height == 0 || _bytesPerPixel == 0)
            {
                SetSize(renderTarget.Width, renderTarget.Height * _layerCount);
            }

            // The copy runs inside the accessor callback, under _lock, so the buffers are read
            // while the accessor is held.
            Renderer.Systems.FrameBuffers.Acquire(frameBuffers =>
            {
                lock (_lock)
                {
                    GetColorData(frameBuffers);
                    // If the fetch gave no valid frame or no block is allocated, nothing is
                    // written and the block keeps its previous contents.
                    if (!_frame.IsValid || _data == IntPtr.Zero)
                    {
                        return;
                    }
                    // Resizes to the accessor's resolution before writing. When this matches the
                    // current size and bytes per pixel, SetSize keeps the existing block.
                    SetSize(frameBuffers.Resolution.X, frameBuffers.Resolution.Y);
                    PopulateColor(frameBuffers.Tile);

                    // Alpha is merged only for the other target types: an Alpha target already
                    // fetched alpha as its color data, and BackgroundOnly skips it.
                    if (Type != RenderTargetType.BackgroundOnly && Type != RenderTargetType.Alpha)
                    {
                        // This replaces the color data in _frame, so it has to come after
                        // PopulateColor.
                        GetAlphaData(frameBuffers);
                        if (!_frame.IsValid)
                        {
                            return;
                        }
                        PopulateAlpha32(frameBuffers.Tile);
                    }
                }
            });
        }

        private void GetColorData(RprFrameBufferAccessor frameBuffers)
        {
            // Chooses the source for each target type. Ldr and BackgroundOnly prefer an "output"
            // composite and fall back to the Color AOV. Any type not listed leaves _frame
            // unchanged.
            switch (Type)
            {
                case RenderTargetType.Ldr:
                case RenderTargetType.BackgroundOnly:
                    if (frameBuffers.HasComposite("output"))
                    {
                        _frame = frameBuffers.GetCompositeData128("output", _frame.Pixels);
                    }
                    else
                    {
                        _frame = frameBuffers.GetAovData128(Aov.Color, _frame.Pixels);
                    }
                    break;

                case RenderTargetType.Alpha:
                    GetAlphaData(frameBuffers);
                    break;

                case RenderTargetType.ShadowMattePainter:
                    _frame = frameBuffers.GetAovData128(Aov.ShadowCatcher, _frame.Pixels);
                    break;

                case RenderTargetType.Depth:
                    _frame = frameBuffers.GetCompositeData128("depth", _frame.Pixels);
                    break;
            }
        }

        private void GetAlphaData(RprFrameBufferAccessor frameBuffers)
        {
            // Prefers an "alpha" composite and falls back to the Transparency AOV.
            if (frameBuffers.HasComposite("alpha"))
            {
                _frame = frameBuffers.GetCompositeData128("alpha", _frame.Pixels);
            }
            else
            {
                _frame = frameBuffers.GetAovData128(Aov.Transparency, _frame.Pixels);
            }
        }

        private void PopulateColor(Rect2 tile)
        {
            // HDR data is copied as raw floats. Otherwise each pixel is converted to 4 bytes.
            if (IsHDR)
            {
                PopulateColor128(tile);
            }
            else
            {
                PopulateColor32(tile);
            }
        }

        private void PopulateColor128(Rect2 tile)
        {
            float[] frame = _frame.Pixels;

            int tileGlobalYMin = tile.Min.Y;
            int tileGlobalYMax = tile.Max.Y;
            int tileGlobalXMin = tile.Min.X;

            int tileLocalRowLength = tile.Size.X * 4; // count of floats in a tile's row
            // 16 bytes per pixel, the same size SetSize chooses whenever IsHDR is set.
            int bytesPerPixel = 4 * sizeof(float);

            for (int y = tileGlobalYMin; y <= tileGlobalYMax; y++)
            {
                // Rows are written in reverse order within the tile's Y span. With a tile covering
                // rows 0 to 479, source row 0 lands at row 479 and row 479 lands at row 0. X
                // starts at the tile's left edge.
                IntPtr dataStart = IntPtr.Add(_data, (tileGlobalYMin + tileGlobalYMax - y) * (_width * bytesPerPixel) + tileGlobalXMin * bytesPerPixel);
                // Copies one tile row of floats (Size.X * 4) at a time, because tile rows and
                // block rows have different strides unless the tile spans the full width.
                Marshal.Copy(frame, (y - tileGlobalYMin) * tileLocalRowLength, dataStart, tileLocalRowLength);
            }
        }

        private void PopulateColor32(Rect2 tile)
        {
            float[] frame = _frame.Pixels;

            int tileGlobalYMin = tile.Min.Y;
            int tileGlobalYMax = tile.Max.Y;
            int tileGlobalXMin = tile.Min.X;
            int tileGlobalXMax = tile.Max.X;

            unsafe
            {
                int tileLocalRowLength = tile.Size.X * 4; // count of floats in a tile's row
                int bytesPerPixel = 4;

                for (int y = tileGlobalYMin; y <= tileGlobalYMax; y++)
                {
                    // Each pixel takes 4 bytes, and the row pointer uses the same reversed row
                    // order as PopulateColor128.
                    byte* row =
                        (byte*)_data.ToPointer() +
                        (tileGlobalYMin + tileGlobalYMax - y) * (_width * bytesPerPixel);

                    for (int x = tileGlobalXMin; x <= tileGlobalXMax; x++)
                    {
                        int localPixelBaseIndex =
                            (y - tileGlobalYMin) * tileLocalRowLength +
                            (x - tileGlobalXMin) * 4;

                        // Each channel is scaled to 0–255 and capped at 255, and the cast
                        // truncates. So 0.5 gives 127 and 1.2 gives 255.
                        row[x * bytesPerPixel + 0] = (Byte)Math.Min(255, frame[localPixelBaseIndex + 0] * 255);
                        row[x * bytesPerPixel + 1] = (Byte)Math.Min(255, frame[localPixelBaseIndex + 1] * 255);
                        row[x * bytesPerPixel + 2] = (Byte)Math.Min(255, frame[localPixelBaseIndex + 2] * 255);
                        // Opaque by default. PopulateAlpha32 overwrites this byte for target types
                        // that merge alpha.
                        row[x * bytesPerPixel + 3] = 255;
                    }
                }
            }
        }

        private void PopulateAlpha32(Rect2 tile)
        {
            // HDR blocks hold floats, which this byte layout doesn't fit, so alpha is skipped for
            // them.
            if (IsHDR)
            {
                return;
            }

            float[] frame = _frame.Pixels;
            int tileGlobalYMin = tile.Min.Y;
            int tileGlobalYMax = tile.Max.Y;
            int tileGlobalXMin = tile.Min.X;
            int tileGlobalXMax = tile.Max.X;

            unsafe
            {
                int tileLocalRowLength = tile.Size.X * 4;
                int bytesPerPixel = 4;

                for (int y = tileGlobalYMin; y <= tileGlobalYMax; y++)
                {
                    byte* row =
                        (byte*)_data.ToPointer() +
                        (tileGlobalYMin + tileGlobalYMax - y) * _width * bytesPerPixel;

                    for (int x = tileGlobalXMin; x <= tileGlobalXMax; x++)
                    {
                        int localPixelBaseIndex =
                            (y - tileGlobalYMin) * tileLocalRowLength +
                            (x - tileGlobalXMin) * 4;

                        // Only the first float of each alpha pixel is used. It is scaled and
                        // capped like the color channels and written into byte 3 of the
                        // destination pixel.
                        row[x * bytesPerPixel + 3] = (Byte)Math.Min(255, frame[localPixelBaseIndex] * 255);
                    }
                }
            }
        }

        private void SetSize(int width, int height)
        {
            // Example: 640 by 960 at 4 bytes per pixel allocates 2,457,600 bytes; at 16 bytes per
            // pixel it allocates 9,830,400.
            int bytesPerPixel = IsHDR || IsFloat ? 4 * 4 : 4;
            // If the dimensions and the format are unchanged, the existing block and its contents
            // are kept.
            if (width == _width && height == _height && bytesPerPixel == _bytesPerPixel)
            {
                return;
            }

            // The old block is released before the new size is recorded. The new block from
            // AllocHGlobal is not zero-filled.
            FreeBuffer();
            _width = width;
            _height = height;
            _bytesPerPixel = bytesPerPixel;
            _data = Marshal.AllocHGlobal(_width * _height * bytesPerPixel);
        }

        private void WriteToFile(string path, ImageFormat format, bool fullRenderTarget)
        {
            ImageFormatInfo info = new ImageFormatsInfo().GetFormatInfo(format);

            string directory = System.IO.Path.GetDirectoryName(path);
            if (!String.IsNullOrEmpty(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            path = System.IO.Path.ChangeExtension(path, info.Extension);

            ImageFileUtilities utilities = new ImageFileUtilities();
            BitmapSource source = fullRenderTarget ?
                BitmapSource.Create(_width, _height, 96f, 96f, PixelFormats.Bgra32, null, _data, _width * _height * 4, _width * 4) :
                utilities.CreateBitmapSource(_frame, info);
            utilities.WriteBitmapSource(source, path, info);
        }

        private void FreeBuffer()
        {
            if (_data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_data);
            }
            // Resetting the pointer to IntPtr.Zero lets later calls, such as Dispose after a
            // resize, skip the free.
            _data = IntPtr.Zero;
        }
    }
}
