/*
 * Runs an ffmpeg executable located beside this assembly up to twice per call. The first run
 * passes only the input, so ffmpeg prints the stream details, and the frame rate is parsed from
 * them. The second run writes the video's frames as numbered JPEG files into a freshly emptied
 * folder, using that rate. The rate is also returned through the ref parameter, and the executable
 * path sits in a static field that every constructor call sets.
 */
using Daldarix.Common.Base.Diagnostics;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Daldarix.Common.Image.MovieReader
{
    public class MovieDecoder
    {
        private static readonly ILog _log = LogManager.GetLogger();
        /// <summary>
        /// Shared by all instances and reset on each construction.
        /// </summary>
        static string _FFmpegPath = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public MovieDecoder()
        {
            SetFFmpegPath();
        }
        void SetFFmpegPath()
        {
            // Process.Start throws if no ffmpeg.exe exists in this directory.
            _FFmpegPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ffmpeg.exe");
        }

        /// <summary>
        /// Converts the video into frames
        /// </summary>
        /// <param name="filePath">Path of video</param>
        /// <param name="videoName">Name of video</param>
        /// <param name="outputFrameFolder">Folder to store frames</param>
        /// <param name="fps">FPS of video</param>
        public void MovieToFrames(string filePath, string videoName, string outputFrameFolder, ref float fps)
        {
            // A null path returns at once, leaving fps unchanged and running no process.
            if (filePath == null)
                return;

            string cmdString = $"-i \"{filePath}\"";

            // Both handlers append to this string with no separator between lines, which the fps
            // search below reads.
            string outputData = "";
            using (var p = new Process())
            {
                p.StartInfo = new ProcessStartInfo(_FFmpegPath)
                {
                    Arguments = cmdString,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };

                p.ErrorDataReceived +=
                    (sender, eventArgs) =>
                    {
                        // Data is null once a stream closes, so that last callback adds nothing.
                        if(eventArgs.Data != null)
                        {
                            _log.DebugFormat("ffmpeg.exe stderr >> " + eventArgs.Data);
                            outputData += eventArgs.Data;
                        } 
                    };

                p.OutputDataReceived +=
                    (sender, eventArgs) =>
                    {
                        if (eventArgs.Data != null)
                        {
                            _log.DebugFormat("ffmpeg.exe stdout >> " + eventArgs.Data);
                            outputData += eventArgs.Data;
                        }                          
                    };

                p.Start();
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // Waiting without a timeout also lets the redirected streams finish, so outputData
                // is complete after this call.
                p.WaitForExit();

                _log.Debug("x264.exe terminated.");

                var result = string.Empty;
                // Only the first " fps" counts; if it is missing, the method returns without
                // touching the frame folder.
                var x = outputData.IndexOf(" fps");
                if (x > 0)
                {
                    // Walks backwards from the character before " fps" to the previous space,
                    // collecting the number reversed: for "25.00 fps" it gathers "00.52", which
                    // Reverse turns back into "25.00".
                    for (var i = outputData.IndexOf(" fps") - 1; i > 0 && outputData[i] != ' '; i--)
                    {
                        result += outputData[i];
                    }
                    if (result != string.Empty)
                        Reverse(ref result);
                    // InvariantCulture reads the dot as the decimal separator on any locale; a
                    // token that is not a number makes float.Parse throw.
                    fps = float.Parse(result, CultureInfo.InvariantCulture);

                    // %d is ffmpeg's frame-number placeholder, so each frame gets its own numbered
                    // file under the video name.
                    string outPutFilePath = $"{outputFrameFolder}\\{videoName}-%d.jpg";
     
                    //DELETE OLD FRAMES
                    if (Directory.Exists(outputFrameFolder))
                    {
                        var directory = new DirectoryInfo(outputFrameFolder);
                        // Deletes the folder recursively, including files this method never wrote.
                        directory.Delete(true);
                    }

                    //If directory does not exist create it
                    Directory.CreateDirectory(outputFrameFolder);

                    //Convert given mp4 in output_frames folder
                    cmdString = $"-i \"{filePath}\" -y -qscale:v 0 -ss 00:00:00 -r {fps.ToString(CultureInfo.InvariantCulture)} \"{outPutFilePath}\"";
                    // -y overwrites existing files, -qscale:v 0 requests the best JPEG quality,
                    // and -r sets the output rate to the fps parsed above.
                    using (var pq = new Process())
                    {
                        pq.StartInfo = new ProcessStartInfo(_FFmpegPath)
                        {
                            Arguments = cmdString,
                            WindowStyle = ProcessWindowStyle.Hidden,
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true
                        };

                        pq.ErrorDataReceived +=
                        (sender, eventArgs) =>
                        {
                            // Output from this run is only logged, not collected, and
                            // end-of-stream callbacks with null data are logged as well.
                            _log.DebugFormat("ffmpeg.exe stderr >> " + eventArgs.Data);
                        };

                        pq.OutputDataReceived +=
                            (sender, eventArgs) =>
                            {
                                _log.DebugFormat("ffmpeg.exe stdout >> " + eventArgs.Data);
                            };

                        pq.Start();
                        pq.BeginOutputReadLine();
                        pq.BeginErrorReadLine();
                        pq.WaitForExit();
                    }
                }
                else
                {
                    return;
                }
            }
        }
        
        /// <summary>
        /// Reverse a given string
        /// </summary>
        /// <param name="s">Given string</param>
        public static void Reverse(ref string s)
        {
            // Reverses UTF-16 code units, which is enough for the digits and dot of a frame rate.
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            s = new string(charArray);
        }

    }
}
