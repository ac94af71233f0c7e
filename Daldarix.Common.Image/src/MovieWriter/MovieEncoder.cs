/*
 * Turns a folder of numbered image frames into a video using an x264 executable located beside the
 * assembly. Matching frames are copied into a temporary folder under one six-digit name pattern,
 * and x264 reads them from there into a temporary output file. That file is then either moved to
 * the requested path or passed through an injector that adds spherical metadata, with top-bottom
 * stereo if requested. A finally block empties and removes the temporary folder, and the x264 path
 * is a static field shared with CanEncodeMovie.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using FileHelpers = Daldarix.Common.Base.General.FileHelpers;
using LongFile = Daldarix.Common.Base.General.LongFile;
using LongDirectory = Daldarix.Common.Base.General.LongDirectory;
using Path = System.IO.Path;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.MetadataInjector.Models.Atoms.UuidExtensions;
using static Daldarix.MetadataInjector.Models.Atoms.UuidExtensions.SphericalUuidExtension;
using Daldarix.MetadataInjector;
using Daldarix.MetadataInjector.Models;
using Daldarix.LocalizationResources;
using Daldarix.LocalizationResources.ApplicationsResources;

namespace Daldarix.Common.Image.MovieWriter
{
    public class MovieEncoder
    {
        private static readonly ILog _log = LogManager.GetLogger();
        
        static string _x264Path = null;

        /// <summary>
        /// Width of the zero-padded frame number in copied file names.
        /// </summary>
        public static byte NumberOfDigits => 6;

        /// <summary>
        /// Largest frame number that fits in NumberOfDigits digits: 10^6 − 1 = 999999.
        /// </summary>
        public static int MaxNumberOfFrames => (int)Math.Pow(10, NumberOfDigits)-1;
 
        public MovieEncoder()
        {
            SetX264Path();
        }

        static private void SetX264Path()
        {
            _x264Path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "x264.exe");
        }

        public bool EncodeMovie( MovieEncoderSettings settings )
        {
            // Created outside the try so the finally block can always reach it for cleanup.
            var tempProjectDir = FileHelpers.CreateTempFolder();
            // The temporary output keeps the extension of the requested output file.
            var tempProjectFile = Path.Combine(tempProjectDir, "tempMovieProject" + Path.GetExtension(settings.OutputFilePath));
            var stereoMode = string.Empty;
            
            string ext = string.Empty;

            try
            {
                _log.Debug("Copying movie frames to temporary dir: " + tempProjectDir);
                LongDirectory.CreateDirectory(tempProjectDir);
                // Turns the caller's printf-style filter into a wildcard, so "frame_%06d.png"
                // becomes "frame_*.png"; only the exact %06d token is replaced.
                var movieFrames = LongDirectory.GetFiles(settings.ImagesPath, settings.Filter.Replace(String.Format("%0{0}d", NumberOfDigits), "*"));
                int frameCount = 1;
                // Frames are renumbered from 1 in the order GetFiles returns them, and that order
                // becomes the order of the video.
                foreach (var f in movieFrames)
                {
                    // The first frame's extension is used for every copy, so frames with other
                    // extensions are renamed to it.
                    if (string.IsNullOrWhiteSpace(ext))
                        ext = Path.GetExtension(f);

                    var newDest = Path.Combine(tempProjectDir, "tempMovieProject" + ext);

                    var frameNumberString = (frameCount++).ToString().PadLeft(NumberOfDigits, '0');
                    // Cuts off ext and inserts the padded number: frame 12 with ".png" becomes
                    // tempMovieProject_000012.png.
                    newDest = newDest.Substring(0, newDest.Length - ext.Length) + '_' + frameNumberString + ext;
                    LongFile.Copy(f, newDest);
                }

                // Produces tempMovieProject_%06d<ext>, the pattern x264 uses to read the renamed
                // frames.
                string filterString = string.Format("{0}_%0{1}d{2}", "tempMovieProject", NumberOfDigits, ext);
                string cmdString;

                if (settings.Is3DTopBottom)
                {
                    stereoMode = "--frame-packing 4";
                }

                using (var p = new Process())
                {
                    if(!string.IsNullOrEmpty(stereoMode))
                    {
                        // --crf 23 sets a constant quality level, and the input is the
                        // renamed-frame pattern inside the temporary folder.
                        cmdString = string.Format("--crf 23 -o \"{0}\" \"{1}\\{2}\" --fps {3} {4}", tempProjectFile, tempProjectDir, filterString, settings.FramesPerSecond, stereoMode );
                    }
                    else
                    {
                        cmdString = string.Format("--crf 23 -o \"{0}\" \"{1}\\{2}\" --fps {3}", tempProjectFile, tempProjectDir, filterString, settings.FramesPerSecond);
                    }
                    p.StartInfo = new ProcessStartInfo(_x264Path)
                    {
                        Arguments = cmdString,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        StandardOutputEncoding = Encoding.UTF8,
                        StandardErrorEncoding = Encoding.UTF8
                    };

                    _log.DebugFormat("Calling {0} with args: {1}", _x264Path, cmdString);

                    p.OutputDataReceived +=
                        (sender, eventArgs) =>
                        {
                            _log.DebugFormat("x264.exe stdout >> " + eventArgs.Data);
                        };
                    p.ErrorDataReceived +=
                        (sender, eventArgs) =>
                        {
                            _log.DebugFormat("x264.exe stderr >> " + eventArgs.Data);
                        };

                    p.Start();
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    // Waits with no timeout, so a hung x264 blocks this call.
                    p.WaitForExit();

                    _log.Debug("x264.exe terminated.");

                    // The existing output is deleted before the exit code is checked, so a failed
                    // encode still removes it.
                    if (LongFile.Exists(settings.OutputFilePath))
                        LongFile.Delete(settings.OutputFilePath);

                    // Without injection the temporary file is moved; if x264 produced nothing,
                    // only an error is logged and the exit code still decides the return value.
                    if (!settings.Inject360Metadata)
                    {
                        //move  output_file from temp loaction to specified folder
                        if (LongFile.Exists(tempProjectFile))
                            LongFile.Move(tempProjectFile, settings.OutputFilePath);
                        else
                            _log.Error("Could not find output file " + tempProjectFile);
                    }
                    else
                    {
                        var injector = new Injector();
                        // Marked mono unless top-bottom stereo was requested below.
                        SphericalMetadata uuidSpherical = new SphericalMetadata()
                        {
                            Spherical = true,
                            Stitched = true,
                            StitchingSoftware = ApplicationsResource.RA_SOLIDWORKS_Visualize_Offline_Renderer_Message,
                            StereoMode = StereoMode.mono
                        };

                        if (settings.Is3DTopBottom)
                        {
                            uuidSpherical.StereoMode = StereoMode.topbottom;
                        }

                        FileReference fileRefMp4 = injector.InjectSphericalMetadata(tempProjectFile, uuidSpherical);
                        // The injector saves a separate file at the output path, so the temporary
                        // file is deleted afterwards, and a failed delete is only logged.
                        injector.SaveFile(LongFile.ExtendPathIfNeeded(settings.OutputFilePath), fileRefMp4);
                        try
                        {
                            LongFile.Delete(tempProjectFile);
                        }
                        catch (Exception ex)
                        {
                            _log.Error("Could not delete temporary file.", ex);
                        }
                    }

                    // Success depends only on x264's exit code, not on whether the output was
                    // moved or saved.
                    return p.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the injector, is logged by message only and
                // returns false.
                _log.ErrorFormat("Error encoding movie - {0}",ex.Message);
                return false;
            }
            finally
            {
                try
                {
                    _log.Debug("Deleting temp directory "+tempProjectDir);
                    var dinfo = new System.IO.DirectoryInfo(tempProjectDir);
                    if (dinfo.Exists)
                    {
                        //explicitly delete the files instead. this way we can find out if there are
                        //files in the temp dir that we didn't put there.
                        foreach (var file in dinfo.EnumerateFiles())
                        {
                            file.Delete();
                        }
                        // Without recursion this throws IOException if anything remains, such as a
                        // subfolder; the catch logs that as a warning.
                        dinfo.Delete();
                    }
                                          
                }
                catch (System.IO.IOException ex)
                {
                    _log.Warn("Could not clean up temporary files!", ex);
                }
            }
        }

        /// <summary>
        /// Checks for x264.exe without constructing an encoder, resolving the static path first if
        /// no instance has set it yet.
        /// </summary>
        static public bool CanEncodeMovie()
        {
            if (_x264Path == null)
                SetX264Path();

            return System.IO.File.Exists(_x264Path);
        }
    }
}
