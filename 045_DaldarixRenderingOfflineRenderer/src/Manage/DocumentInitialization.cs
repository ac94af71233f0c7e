using System;
using System.IO;
using System.Linq;

using Daldarix.Common.AppFramework.Environment;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Playback;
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
        /// The communication manager and log are stored but not used by the methods shown here.
        /// </summary>
        public DocumentInitialization(CommandLine commandLine, IProjectDocument projectDocument, IRenderDefinitionProv renderDefinitionProv, OfflineCommunicationManagement offlineCommunicationManagement, IAnimationPlaybackManager animationPlaybackManager, IDataProvider dataProvider)
        {
            this.commandLine = commandLine;
            this.animationPlaybackManager = animationPlaybackManager;
            this.projectDocument = projectDocument;
            _renderDefinitionProv = renderDefinitionProv;
            _offlineCommunicationManagement = offlineCommunicationManagement;
            _dataProvider = dataProvider;
        }

        #endregion Constructors

        #region Methods (2)

        // Public Methods (1) 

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

            if (commandLine.GetOption("allconfigurations") != null)
            {
                // As with cameras, every configuration is appended after any already listed,
                // without removing duplicates.
                _renderDefinitionProv.RenderOutputSettings.OutputSettings.Configurations.AddRange(_dataProvider.Project.Configurations.Select(c => c.Guid));
            }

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

        readonly Daldarix.Common.AppFramework.Environment.CommandLine commandLine;
        readonly Daldarix.Common.DataModel.Manage.IProjectDocument projectDocument;

        readonly Daldarix.Rendering.RenderExecutors.Manage.OfflineCommunicationManagement _offlineCommunicationManagement;
        readonly Daldarix.Rendering.RenderExecutors.Manage.IRenderDefinitionProv _renderDefinitionProv;
        readonly Daldarix.Common.DataModel.Interfaces.IAnimationPlaybackManager animationPlaybackManager;
        readonly Daldarix.Common.DataModel.DataProvider.IDataProvider _dataProvider;

        static readonly Daldarix.Common.Base.Diagnostics.ILog log = Daldarix.Common.Base.Diagnostics.LogManager.GetLogger();

        #endregion Fields
    }
}
