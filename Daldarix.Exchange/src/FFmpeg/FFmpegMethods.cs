using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Daldarix.Exchange.FFmpeg
{
    public class FFmpegMethods
    {
        /// <summary>
        /// Lock for synchronizing native FFmpeg calls, as they cannot run in parallel on the same FFmpeg DLL instance
        /// </summary>
        private static readonly object _ffmpegDecodeLock = new object();

        /// <summary>
        /// FFmpeg functions, all of them use dll<FFmpeg.dll>
        /// </summary>
        [DllImport("ffmpeg\\FFmpeg.dll")]
        static extern IntPtr GetFrames(string filename, double cacheTime, double seekTime, ref int decodedFrames, out IntPtr exceptionMsg);
        [DllImport("ffmpeg\\FFmpeg.dll")]
        static extern int GetVideoInfo(string filename, ref VideoInfostrct videoData, out IntPtr exceptionMsg);
        [DllImport("ffmpeg\\FFmpeg.dll")]
        static extern IntPtr GetFrameAtTime(string filename, double seekTime, out IntPtr exceptionMsg);
        [DllImport("ffmpeg\\FFmpeg.dll")]
        static extern void FreeFrameBuffers(IntPtr ptr, int framecounts);
        [DllImport("ffmpeg\\FFmpeg.dll")]
        static extern void FreeFrameBuffer(IntPtr ptr);


        /// <summary>
        /// To decode frame data from decoder for caching the frames to memory
        /// </summary>
        /// <param name="filename"> full path of the file</param>
        /// <param name="buffersize">buffer size of videodata [where videodata=(height*width*4)] </param>
        /// <param name="bufferStartTime">starttime to check for buffer frames</param>
        /// <param name="framesPixelDataList"> to store List of buffer frame data[data_size=videodata]</param>
        public void GetFrames(string filename, int buffersize, double bufferStartTime, out List<byte[]> framesPixelDataList)
        {

            // Holds the shared lock for the whole call, so only one native GetFrames runs at a
            // time across all instances.
            lock (_ffmpegDecodeLock)
            {
                // Assigned before any early return so callers always get a list, empty when the
                // file is missing or nothing decoded.
                framesPixelDataList = new List<byte[]>();

                if (!File.Exists(filename))
                {
                    return;
                }
                // Seconds of video decoded per call, starting at bufferStartTime.
                var cacheTime = 3;
                int decodedframeprt = 0;
                IntPtr exceptionMsg = new IntPtr();
                try
                {
                    IntPtr decodedframes = GetFrames(filename, (double)cacheTime, bufferStartTime, ref decodedframeprt, out exceptionMsg);

                    // Zero decoded frames means nothing to copy or free.
                    if (decodedframeprt != 0)
                    {
                        // The native result is an array of frame pointers; copy it first, then
                        // copy each frame.
                        IntPtr[] frames = new IntPtr[decodedframeprt];

                        Marshal.Copy(decodedframes, frames, 0, decodedframeprt);
                        for (int i = 0; i < frames.Length; i++)
                        {
                            // Each frame is assumed to hold at least buffersize bytes, e.g.
                            // 1920x1080x4 = 8294400.
                            byte[] pixelData = new byte[buffersize];
                            Marshal.Copy(frames[i], pixelData, 0, buffersize);
                            framesPixelDataList.Add(pixelData);
                        }
                        // Frees the native frames only after every frame has been copied into
                        // managed arrays.
                        FreeFrameBuffers(decodedframes, decodedframeprt);
                    }
                }
                catch (Exception)
                {
                    // exceptionMsg is whatever the native call set; it may still be zero if the
                    // failure came before or outside it.
                    Console.WriteLine(Marshal.PtrToStringAnsi(exceptionMsg));
                    throw;
                }
            }
        }

        /// <summary>
        /// To  get the general information of the video file
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="videoData">video details [framewidth,frameheight,fps,durationtime,pixelbuffer]</param>
        /// <param name="pixeldata">thumbnailpixeldata,to display a thumbnail on player</param>
        public void GetVideoInformation(string filename, ref VideoInfostrct videoData, out byte[] pixeldata)
        {
            string exceptionMsg = string.Empty;
            lock (_ffmpegDecodeLock)
            try
            {
                int decodedframe = GetVideoInfo(filename, ref videoData, out IntPtr exceptionMsgPtr);
                exceptionMsg = Marshal.PtrToStringAnsi(exceptionMsgPtr);
                // Computed as long so that large sizes are caught by the int.MaxValue check
                // instead of wrapping.
                long thumbnailSize = (long)videoData.Height * videoData.Width * 4;
                // pixeldata must be indexable by int, so the thumbnail is rejected when it has no
                // dimensions, no buffer or more than int.MaxValue bytes.
                if (videoData.Width <= 0 || videoData.Height <= 0 || thumbnailSize > int.MaxValue || videoData.ThumbnailpixelBuffer == IntPtr.Zero)
                {
                    pixeldata = null;
                    Console.WriteLine("File is not valid one  or " + exceptionMsg);
                    return;
                }
                pixeldata = new byte[(int)thumbnailSize];
                Marshal.Copy(videoData.ThumbnailpixelBuffer, pixeldata, 0, pixeldata.Length);
                // The thumbnail buffer is freed only after a successful copy; on the rejection
                // path it is not freed here.
                FreeFrameBuffer(videoData.ThumbnailpixelBuffer);
            }
            catch (Exception)
            {
                pixeldata = null;
                Console.WriteLine("File is not valid one  or " + exceptionMsg);
            }
        }

        /// <summary>
        /// To get the a specific frame of the given time stamp
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="time"> time stamp for frame to decode</param>
        /// <param name="pixeldata"> given frame pixel data to display on the player on specific timing</param>
        public void GetFrameAtTime(string filename, double time, ref byte[] pixeldata, out string ex)
        {
            lock (_ffmpegDecodeLock)
            try
            {
                // The caller must size pixeldata to the full frame, since exactly pixeldata.Length
                // bytes are copied.
                var frame = GetFrameAtTime(filename, time, out IntPtr exceptionmsg);
                ex = Marshal.PtrToStringAnsi(exceptionmsg);
                // The native side reports failure through the text "failed"; any other message,
                // including none, is treated as success.
                if(ex != "failed")
                {
                    Marshal.Copy(frame, pixeldata, 0, pixeldata.Length);
                    FreeFrameBuffer(frame);
                }
               
            }
            catch (Exception e)
            {
                // On exception ex carries the managed message instead of the native one.
                ex = e.Message;
                Console.WriteLine("File is not valid one  or " + e);
            }

        }

        /// <summary>
        /// Video Information skeleton which stores the frame data,
        /// </summary>
        public struct VideoInfostrct
        {
            //width of the video file<header>
            public int Width;
            // height of the video file<header>
            public int Height;
            //fps<header>
            public double FPS;
            //oveall time<header>
            public double Duration;
            //decoded data  buffersize->videodata size=(height*width*4)
            public IntPtr ThumbnailpixelBuffer;
        }
    }
}
