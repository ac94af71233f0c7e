/*
 * Renders a series of JPEG frames that circle the camera's aim target on several tilted orbits,
 * then builds a 360 web page around them from an embedded template. Perform reads the camera's
 * pose, strips its animations and aiming, and passes the target and start positions to
 * RenderFrames. RenderFrames calls RenderOrbit once per orbit, and each frame moves the camera and
 * calls the inherited RenderAndSave under a numbered name. CreateWebPage then unpacks the template
 * through LoadTemplate and copies it into the folder made by CreateOutputFolder. It fills the
 * template's placeholders through ReplaceDefinitions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

using System.Reflection;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.System;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Manage;

namespace Daldarix.Rendering.RenderExecutors.Executors
{
    /// <summary>
    /// Takes the output folder, position changer, undo manager and camera handling from
    /// PanoramicRenderingExecutor, but replaces the six cube faces with orbital frames.
    /// </summary>
    public class PanoTurntableRenderingExecutor : PanoramicRenderingExecutor
    {
        private readonly IAnimationDataProvider animationDataProvider;
        /// <summary>
        /// Folder the template zip was unpacked into. It stays empty until LoadTemplate succeeds,
        /// and later calls reuse it while it is set.
        /// </summary>
        private string webpageTemplate;
        private const string ImageType = "jpg";
        private readonly ICameraDataModel camera;
        /// <summary>
        /// Cast from RenderDef.Command in the constructor, so building this executor for a
        /// definition with any other command type throws InvalidCastException.
        /// </summary>
        private readonly PanoTurntableRenderDefinitionCommand cmd;

        public PanoTurntableRenderingExecutor(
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
            IAnimationDataProvider animationDataProvider,
            IUserSettings userSettings)
            : base(
                   posChanger,
                   status,
                   viewContext,
                   renderDefinitionProvider,
                   delayedBatchOperator,
                   dataProvider,
                   changer,
                   offlineImageSaving,
                   imageManager,
                   renderPasses,
                   offlineCommunicationManagement,
                   systemTrayIcon,
                   projectCurrents,
                   nextFrameCommandStore,
                   userSettings)
        {
            this.animationDataProvider = animationDataProvider;
            camera = ProjectCurrents.CurrentCamera;
            cmd = (PanoTurntableRenderDefinitionCommand)RenderDef.Command;
        }

        protected override void Perform()
        {
            CreateOutputFolder("_VR_");
            // Positions are read from the copy that animationDataProvider maps to the animation,
            // and they must be read before the loop below removes the camera's animations.
            var tempCamera = animationDataProvider.GetMappedDataModelDocumentToAnimation<ICameraDataModel>(camera);
            Matrix34 originalPos = tempCamera.GetWorldMatrix();
            Matrix34 originalAim = tempCamera.GetAimTargetMatrix();
            // Removes index 0 until the list is empty, so every animation goes whatever the count,
            // each removal going through the undo manager.
            while(camera.Animations.Any())
            {
                changer.RemoveReference(camera, "Animations", 0);
            }
            changer.ChangeProperty(camera, "IsAimable", false);
            // Only the translation parts (d) of both matrices are used: the aim target becomes the
            // orbit centre, and its distance to the start position becomes the orbit radius.
            RenderFrames(originalAim.d, originalPos.d);
            // The unpacked template folder is deleted only when the page was built, since its
            // content has already been copied into the output folder by then.
            if(CreateWebPage())
            {
                Directory.Delete(webpageTemplate, true);
            }
        }

        private void RenderFrames(Float3 targetPosition, Float3 startPosition)
        {
            // Worked example: 36 images per orbit and 3 orbits give a total of 108, which every
            // RenderAndSave call receives as the frame count.
            var total = cmd.NumOrbitalImages * cmd.NumOrbits;
            // The angle range in degrees is split evenly per orbit and then converted to radians.
            // With StartAngle 0 and EndAngle 90 over 3 orbits, the tilts are 0°, 30° and 60°, so
            // EndAngle itself is never rendered.
            var orbitStep = (cmd.EndAngle - cmd.StartAngle) / cmd.NumOrbits;
            var orbitAngle = cmd.StartAngle;
            orbitStep = orbitStep / 180.0f * (float)Math.PI;
            orbitAngle = orbitAngle / 180.0f * (float)Math.PI;
            // The camera starts on the -Z side of the target at the original target-to-camera
            // distance. Each orbit tilts this offset with RotateAroundX by its angle.
            Float3 offset = new Float3(0, 0, -(targetPosition - startPosition).Magnitude());
            for (int i = 0; i < cmd.NumOrbits; ++i)
            {
                RenderOrbit(offset.RotateAroundX(orbitAngle), targetPosition, i, total);
                orbitAngle += orbitStep;
            }
        }

        private void RenderOrbit(Float3 offset, Float3 target, int orbitNumber, int total)
        {
            // Frames are numbered from 1 across all orbits. With 36 images per orbit, orbit 0
            // covers frames 1 to 36 and orbit 1 covers frames 37 to 72.
            int frameNumber = 1 + orbitNumber * cmd.NumOrbitalImages;
            // A full turn is divided by the image count. With 36 images the step is 10°, so the
            // last frame sits at 350° and does not repeat the first.
            var orbitalStep = (float)Math.PI * 2 / cmd.NumOrbitalImages;
            var orbitalAngle = 0.0f;
            while(frameNumber <= (orbitNumber + 1) * cmd.NumOrbitalImages)
            {
                // Spins the tilted offset around Y and moves it onto the target.
                var finalPos = offset.RotateAroundY(orbitalAngle) + target;

                // The aim target is placed on the orbit centre, and then the world matrix is made
                // to look at that centre from the new position.
                posChanger.ChangeAimTargetPosition(camera, Matrix34.Translation(target));
                posChanger.ChangeWorldPosition(camera, Matrix34.LookAt(finalPos, target));
                RenderAndSave(MakeOutputName(frameNumber), frameNumber, total);

                //increment  frame and angle
                ++frameNumber;
                orbitalAngle += orbitalStep;
            }
        }

        private string MakeOutputName(int index)
        {
            // D6 pads to six digits, so frame 7 becomes Frame000007.jpg under
            // outputPath\Data\images.
            return Path.Combine(outputPath, @"Data\images", $"Frame{index.ToString("D6")}.{ImageType}");
        }

        private bool CreateWebPage()
        {
            // Unpack the opengl360 webpage template.
            if(!LoadTemplate())
            {
                return false;
            }

            // The whole template is copied first, and the two files below are then overwritten
            // with substituted text.
            FileHelpers.CopyDirectory(webpageTemplate, outputPath);

            // Replace a few necessary pieces of the template with some render definition information.
            var defs = new Dictionary<string, string>
                           {
                               { "$(ProjectName)", RenderDef.ProjectName },
                               { "$(NumOrbitalImages)", cmd.NumOrbitalImages.ToString(CultureInfo.InvariantCulture) },
                               { "$(NumOrbits)", cmd.NumOrbits.ToString(CultureInfo.InvariantCulture) },
                            };
            // The path is resolved both against the template folder (for reading) and against
            // outputPath (for writing).
            ReplaceDefinitions(@"Data\index.html", defs);
            ReplaceDefinitions(@"Data\js\threesixty.js", defs);
            return true;
        }

        private bool LoadTemplate()
        {
            // A set path means the template is already unpacked, so the zip is not extracted
            // again.
            if(!string.IsNullOrEmpty(webpageTemplate)) return true;
            webpageTemplate = FileHelpers.UnzipResource("Custom360", Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("Daldarix.Rendering.RenderExecutors.Resources.Custom360.zip"));
            // A null or empty result from UnzipResource counts as failure, which makes
            // CreateWebPage return false.
            return !string.IsNullOrEmpty(webpageTemplate);
        }

        private void ReplaceDefinitions(string path, Dictionary<string, string> defs)
        {
            // Reads the untouched template copy and writes the result over the file already copied
            // to outputPath. Each key is replaced at every place it occurs in the text.
            using(var reader = new StreamReader(Path.Combine(webpageTemplate, path)))
            {
                var s = reader.ReadToEnd();
                foreach(var entry in defs)
                {
                    s = s.Replace(entry.Key, entry.Value);
                }

                using(var writer = new StreamWriter(Path.Combine(outputPath, path)))
                {
                    writer.Write(s);
                }
            }
        }

        private void ViewWebPage()
        {
            new Process { StartInfo = { FileName = Path.Combine(outputPath, "Open.html"), }}.Start();
        }
    }
}
