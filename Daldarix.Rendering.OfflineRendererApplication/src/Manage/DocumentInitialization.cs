/*
 * Builds an offline render job from command-line options or from a definition received over TCP,
 * then loads the project it names. DoInitialization writes the settings into the shared render
 * definition provider. DoDocumentLoading later reads the filename and animation time from that
 * same provider, so it depends on DoInitialization (or the TCP exchange) having filled them first.
 * It then loads the project and appends every camera or configuration when -allcameras or
 * -allconfigurations is present. Both methods report bad input on the console and return false;
 * malformed numbers or enum names throw instead.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

using Daldarix.Cloud.Common;
using Daldarix.Common.AppFramework.Environment;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Playback;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.Rendering.RenderExecutors.Manage;


namespace Daldarix.Rendering.OfflineRendererApplication.Manage
{
    /// <summary>
    /// Prepares the project document for an offline render: loads the input named in the render
    /// output settings, sets the animation time, and queues cameras or configurations requested on
    /// the command line.
    /// </summary>
    public class DocumentInitialization
    {
        #region Constructors (1)

        /// <summary>
        /// The communication manager is used only when the render definition comes over -tcp.
        /// </summary>
        public DocumentInitialization(CommandLine commandLine, IProjectDocument projectDocument, IRenderDefinitionProv renderDefinitionProv, OfflineCommunicationManagement offlineCommunicationManagement, IAnimationPlaybackManager animationPlaybackManager, IDataProvider dataProvider)
        {
            // Only stores references; no file, console or network work happens until one of the Do
            // methods is called.
            this.commandLine = commandLine;
            this.animationPlaybackManager = animationPlaybackManager;
            this.projectDocument = projectDocument;
            _renderDefinitionProv = renderDefinitionProv;
            _offlineCommunicationManagement = offlineCommunicationManagement;
            _dataProvider = dataProvider;
        }

        #endregion Constructors

        #region Methods (3)

        // Public Methods (2) 

        public bool DoDocumentLoading()
        {
            // An input path with an extension is treated as a packaged project file; one without
            // is treated as an unpacked project folder, so a folder whose name contains a dot
            // takes the file branch.
            if (Path.HasExtension(_renderDefinitionProv.RenderOutputSettings.Filename))
            {
                if (!File.Exists(_renderDefinitionProv.RenderOutputSettings.Filename))
                {
                    Console.Out.WriteLine("Cannot find input file for rendering: '" + _renderDefinitionProv.RenderOutputSettings.Filename + "'.");
                    // Returning false leaves the document unloaded and the time untouched; the
                    // missing input is only reported on the console.
                    return false;
                }
                projectDocument.LoadProjectFile(_renderDefinitionProv.RenderOutputSettings.Filename, false);
            }
            else
            {
                if (!Directory.Exists(_renderDefinitionProv.RenderOutputSettings.Filename))
                {
                    Console.Out.WriteLine("Cannot find input folder for rendering: '" + _renderDefinitionProv.RenderOutputSettings.Filename + "'.");
                    return false;
                }
                projectDocument.LoadUnpackagedProjectData(_renderDefinitionProv.RenderOutputSettings.Filename);
            }

            // When the requested time is zero, the current time is first moved away from zero, so
            // that setting it back to zero is a real change rather than a repeat of the current
            // value.
            if (_renderDefinitionProv.RenderOutputSettings.AnimationTime == 0f)
            {
                animationPlaybackManager.CurrentTime = 0.01f;
            }
            // This always runs, so the final time is always the value from the render output
            // settings.
            animationPlaybackManager.CurrentTime = _renderDefinitionProv.RenderOutputSettings.AnimationTime;

            // Only the presence of the option matters; any value given with it is ignored.
            if (commandLine.GetOption("allcameras") != null)
            {
                // Flattens the cameras of every world into one sequence; a project with no worlds
                // or no cameras adds nothing.
                var cams = _dataProvider.Project.Worlds.SelectMany(world => world.Cameras, (world, camera) => camera);
                // AddRange appends to the cameras already requested, so a camera listed explicitly
                // may appear twice.
                _renderDefinitionProv.RenderOutputSettings.OutputSettings.Cameras.AddRange(cams.Select(c => c.Guid));
            }

            // Checked independently of -allcameras, so both options can be given together; like
            // that one, only its presence is tested.
            if (commandLine.GetOption("allconfigurations") != null)
            {
                // As with cameras, every configuration is appended after any already listed,
                // without removing duplicates.
                _renderDefinitionProv.RenderOutputSettings.OutputSettings.Configurations.AddRange(_dataProvider.Project.Configurations.Select(c => c.Guid));
            }

            // Reaching here means only that the input path existed; nothing the load calls do
            // turns this result into false.
            return true;
        }

        /// <summary>
        /// Fills the render definition: with -tcp from the dispatcher that connects to that port,
        /// else from the command line. Without either a -file, the usage is printed.
        /// </summary>
        public bool DoInitialization()
        {
            // GetOption yields null when the option is absent, otherwise the list of values that
            // followed it, which may be empty.
            var tcp = commandLine.GetOption("tcp");
            if (tcp != null)
            {
                int port;
                // For example, "-tcp 9000" gives port 9000, while a bare "-tcp" or "-tcp abc"
                // prints the usage and fails.
                if (tcp.Count == 0 || !int.TryParse(tcp[0], out port))
                {
                    SpewUsage();
                    return false;
                }

                log.Info("Waiting for the render definition on port " + port + ".");
                // The && short-circuits: if listening on the port fails, the blocking handler is
                // never entered. In TCP mode every other option below is ignored, because this
                // method returns here.
                return _offlineCommunicationManagement.InitializeListeningOnTcpPort(port)
                       && _offlineCommunicationManagement.HandlePreRenderingEventsBlocking();
            }

            // -file is consulted only when -tcp is absent, and only its first value is used.
            var file = commandLine.GetOption("file");
            if (file == null || file.Count == 0)
            {
                SpewUsage();
                return false;
            }

            var settings = _renderDefinitionProv.RenderOutputSettings;
            var device = _renderDefinitionProv.DeviceConfiguration;
            settings.Filename = file[0];
            // For "C:\scenes\car.bif" the project name and the default job name both become "car";
            // -out below may replace the job name.
            settings.ProjectName = Path.GetFileNameWithoutExtension(file[0]);
            settings.OutputSettings.JobName = settings.ProjectName;

            var option = commandLine.GetOption("out");
            if (option != null && option.Count > 0)
            {
                // For "-out renders/shot1.png" the folder is the full path of "renders", the job
                // name is "shot1", and ".png" selects the image format. Without an extension, the
                // image format keeps its previous value.
                settings.OutputSettings.OutputFolder = Path.GetDirectoryName(Path.GetFullPath(option[0]));
                settings.OutputSettings.JobName = Path.GetFileNameWithoutExtension(option[0]);
                if (Path.HasExtension(option[0]))
                    settings.MediaSettings.ImageFormat = Path.GetExtension(option[0]).ToLowerInvariant().GetOutputFormat();
            }

            // Both width and height are needed; a single value leaves the size unchanged. A value
            // that is not a non-negative integer makes uint.Parse throw.
            if ((option = commandLine.GetOption("res")) != null && option.Count > 1)
            {
                settings.SizeSettings.ReferenceWidthPixels = uint.Parse(option[0], CultureInfo.InvariantCulture);
                settings.SizeSettings.ReferenceHeightPixels = uint.Parse(option[1], CultureInfo.InvariantCulture);
            }

            // -frames takes precedence: when both it and -time are given, -time is never read.
            if ((option = commandLine.GetOption("frames")) != null && option.Count > 0)
            {
                settings.QualitySettings.TerminationCriterion = RefineUntils.FrameCount;
                settings.QualitySettings.FrameCount = uint.Parse(option[0], CultureInfo.InvariantCulture);
            }
            else if ((option = commandLine.GetOption("time")) != null && option.Count > 0)
            {
                settings.QualitySettings.TerminationCriterion = RefineUntils.TimeLimit;
                // Seconds are converted to milliseconds, so "-time 90" stores 90000.
                settings.QualitySettings.RenderMilliseconds = long.Parse(option[0], CultureInfo.InvariantCulture) * 1000;
            }

            // If both engine switches are present, ProRender wins because it is assigned last;
            // with neither, the engine stays as it was.
            if (commandLine.GetOption("stellar") != null)
                settings.RenderEngine = RenderEngine.Stellar;
            if (commandLine.GetOption("prorender") != null)
                settings.RenderEngine = RenderEngine.ProRender;

            // Enum.Parse here ignores case, and an unrecognised name throws ArgumentException
            // rather than falling back to a default.
            if ((option = commandLine.GetOption("renderer")) != null && option.Count > 0)
                settings.QualitySettings.RenderingMethod = (RenderingMethodEnum)Enum.Parse(typeof(RenderingMethodEnum), option[0], true);
            if ((option = commandLine.GetOption("tilingStrategy")) != null && option.Count > 0)
                settings.TilingStrategy = (TilingStrategy)Enum.Parse(typeof(TilingStrategy), option[0], true);

            // Always assigned, so leaving the option out resets the flag to false, unlike -denoise
            // or -includeAlpha, which only ever set true.
            settings.DeleteFileWhenComplete = commandLine.GetOption("delWhenDone") != null;
            // The invariant culture means a dot is always the decimal separator, e.g. "1.5".
            // DoDocumentLoading later applies this value.
            if ((option = commandLine.GetOption("attime")) != null && option.Count > 0)
                settings.AnimationTime = float.Parse(option[0], CultureInfo.InvariantCulture);

            // -animation <first frame> <last frame> <video y/n> <frames per second>, the first frame counted from 1.
            if ((option = commandLine.GetOption("animation")) != null && option.Count > 3)
            {
                // For "-animation 1 48 y 24" the start is (1-1)/24 = 0 s and the end is 48/24 = 2
                // s. Frame n thus starts at (n-1)/fps and the last frame ends at n/fps. With fewer
                // than four values, the whole option is ignored.
                var fps = float.Parse(option[3], CultureInfo.InvariantCulture);
                settings.CaptureMode = RenderOutputCaptureMode.Animation;
                settings.AnimationFramesPerSecond = fps;
                settings.AnimationSettings.AnimationStartTime = TimeSpan.FromSeconds((int.Parse(option[0], CultureInfo.InvariantCulture) - 1) / fps);
                settings.AnimationSettings.AnimationEndTime = TimeSpan.FromSeconds(int.Parse(option[1], CultureInfo.InvariantCulture) / fps);
                // Only the exact string "y" selects video; "Y", "yes" or anything else gives an
                // image sequence.
                settings.AnimationSettings.AnimationType = option[2] == "y" ? RenderOutputAnimationType.Video : RenderOutputAnimationType.ImageSequence;
                // -animExtension is read only inside this branch, so without a valid -animation it
                // has no effect.
                if ((option = commandLine.GetOption("animExtension")) != null && option.Count > 0)
                    settings.MediaSettings.VideoFormat = (AnimationOutputFormats)Enum.Parse(typeof(AnimationOutputFormats), option[0], true);
            }
            else if (commandLine.GetOption("panoramic") != null)
            {
                // The capture modes form a priority chain: animation, then panoramic, then
                // panoturntable. When none applies, CaptureMode keeps its previous value.
                settings.CaptureMode = RenderOutputCaptureMode.Panoramic;
            }
            else if (commandLine.GetOption("panoturntable") != null)
            {
                settings.CaptureMode = RenderOutputCaptureMode.Panoturntable;
            }

            // The integer is cast straight to the RenderLayers flags, so it is a bit combination;
            // the cast itself rejects no value.
            if ((option = commandLine.GetOption("outputpasses")) != null && option.Count > 0)
                settings.QualitySettings.RenderPassesOptions = (RenderLayers)int.Parse(option[0], CultureInfo.InvariantCulture);
            if (commandLine.GetOption("denoise") != null)
                settings.QualitySettings.DenoiserEnabled = true;
            if (commandLine.GetOption("includeAlpha") != null)
                settings.MediaSettings.IncludeAlpha = true;

            // All three values are required. With fewer, none of the material fields is touched.
            if ((option = commandLine.GetOption("materials")) != null && option.Count > 2)
            {
                settings.MaterialsFile = option[0];
                settings.MaterialsLocation = option[1];
                settings.MaterialsTarget = option[2];
            }

            // This option can only disable the CPU; nothing here sets IsCpuEnabled back to true.
            if (commandLine.GetOption("nocpu") != null)
                device.IsCpuEnabled = false;
            // Both loads are parsed as floats with the invariant culture. Any range is left to
            // whoever reads the device configuration.
            if ((option = commandLine.GetOption("cpuload")) != null && option.Count > 0)
                device.CpuLoad = float.Parse(option[0], CultureInfo.InvariantCulture);
            if ((option = commandLine.GetOption("maxCpuload")) != null && option.Count > 0)
                device.MaximumCpuLoad = float.Parse(option[0], CultureInfo.InvariantCulture);

            // Either list alone is enough to replace the GPU device list; the missing one is
            // treated as empty.
            var enabledGpus = commandLine.GetOption("enabledGpus");
            var disabledGpus = commandLine.GetOption("disabledGpus");
            if (enabledGpus != null || disabledGpus != null)
            {
                // Enabled ids come first, then disabled ones, so "-enabledGpus 0 2 -disabledGpus
                // 1" yields 0 on, 2 on, 1 off. An id given in both lists appears twice, and the
                // previous list is discarded entirely.
                device.GpuDevices = (enabledGpus ?? new string[0]).Select(id => new GpuDevice { Id = uint.Parse(id, CultureInfo.InvariantCulture), IsEnabled = true })
                    .Concat((disabledGpus ?? new string[0]).Select(id => new GpuDevice { Id = uint.Parse(id, CultureInfo.InvariantCulture), IsEnabled = false }))
                    .Cast<IGpuDevice>().ToList();
            }

            // True means the settings were written; parse errors above surface as exceptions, not
            // as false.
            return true;
        }

        /// <summary>
        /// Prints the command-line options and their arguments to the console; it does not check
        /// them.
        /// </summary>
        private void SpewUsage()
        {
            Console.Out.WriteLine("Commandline parameters: ");
            Console.Out.WriteLine("  -renderDef <inputfilename>            Set input RenderDefinition file.");
            Console.Out.WriteLine("  -renderSettings <inputfilename>       Set input RenderOutputSettings file.");
            Console.Out.WriteLine("  -file <inputfilename (bif)>           Set input BIF file.");
            Console.Out.WriteLine("  -out <outputimage>                    Set output image filename.");
            Console.Out.WriteLine("  -renderer <Fast / Cluster / Accurate> Sets desired renderer");
            Console.Out.WriteLine("  -res <x> <y>                          Set resolution.");
            // Tabs, not spaces, pad this line and the panoramic lines, so their description column
            // depends on the console's tab stops.
            Console.Out.WriteLine("  -delWhenDone\t " +
                                  "\t                   Deletes output file when complete (?)");
            Console.Out.WriteLine("  -frames <framecount>                  Set rendering by frame count.");
            Console.Out.WriteLine("  -time <time in seconds>               Set rendering by time, counted in seconds.");
            Console.Out.WriteLine("  -log <log filename>                   Enable Render Logging.");
            Console.Out.WriteLine("  -notray                               Disables the system tray icon.");
            Console.Out.WriteLine("  -nocpu                                Disables rendering using the CPU.");
            Console.Out.WriteLine("  -cpuload <x>                          A positive integer that sets the number of CPU threads. Allowed is a value between 1 and the number of logical processors.");
            Console.Out.WriteLine("  -nogpu                                Disables rendering using the GPU.");
            Console.Out.WriteLine("  -enabledGpus <id1> <id2> ... <idN>    Specifically enable individual GPUs by listing their Device IDs.");
            Console.Out.WriteLine("  -disabledGpus <id1> <id2> ... <idN>   Specifically disable individual GPUs by listing their Device IDs.");
            Console.Out.WriteLine("  -tilingStrategy <Disable / Optimistic / Default / Conservative For large renders, enables tiling.");
            Console.Out.WriteLine("  -caustics                             Enables caustic sampler.");
            Console.Out.WriteLine("  -attime                               Set the animation time to set before rendering.");
            Console.Out.WriteLine("  -turntable <start> <end> <frames>     Do a multi frame turntable rendering.");
            Console.Out.WriteLine("  -animation <start> <end> <frames>     Do a multi frame animation rendering.");
            Console.Out.WriteLine("  -allcameras                           Render every camera into a unique directory.");
            Console.Out.WriteLine("  -skystudy <hour> <endhour> <frames>   Render with a physical sky model for a sequence of time.");
            Console.Out.WriteLine("  -tcp <pipename>                       Listen on a tcp port for bidirectional communication.");
            Console.Out.WriteLine("  -outputpasses <passesflags>           Render passes enum designating what passes to render.");
            Console.Out.WriteLine("  -panoramic\t\t\t\t\t\t\t" +
                                  "   Produce a spherical 360 view of the scene");
            Console.Out.WriteLine("  -panoturntable\t\t\t\t\t\t" +
                                  "   Produce a series of frames, rendered as a 360 arc around the target");
            Console.Out.WriteLine("  -denoise <passcount>                  Pass at which to enable denoiser");
            Console.Out.WriteLine("  -includeAlpha                         Render transparency in formats that support them");
            Console.Out.WriteLine("  -materials <materials filepath> <materials location filepath> <materials targets> Override materials on material targets from list of materials");
        }

        #endregion Methods

        #region Fields (1)

        /// <summary>
        /// The parsed argument source, queried by option name without the leading dash.
        /// </summary>
        readonly Daldarix.Common.AppFramework.Environment.CommandLine commandLine;
        readonly Daldarix.Common.DataModel.Manage.IProjectDocument projectDocument;

        readonly Daldarix.Rendering.RenderExecutors.Manage.OfflineCommunicationManagement _offlineCommunicationManagement;
        /// <summary>
        /// Shared target of DoInitialization and source for DoDocumentLoading; both its output
        /// settings and device configuration are modified in place.
        /// </summary>
        readonly Daldarix.Rendering.RenderExecutors.Manage.IRenderDefinitionProv _renderDefinitionProv;
        readonly Daldarix.Common.DataModel.Interfaces.IAnimationPlaybackManager animationPlaybackManager;
        readonly Daldarix.Common.DataModel.DataProvider.IDataProvider _dataProvider;

        /// <summary>
        /// Static, so one logger serves every instance; in this class it records only the TCP wait
        /// message.
        /// </summary>
        static readonly Daldarix.Common.Base.Diagnostics.ILog log = Daldarix.Common.Base.Diagnostics.LogManager.GetLogger();

        #endregion Fields
    }
}
