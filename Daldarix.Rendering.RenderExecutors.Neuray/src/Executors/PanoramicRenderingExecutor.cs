/*
 * Renders the six faces of a cube around the current camera position and, for stereo cameras,
 * turns them into a browsable panorama using an embedded tool set. Perform makes a fresh output
 * folder, caches and overrides the camera in PrepareCamera, and renders each face through
 * RenderView and the inherited RenderAndSave. ResetCamera then restores the cached state, even
 * when a step throws. Saved images arrive through DoInbetweenFrameStuff, which writes them under
 * the face names in order and returns false after the sixth. CreateWebPage unpacks the tools,
 * converts the faces into one sphere texture, builds the page with external batch files and starts
 * a local viewer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.OfflineRendererResources;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Manage;

namespace Daldarix.Rendering.RenderExecutors.Executors
{
    public class PanoramicRenderingExecutor : CommonRenderingExecutor
    {
        /// <summary>
        /// Face names in render order: indices 0 to 5 match RenderFrames' views 1 to 6, and
        /// DoInbetweenFrameStuff assigns saved images to them in the same order.
        /// </summary>
        private static readonly string[] fileNames = {"front.jpg", "right.jpg", "back.jpg", "left.jpg", "up.jpg", "down.jpg"};
        /// <summary>
        /// Passed to the conversion instead of fileNames when the camera's stereo mode is
        /// StereoAnaglyph.
        /// </summary>
        private static readonly string[] fileNamesAnaglyph = { "front_anaglyph.jpg", "right_anaglyph.jpg", "back_anaglyph.jpg", "left_anaglyph.jpg", "up_anaglyph.jpg", "down_anaglyph.jpg" };

        private readonly ICameraDataModel camera;
        protected IUndoRedoManager changer;
        protected readonly OfflineCommunicationManagement OfflineCommunicationManagement;
        protected readonly NextFrameCommandStore nextFrameCommandStore;
        protected readonly IPositionChanger posChanger;
        protected readonly IProjectCurrents projectCurrents;
        protected readonly ISystemTrayIcon systemTrayIcon;
        /// <summary>
        /// The fields from _aspectRatio to _target hold the camera state that PrepareCamera caches
        /// and ResetCamera writes back.
        /// </summary>
        private Float2 _aspectRatio;
        private CameraTypes _cameraType;
        private bool _isAimable;
        private Matrix34 _position;
        private Matrix34 _target;
        private float _perspectiveVFieldOfView;
        /// <summary>
        /// Count of face images saved so far, and also the index into fileNames for the next save.
        /// </summary>
        private int imageNumber;
        /// <summary>
        /// Folder the VrPano zip was unpacked into. CreateOutputFolder sets it to null, and it
        /// stays null until LoadKrPano succeeds.
        /// </summary>
        private string krPanoPath;
        /// <summary>
        /// Output folder of the current run. CreateOutputFolder sets it, and derived executors also
        /// use it for their own file names.
        /// </summary>
        protected string outputPath;
        private string name;

        public PanoramicRenderingExecutor(
            IPositionChanger posChanger,
            OfflineRenderingStatus status,
            IRenderExecutorExecutorContext viewContext,
            IRenderDefinitionProvider renderDefinitionProvider,
            IDelayedBatchOperator delayedBatchOperator,
            IDataProvider dataProvider,
            IUndoRedoManager changer,
            OfflineImageSaving offlineImageSaving,
            IImageManager imageManager,
            RenderPasses renderPasses,
            OfflineCommunicationManagement offlineCommunicationManagement,
            ISystemTrayIcon systemTrayIcon,
            IProjectCurrents projectCurrents,
            NextFrameCommandStore nextFrameCommandStore,
            IUserSettings userSettings)
            : base(
                   status,
                   viewContext,
                   renderDefinitionProvider,
                   delayedBatchOperator,
                   dataProvider,
                   changer,
                   offlineImageSaving,
                   imageManager,
                   renderPasses,
                   userSettings,
                   projectCurrents)
        {
            this.posChanger = posChanger;
            this.changer = changer;
            OfflineCommunicationManagement = offlineCommunicationManagement;
            this.systemTrayIcon = systemTrayIcon;
            this.nextFrameCommandStore = nextFrameCommandStore;
            camera = ProjectCurrents.CurrentCamera;
        }

        /// <summary>
        /// Runs the whole job synchronously and returns the folder that holds its output.
        /// </summary>
        public string DoRender()
        {
            Perform();
            return outputPath;
        }

        protected virtual void Perform()
        {
            // The folder must exist before any face is saved, and the camera must be cached before
            // any property changes so that ResetCamera can undo them.
            CreateOutputFolder("_Panoramic_");

            PrepareCamera();

            try
            {
                RenderFrames();
                // The web page is only built when the current camera is not in Mono stereo mode.
                // Mono runs end with just the six face images.
                if(ProjectCurrents.CurrentCamera.StereoMode != CameraStereoTypes.Mono)
                {
                    if(CreateWebPage())
                    {
                        ViewWebPage();
                        // The unpacked tools are deleted only after the page was created and the
                        // viewer was started.
                        Directory.Delete(krPanoPath, true);
                    }
                }
            }
            finally
            {
                // The camera is restored even when rendering or page creation fails.
                ResetCamera();
            }
        }

        protected void CreateOutputFolder(string baseName)
        {
            // Worked example: OutputPrefix "Scene.png" and baseName "_Panoramic_" give
            // "Scene_Panoramic_" followed by the local time as yyyy-MM-dd-HHmmss, so runs started
            // in different seconds get separate folders.
            var dir = string.Format("{0}{1}{2}", Path.GetFileNameWithoutExtension(RenderDef.OutputPrefix), baseName, DateTime.Now.ToString("yyyy-MM-dd-HHmmss"));
            outputPath = Path.Combine(RenderDef.OutputPath, dir);
            Directory.CreateDirectory(outputPath);
            // Resetting these makes each run unpack the tools again and number its saved faces
            // from 0.
            krPanoPath = null;
            imageNumber = 0;
        }

        /// <summary>Cache the state of the camera and change the fov to 90 degrees and an aspect ratio of 1</summary>
        private void PrepareCamera()
        {
            // Position and Target are cached too, because RenderView moves the camera for every
            // face.
            _cameraType = camera.CameraType;
            _perspectiveVFieldOfView = camera.PerspectiveVFieldOfView;
            _aspectRatio = camera.AspectRatio;
            _isAimable = camera.IsAimable;
            _position = camera.Position;
            _target = camera.Target;

            changer.ChangeProperty(camera, "CameraType", CameraTypes.Perspective);
            // A 90° vertical field of view with a 1:1 aspect ratio makes each view cover exactly
            // one face of a cube, so the six views meet without gaps or overlap.
            changer.ChangeProperty(camera, "PerspectiveVFieldOfView", (float)(Math.PI / 2));
            changer.ChangeProperty(camera, "AspectRatio", new Float2(1.0f, 1.0f));
            changer.ChangeProperty(camera, "IsAimable", false);
        }

        private void ResetCamera()
        {
            // Writes back every value PrepareCamera cached, including the Position and Target that
            // the face renders changed. Each change goes through the undo manager.
            changer.ChangeProperty(camera, "CameraType", _cameraType);
            changer.ChangeProperty(camera, "PerspectiveVFieldOfView", _perspectiveVFieldOfView);
            changer.ChangeProperty(camera, "AspectRatio", _aspectRatio);
            changer.ChangeProperty(camera, "IsAimable", _isAimable);
            changer.ChangeProperty(camera, "Position", _position);
            changer.ChangeProperty(camera, "Target", _target);
        }

        private void RenderFrames()
        {
            // D is the translation of the camera's position matrix, so all six faces share the
            // same eye point.
            var pos = camera.Position.D;
            var total = fileNames.Length;
            // Views follow fileNames order: -Z front, +X right, +Z back, -X left, then +Y and -Y.
            // For the last two the up vector switches to +Z and -Z, because Y cannot be both
            // forward and up.
            RenderView(pos, -Float3.ZAxis, Float3.YAxis, 1, total);
            RenderView(pos, Float3.XAxis, Float3.YAxis, 2, total);
            RenderView(pos, Float3.ZAxis, Float3.YAxis, 3, total);
            RenderView(pos, -Float3.XAxis, Float3.YAxis, 4, total);
            RenderView(pos, Float3.YAxis, Float3.ZAxis, 5, total);
            RenderView(pos, -Float3.YAxis, Float3.NegZAxis, 6, total);
        }

        private void RenderView(Float3 pos, Float3 forward, Float3 up, int current, int total)
        {
            posChanger.ChangeAimTargetPosition(camera, Matrix34.Translation(pos + forward));
            // The matrix takes right as forward × up, the given up, the camera's Z axis as
            // -forward, and pos as translation, so the camera looks along its -Z. Example: forward
            // -Z with up Y gives right +X and Z +Z, the identity rotation.
            posChanger.ChangeWorldPosition(camera, new Matrix34(Float3.Cross(forward, up), up, -forward, pos));
            // RenderFrames numbers faces 1 to 6, but they are passed as 0 to 5 here to match the
            // fileNames indices.
            RenderAndSave(MakeOutputName(current - 1), current - 1, total);
        }

        private bool CreateWebPage()
        {
            if(!LoadKrPano())
            {
                ConsoleOutput.Print("Failed to load Pano resource");
                systemTrayIcon.SetBalloon(string.Format(OfflineRendererResource.PanoramicRenderingExecutor_Failed_to_load_Pano_SysTray));
                return false;
            }

            // The file operations below use paths relative to the current directory, so it is
            // switched to outputPath and restored in finally even when a step throws.
            var currentPath = Directory.GetCurrentDirectory();
            try
            {
                Directory.SetCurrentDirectory(outputPath);
                CreateTexture();
                // Copying and then deleting moves the converted texture to the name that
                // MakePageInstance passes to its batch file.
                File.Copy("_sphere.tif", "Panoramic.tif");
                File.Delete("_sphere.tif");
                RegisterKrpano();
                MakePageInstance();
                // Runs last because it deletes the face images and the texture that the earlier
                // steps consume.
                CleanOutput();
            }
            catch(Exception ex)
            {
                // Any failure is logged and reported as false, so Perform neither starts the
                // viewer nor deletes the tools folder.
                log.Error("Error during creation of panorama page: ", ex);
                return false;
            }
            finally
            {
                Directory.SetCurrentDirectory(currentPath);
            }

            return true;
        }

        private void CleanOutput()
        {
            // Only the plain face names are deleted. They resolve inside outputPath because
            // CreateWebPage changed the current directory.
            foreach(var file in fileNames)
            {
                File.Delete(file);
            }
            File.Delete("Panoramic.tif");

            var name = RenderDef.OutputPrefix;
            var content = File.ReadAllText(@"Data\tour.xml");
            // Replaces only the exact text title="Virtual Tour" with the output prefix. If
            // tour.xml lacks that exact text, the file is written back unchanged.
            content = content.Replace("title=\"Virtual Tour\"", "title=\"" + name + "\"");
            File.WriteAllText(@"Data\tour.xml", content);

            content = File.ReadAllText("index.html");
            content = content.Replace("PAGETITLE", name + " Panoramic");
            content = content.Replace("MODAL_TITLE", name);
            content = content.Replace("MODAL_BODY", CommonResource.C_PanoramicOutput_ModalDivText);
            File.WriteAllText("index.html", content);

            // Copying and then deleting renames the local server executable to RunMe.exe, the name
            // ViewWebPage starts.
            File.Copy("tour_testingserver.exe", "RunMe.exe");
            File.Delete("tour_testingserver.exe");
        }

        private void CreateTexture()
        {
            systemTrayIcon.SetBalloon(string.Format(OfflineRendererResource.PanoramicRenderingExecutor_Creating_panoramic_texture_SysTray));
            var process = new Process();
            var startInfo = process.StartInfo;
            // The face files are passed as one space-separated argument string in fileNames order.
            startInfo.Arguments = String.Join(" ", camera.StereoMode == CameraStereoTypes.StereoAnaglyph ? fileNamesAnaglyph : fileNames);
            startInfo.WorkingDirectory = outputPath;
            startInfo.FileName = Path.Combine(krPanoPath, @"Convert CUBE to SPHERE droplet.bat");
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();
            // Blocking here means the copy of _sphere.tif in CreateWebPage only runs after the
            // batch file has finished.
            process.WaitForExit();
        }

        private void RegisterKrpano()
        {
            // register license
            var process = new Process();
            var startInfo = process.StartInfo;
            // Runs the tools' register command and blocks until it exits, so this finishes before
            // the page is generated.
            startInfo.Arguments = "register YOUR_KRPANO_LICENSE_CODE";
            startInfo.FileName = Path.Combine(krPanoPath, "krpanotools64.exe");
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();
            process.WaitForExit();
        }

        private void MakePageInstance()
        {
            systemTrayIcon.SetBalloon(string.Format(OfflineRendererResource.PanoramicRenderingExecutor_Creating_web_page_SysTray));
            var process = new Process();
            var startInfo = process.StartInfo;
            // Panoramic.tif is resolved in outputPath, the working directory set below.
            startInfo.Arguments = "Panoramic.tif";
            startInfo.WorkingDirectory = outputPath;
            startInfo.FileName = Path.Combine(krPanoPath, @"MAKE VISUALIZE PANORAMIC.bat");
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();
            process.WaitForExit();
        }

        private bool LoadKrPano()
        {
            // Returns early when an earlier call in this run has already unpacked the tools.
            if(!string.IsNullOrEmpty(krPanoPath))
            {
                return true;
            }

            krPanoPath = FileHelpers.UnzipResource("VrPano", Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("Daldarix.Rendering.RenderExecutors.Resources.VrPano.zip"));
            // A null or empty result from UnzipResource means failure, which CreateWebPage reports
            // to the console and the tray.
            return !string.IsNullOrEmpty(krPanoPath);
        }

        private void ViewWebPage()
        {
            const string processName = "RunMe";
            // Only the first running RunMe process is killed before the new one starts, and the
            // new process is not waited for.
            if(Process.GetProcessesByName(processName).Length > 0)
            {
                var p = Process.GetProcessesByName(processName).First();
                p.Kill();
            }

            var process = new Process();
            var startInfo = process.StartInfo;
            startInfo.WorkingDirectory = outputPath;
            startInfo.FileName = Path.Combine(outputPath, "RunMe.exe");
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            process.Start();
        }

        /// <summary>
        /// Recalled from the background image manager once the image bits have updated
        /// </summary>
        public string DoCompleteRender()
        {
            return outputPath;
        }

        private string MakeOutputName(int face)
        {
            // Maps a face index from 0 to 5 to its full path in the output folder. Any other index
            // throws IndexOutOfRangeException.
            return MakeOutputName(fileNames[face]);
        }

        protected string MakeOutputName(string file)
        {
            return Path.Combine(outputPath, file);
        }

        protected override bool DoInbetweenFrameStuff()
        {
            OfflineCommunicationManagement.DoPolling();
            // The command store is locked so that its flags are read and cleared as one step.
            lock(nextFrameCommandStore)
            {
                if(nextFrameCommandStore.DoSaveImage)
                {
                    // Each save takes the next face name, so saved images map to faces by the
                    // order they arrive, not by which view produced them.
                    var path = Path.Combine(outputPath, fileNames[imageNumber++]);
                    OfflineImageSaving.SaveImages(path, Get360ImageMetadata());
                    nextFrameCommandStore.DoSaveImage = false;
                    OfflineCommunicationManagement.SendSaveRenderOutput(path);

                    if(nextFrameCommandStore.DoOpenSavedImage)
                    {
                        // An open request is only handled right after a save in the same step, and
                        // the flag is cleared once the file has been started.
                        Process.Start(path);
                        nextFrameCommandStore.DoOpenSavedImage = false;
                    }
                }

                if(nextFrameCommandStore.DoCancelBackgroundRendering)
                {
                    ViewContext.FrameRenderer.CancelBackgroundRendering();
                    nextFrameCommandStore.DoCancelBackgroundRendering = false;
                }

                // Returns false when the renderer is told to stop, or when imageNumber reaches 6
                // after the last face is saved.
                if(nextFrameCommandStore.DoKillRenderer || imageNumber == fileNames.Length)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
