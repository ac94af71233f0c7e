/*
 * Presents the renderer's output as a single-buffer render target. Construction adds the frame
 * buffer that matches the target type to the scene data. Size changes write the resolution into
 * the scene data, and each such change publishes a scene-data event. Pixels are read through a
 * lazily created buffer object that is refilled from this target on every GetData call. The layer
 * count set through SetBufferTarget multiplies the rendered height.
 */
using LANLETRA.ProRender.Engine.Core;
using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Events;
using Daldarix.Common.Interfaces.Neuray;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizRenderTarget : IRenderTarget
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool IsFloat => false;
        public bool IsHDR => Type == RenderTargetType.Hdr;
        public RenderTargetType Type { get; }

        private RprRenderer Renderer { get; }
        private RprVizContext Context { get; }
        private SceneData SceneData { get; }
        private RprVizRenderTargetBuffer _buffer;
        private IEventAggregator Events { get; }

        /// <summary>
        /// SetSize uses this to scale the height, so SetBufferTarget must run before sizing to take
        /// effect.
        /// </summary>
        private int _layerCount = 1;

        public RprVizRenderTarget(RenderTargetType type, RprVizContext context)
        {
            Type = type;
            Context = context;
            Renderer = context.Renderer;
            SceneData = context.SceneData;
            Events = context.Events;
            UpdateFrameBuffers();
        }

        public void ClearBuffer(int bufferIndex)
        {
            throw new System.NotSupportedException();
        }

        public void Dispose()
        {
            if (_buffer != null) _buffer.Dispose();
        }

        public int GetBufferCount()
        {
            return 1;
        }

        public nint GetData(int bufferIndex, int layerIndex)
        {
            if (_buffer == null)
            {
                _buffer = new RprVizRenderTargetBuffer(Context);
            }
            // The buffer is refilled on every read, so each call reflects the latest render.
            _buffer.StoreFromRenderTarget(this, false);
            return _buffer.GetData(bufferIndex, layerIndex);
        }

        public int GetDescaling()
        {
            return 0;
        }

        public int GetLayerCount(int bufferIndex)
        {
            return _layerCount;
        }

        public void SetBufferTarget(int bufferIndex, string bufferResult, int layerCount)
        {
            _layerCount = layerCount;
        }

        public void SetDescaling(int factor)
        {
            // A factor above 1 passes true, and a factor of 1 or less passes false.
            Renderer.SetInteractive(factor > 1, 1.0f);
        }

        public void SetSize(int width, int height)
        {
            // Non-positive or unchanged sizes are ignored and publish nothing. For example,
            // 800×600 with 2 layers sets the scene resolution to 800×1200 with a height scale of
            // 2.
            if (width <= 0 || height <= 0 || (width == Width && height == Height)) return;
            SceneData.Resolution.Width = (uint)width;
            SceneData.Resolution.Height = (uint)height * (uint)_layerCount;
            SceneData.Resolution.HeightScale = _layerCount;
            Changed();
            Width = width;
            Height = height;
        }

        public void Reset()
        {
        }

        private void UpdateFrameBuffers()
        {
            // Works on a copy so that the scene data is replaced, and an event sent, only when the
            // buffer list actually changes; an Hdr target adds no buffer here.
            FrameBuffersData frameBuffers = SceneData.FrameBuffers.Copy();
            switch (Type)
            {
                case RenderTargetType.Ldr:
                    frameBuffers.Add(new FrameBufferData(FrameBufferType.Color, true, true));
                    break;
                case RenderTargetType.Normal:
                    frameBuffers.Add(new FrameBufferData(FrameBufferType.Normal, false, true));
                    break;
                case RenderTargetType.Depth:
                    frameBuffers.Add(new FrameBufferData(FrameBufferType.ZValue, false, true));
                    break;
            }
            if (!frameBuffers.Equals(SceneData.FrameBuffers))
            {
                SceneData.FrameBuffers = frameBuffers;
                Changed();
            }
        }

        private void Changed()
        {
            Events.Publish(new SceneDataChanged(SceneData));
        }
    }
}
