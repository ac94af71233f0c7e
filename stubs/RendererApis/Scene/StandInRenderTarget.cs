// Stand-in for a render target of the renderers behind IRendererApi (Stellar, ProRender), which are not rebuilt: pixel buffers of the asked size in memory, one per canvas and layer, on no GPU.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using SharpDX.Direct3D11;

namespace Daldarix.Raytrace.RendererApis.Scene
{
    /// <summary>
    /// Colour canvases hold RGBA pixels (bytes for an LDR target, floats otherwise); alpha and depth canvases one
    /// float per pixel, object-id canvases one int. A stereo target has two layers per canvas.
    /// </summary>
    public class StandInRenderTarget : IRenderTarget, IRenderTargetBuffer
    {
        private readonly object mutexLock = new object();
        private readonly Dictionary<(int, int), ulong> mutexAcquires = new Dictionary<(int, int), ulong>();
        private List<RenderLayers> canvases = new List<RenderLayers> { RenderLayers.Beauty };
        private IntPtr[,] buffers = new IntPtr[0, 0];
        private bool stereo;

        public StandInRenderTarget(RenderTargetOptions options)
        {
            Type = options?.Type ?? RenderTargetType.Hdr;
            Descaling = 1;
        }

        public RenderTargetType Type { get; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int CanvasCount => canvases.Count;

        public int GetLayerCount(int canvasIndex) => stereo ? 2 : 1;

        public PixelFormats GetPixelFormat(int canvasIndex)
        {
            switch (Canvas(canvasIndex))
            {
                case RenderLayers.Alpha:
                    return PixelFormats.Scalar_32F;
                case RenderLayers.Depth:
                    return PixelFormats.Depth_32F;
                case RenderLayers.ObjectId:
                    return PixelFormats.ObjectId1_32Int;
                default:
                    return Type == RenderTargetType.Ldr ? PixelFormats.Rgba_8 : PixelFormats.Rgba_32F;
            }
        }

        public int GetComponentsPerPixel(int canvasIndex)
        {
            var format = GetPixelFormat(canvasIndex);
            return format == PixelFormats.Rgba_8 || format == PixelFormats.Rgba_32F ? 4 : 1;
        }

        public int GetBytesPerComponent(int canvasIndex) => GetPixelFormat(canvasIndex) == PixelFormats.Rgba_8 ? 1 : 4;

        public bool IsHdr => Type != RenderTargetType.Ldr;

        public IntPtr GetData(int canvasIndex, int layerIndex) => buffers[canvasIndex, layerIndex];

        public Texture2D GetGpuData(int canvasIndex, int layerIndex) => null;

        public ulong GetMutexAcquire(int canvasIndex, int layerIndex)
        {
            ulong acquire;
            return mutexAcquires.TryGetValue((canvasIndex, layerIndex), out acquire) ? acquire : 0;
        }

        public object GetMutexLockObject() => mutexLock;

        public void SetMutexAcquire(ulong acquire, int canvasIndex, int layerIndex) => mutexAcquires[(canvasIndex, layerIndex)] = acquire;

        public RenderLayers ActiveCanvas
        {
            get => Canvas(ActiveCanvasIndex);
            set => ActiveCanvasIndex = Math.Max(0, canvases.IndexOf(value));
        }

        public int ActiveCanvasIndex { get; set; }

        public RenderLayers Canvas(int canvasIndex) => canvases[canvasIndex];

        public void SetSingleCanvas(RenderLayers renderLayer) => SetCanvases(new List<RenderLayers> { renderLayer });

        public void SetMultiCanvases(RenderLayers renderLayers) =>
            SetCanvases(Enum.GetValues(typeof(RenderLayers)).Cast<RenderLayers>().Where(l => l != RenderLayers.None && renderLayers.HasFlag(l)).Distinct().ToList());

        public int Descaling { get; set; }

        public bool Stereo
        {
            get => stereo;
            set
            {
                stereo = value;
                Allocate();
            }
        }

        public int DescaledWidth => Width / Math.Max(1, Descaling);

        public int DescaledHeight => Height / Math.Max(1, Descaling);

        public void SetSize(int width, int height)
        {
            Width = width;
            Height = height;
            Allocate();
        }

        public bool ToonEnabled { get; set; }

        public RenderLayers ToonBaseCanvas { get; set; }

        public Color3F ToonEdgeColor { get; set; }

        public float ToonDetailLevel { get; set; }

        public void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel)
        {
            ToonEnabled = enabled;
            ToonBaseCanvas = baseCanvas;
            ToonEdgeColor = edgeColor;
            ToonDetailLevel = detailLevel;
        }

        public CameraPostprocessingData PostProcessing { get; set; }

        public void DisposeTarget() => Free();

        public bool DenoiserEnabled { get; set; }

        public int DenoiserStartPass { get; set; }

        public void UpdateDenoiserEnabled()
        {
        }

        /// <summary>
        /// Fills every layer: colour canvases with the colour, alpha with its alpha, depth and object ids with 0.
        /// </summary>
        public void Fill(Color4F color)
        {
            lock (mutexLock)
            {
                for (int canvas = 0; canvas < buffers.GetLength(0); canvas++)
                {
                    for (int layer = 0; layer < buffers.GetLength(1); layer++)
                    {
                        Fill(canvas, layer, color);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the pixels of a target of the same layout (IRenderTargetBuffer).
        /// </summary>
        public void StoreFromRenderTarget(IRenderTarget renderTarget)
        {
            var source = (StandInRenderTarget)renderTarget;
            lock (mutexLock)
            {
                canvases = source.canvases.ToList();
                stereo = source.stereo;
                Width = source.Width;
                Height = source.Height;
                Allocate();
                for (int canvas = 0; canvas < buffers.GetLength(0); canvas++)
                {
                    for (int layer = 0; layer < buffers.GetLength(1); layer++)
                    {
                        var bytes = new byte[BufferSize(canvas)];
                        Marshal.Copy(source.GetData(canvas, layer), bytes, 0, bytes.Length);
                        Marshal.Copy(bytes, 0, buffers[canvas, layer], bytes.Length);
                    }
                }
            }
        }

        public void Dispose() => Free();

        private void SetCanvases(List<RenderLayers> layers)
        {
            canvases = layers.Count > 0 ? layers : new List<RenderLayers> { RenderLayers.Beauty };
            ActiveCanvasIndex = 0;
            Allocate();
        }

        private int BufferSize(int canvasIndex) => Width * Height * GetComponentsPerPixel(canvasIndex) * GetBytesPerComponent(canvasIndex);

        private void Allocate()
        {
            lock (mutexLock)
            {
                Free();
                buffers = new IntPtr[canvases.Count, GetLayerCount(0)];
                for (int canvas = 0; canvas < buffers.GetLength(0); canvas++)
                {
                    for (int layer = 0; layer < buffers.GetLength(1); layer++)
                    {
                        buffers[canvas, layer] = Marshal.AllocHGlobal(Math.Max(1, BufferSize(canvas)));
                        Fill(canvas, layer, new Color4F(0, 0, 0, 0));
                    }
                }
            }
        }

        private void Fill(int canvas, int layer, Color4F color)
        {
            var format = GetPixelFormat(canvas);
            int pixels = Width * Height;
            if (format == PixelFormats.Rgba_8)
            {
                var pixel = new[] { ToByte(color.r), ToByte(color.g), ToByte(color.b), ToByte(color.a) };
                var bytes = new byte[pixels * 4];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = pixel[i % 4];
                }

                Marshal.Copy(bytes, 0, buffers[canvas, layer], bytes.Length);
            }
            else if (format == PixelFormats.Rgba_32F)
            {
                var pixel = new[] { color.r, color.g, color.b, color.a };
                var floats = new float[pixels * 4];
                for (int i = 0; i < floats.Length; i++)
                {
                    floats[i] = pixel[i % 4];
                }

                Marshal.Copy(floats, 0, buffers[canvas, layer], floats.Length);
            }
            else
            {
                var floats = new float[pixels];
                if (format == PixelFormats.Scalar_32F)
                {
                    for (int i = 0; i < floats.Length; i++)
                    {
                        floats[i] = color.a;
                    }
                }

                Marshal.Copy(floats, 0, buffers[canvas, layer], floats.Length);
            }
        }

        private static byte ToByte(float value) => (byte)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f);

        private void Free()
        {
            foreach (var buffer in buffers)
            {
                Marshal.FreeHGlobal(buffer);
            }

            buffers = new IntPtr[0, 0];
        }
    }
}
