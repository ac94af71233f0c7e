// Stand-in for the ProRender engine's frame buffers (LANLETRA.ProRender.Engine.FrameBuffers): the last pass's frame, one plain colour.
using System;
using LANLETRA.ProRender.Engine.Core.Rpr;
using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Maths;

namespace LANLETRA.ProRender.Engine.FrameBuffers
{
    public class RprFrameBufferSystem
    {
        private readonly object _lock = new object();
        private readonly RprFrameBufferAccessor _accessor = new RprFrameBufferAccessor();

        /// <summary>
        /// Runs access with the frame buffers held, so no pass changes them meanwhile.
        /// </summary>
        public void Acquire(Action<RprFrameBufferAccessor> access)
        {
            lock (_lock)
            {
                access(_accessor);
            }
        }

        /// <summary>
        /// A gradient background shows its top colour, opaque; a transparent one leaves the frame clear.
        /// </summary>
        public void Fill(int width, int height, BackgroundData background)
        {
            bool transparent = background.BackgroundType == BackgroundType.Transparent;
            Color top = background.TopGradientColor;
            lock (_lock)
            {
                _accessor.Resolution = new Point2(width, height);
                _accessor.Tile = new Rect2(new Point2(0, 0), new Point2(width - 1, height - 1));
                _accessor.Color = transparent ? new Color(0f, 0f, 0f, 0f) : new Color(top.R, top.G, top.B, 1f);
                _accessor.HasFrame = width > 0 && height > 0;
            }
        }
    }

    public class RprFrameBufferAccessor
    {
        internal Color Color;
        internal bool HasFrame;

        public Point2 Resolution { get; internal set; }

        /// <summary>
        /// The part of the frame the pixels cover; here always the whole frame.
        /// </summary>
        public Rect2 Tile { get; internal set; }

        /// <summary>
        /// No composite is set up; the outputs are read directly.
        /// </summary>
        public bool HasComposite(string name) => false;

        public RprFrameBufferData128 GetCompositeData128(string name, float[] pixels) => Frame(pixels, 0f, 0f, 0f, 0f);

        /// <summary>
        /// The transparency output holds the alpha in every channel.
        /// </summary>
        public RprFrameBufferData128 GetAovData128(Aov aov, float[] pixels)
        {
            switch (aov)
            {
                case Aov.Color:
                    return Frame(pixels, Color.R, Color.G, Color.B, Color.A);
                case Aov.Transparency:
                    return Frame(pixels, Color.A, Color.A, Color.A, Color.A);
                default:
                    return Frame(pixels, 0f, 0f, 0f, 0f);
            }
        }

        /// <summary>
        /// RGBA floats of the tile, row by row; the given array is reused when it has the size.
        /// </summary>
        private RprFrameBufferData128 Frame(float[] pixels, float r, float g, float b, float a)
        {
            if (!HasFrame) return new RprFrameBufferData128();
            int length = Tile.Size.X * Tile.Size.Y * 4;
            if (pixels == null || pixels.Length != length) pixels = new float[length];
            for (int i = 0; i < length; i += 4)
            {
                pixels[i] = r;
                pixels[i + 1] = g;
                pixels[i + 2] = b;
                pixels[i + 3] = a;
            }
            return new RprFrameBufferData128 { Pixels = pixels, Width = Tile.Size.X, Height = Tile.Size.Y, IsValid = true };
        }
    }

    public class RprFrameBufferData128 : IDisposable
    {
        public float[] Pixels { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsValid { get; set; }

        public void Dispose()
        {
            Pixels = null;
            IsValid = false;
        }
    }
}
