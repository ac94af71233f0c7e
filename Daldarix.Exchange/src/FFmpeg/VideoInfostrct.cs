/*
 * Mutable struct carrying video size, frame rate, duration and a raw thumbnail pointer.
 */
using System;

namespace Daldarix.Exchange.FFmpeg {
    public struct VideoInfostrct {
        public int Width;

        public int Height;
        public double FPS;//frames per second
        public double Duration;

        public IntPtr ThumbnailpixelBuffer;
    }
}
