using System.Collections.Generic;

namespace Daldarix.Exchange.FFmpeg {
    /// <summary>
    /// This is the contract for video decoding. GetFrames returns up to buffersize frames starting
    /// at bufferStartTime. Buffering in chunks limits memory, because every frame is a full pixel
    /// array. GetFrameAtTime reports problems through its ex output instead of throwing, so callers
    /// should check ex before using pixeldata.
    /// </summary>
    public interface IFFmpegDecoder {
        /// <summary>
        /// Gets the Pixel data of all the frames from a video file
        /// </summary>
        /// <param name="filename">Video file</param>
        /// <param name="buffersize">Number of frames to be loaded in memory</param>
        /// <param name="bufferStartTime">Starttime of buffer</param>
        /// <param name="framesPixelDataList">List of Pixel data of the video</param>
        void GetFrames(string filename, int buffersize, double bufferStartTime, out List<byte[]> framesPixelDataList);

        /// <summary>
        /// Gets the Pixel data of all the Video
        /// </summary>
        /// <param name="filename">Video file</param>
        /// <param name="videoData">VideoInformation</param>
        /// <param name="pixeldata">Pixel data of the thumbnail</param>
        void GetVideoInformation(string filename, ref VideoInfostrct videoData, out byte[] pixeldata);

        /// <summary>
        /// Gets the Pixel data of the frame at given time from a video file
        /// </summary>
        /// <param name="filename">Video file</param>
        /// <param name="time">time at which to take the snapshot</param>
        /// <param name="pixeldata">Pixel data of the thumbnail</param>
        void GetFrameAtTime(string filename, double time, ref byte[] pixeldata, out string ex);
    }
}
