/*
 * Creates backplate images in the current scene. The parameterless CreateAndAdd checks for a scene
 * and the configured limit, asks for an image file, remembers its folder and passes the path on.
 * The file-based overload builds the texture and a name, then reads camera calibration values
 * embedded as XMP metadata in the image. When every value is present and numeric, CameraCreator
 * adds a locked camera built from them, and the plate is linked to it. The plate itself is
 * inserted after the current backplate inside a composite command.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.ManipulateResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LorbeTra.Manipulate.Properties;
using System.Linq;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    internal class BackgroundPlateCreator : NodeCreator<IBackgroundPlateDataModel>, ICreateNode<IBackgroundPlateDataModel>, ICreateNodeFromFile<IBackgroundPlateDataModel>
    {
        /// <summary>
        /// Records metadata read failures that surface as COM errors.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IProjectDocumentHelpers projectDocumentHelpers;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IFileDialogManager fileDialogManager;
        private readonly INotifications notifications;
        private readonly IProjectCurrents projectCurrents;
        private readonly IProjectSelection projectSelection;
        /// <summary>
        /// Builds the camera that matches the calibration data read from an image.
        /// </summary>
        private readonly CameraCreator cameraCreator;

        public BackgroundPlateCreator(IObjectNameManager objectNameManager,
            IProjectDocumentHelpers projectDocumentHelpers,
            IUndoRedoManager undoRedoManager,
            IFileDialogManager fileDialogManager,
            INotifications notifications, 
            IProjectCurrents projectCurrents,
            IProjectSelection projectSelection,
            CameraCreator cameraCreator)
            : base(objectNameManager)
        {
            this.projectDocumentHelpers = projectDocumentHelpers;
            this.undoRedoManager = undoRedoManager;
            this.fileDialogManager = fileDialogManager;
            this.notifications = notifications;
            this.projectCurrents = projectCurrents;
            this.projectSelection = projectSelection;
            this.cameraCreator = cameraCreator;
        }

        public IBackgroundPlateDataModel CreateAndAdd(IChanger changer)
        {            
            if (projectCurrents.CurrentScene == null)
            {
                return null;
            }

            // The setting is named per background, but the count covers all backplates in the
            // current scene; zero or less disables the limit.
            if (Settings.Default.MaximumBackgroundPlatesPerBackground > 0 && projectCurrents.CurrentScene.BackgroundPlates.Count() >= Settings.Default.MaximumBackgroundPlatesPerBackground)
            {
                notifications.Show(
                    string.Format(ManipulateResource.CC_the_number_of_limited_Notification, CommonResource.C_Backplates, Settings.Default.MaximumBackgroundPlatesPerBackground), 
                    NotificationButtons.Ok, 
                    NotificationTypes.GenericError);
                return null;
            }

            if (fileDialogManager.OpenBackgroundPlateFileDialog.ShowDialog(fileDialogManager.Win32Window) != DialogResult.OK)
            {
                return null;
            }

            // The next backplate dialog opens in the folder of the file just chosen.
            fileDialogManager.OpenBackgroundPlateFileDialog.InitialDirectory = Path.GetDirectoryName(fileDialogManager.OpenBackgroundPlateFileDialog.FileName);

            return CreateAndAdd(fileDialogManager.OpenBackgroundPlateFileDialog.FileName, changer);
        }

        public IBackgroundPlateDataModel CreateAndAdd(string filename, IChanger changer)
        {
            IInventoryTextureDataModel texture = projectDocumentHelpers.FindOrBuildTexture(filename, false);
            // Unlike BackgroundCreator, there is no fallback for a null filename and no adjustment
            // against existing names.
            string defaultName = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(filename));

            BackgroundPlateDataModel background = new BackgroundPlateDataModel
            {
                Name = defaultName,
            };

            // The camera is added through undoRedoManager, not through the changer passed to this
            // method, and before the composite command below begins.
            ICameraDataModel camera = InspectImageMetaDataForBackplateCalibrationInformation(filename);
            // The using block closes the composite command even if the insert throws.
            using (changer.BeginCompositeCommand())
            {
                // -1 (no current backplate) puts the new plate at index 0; otherwise it goes just
                // after the current one.
                int selectedIndex = projectCurrents.CurrentScene.BackgroundPlates.ToList().IndexOf(projectCurrents.CurrentBackgroundPlate);
                background.Texture = texture;
                if (camera != null)
                {
                    background.Camera = camera;
                }
                changer.InsertReference(projectCurrents.CurrentScene, "BackgroundPlates", background, selectedIndex + 1);
            }
            return background;
        }

        public void MakeCurrent(IBackgroundPlateDataModel backgroundPlate)
        {
            projectSelection.SelectOnly(backgroundPlate);
            SetSelection(backgroundPlate, projectSelection, projectCurrents);
        }
    
        /// <summary>
        /// Thrown by Parse and caught in the metadata reader, so a single missing or non-numeric
        /// field cancels the whole camera.
        /// </summary>
        [Serializable]
        private class ParseException : Exception
        {
            public ParseException()
            {
            }
        }

        /// <summary>
        /// GetQuery returns an object, and anything other than parseable text throws, so absent
        /// fields and non-string values are treated the same way. The invariant culture reads "1.5"
        /// the same on any system locale, and NumberStyles.Any also accepts signs, exponents and
        /// group separators.
        /// </summary>
        private static float Parse(BitmapMetadata metadata, string path)
        {
            var q = metadata.GetQuery(path) as string;
            if (q != null && float.TryParse(q, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out float f))
            {
                return f;
            }
            throw new ParseException();
        }

        /// <summary>
        /// Returns the new camera, or null when the image has no usable calibration data.
        /// </summary>
        private ICameraDataModel InspectImageMetaDataForBackplateCalibrationInformation(string filename)
        {
            try
            {
                // There is an unfixed bug in the BitmapDecoder.  When it sees a generic xmp block at the front of a TIFF, it reads off the block start and assumes everything else is aligned.
                // For TIF images, ddCapture creates a proper XMP block embedded in a TIFF block - this is a feature commonly found in files that graphic packages, like Adobe Bridge, write out.
                // As a result, for TIF files, we need to specifically name the root of the metadata, so the BitmapDecoder doesn't have to guess.
                string root = "/xmp/daldarix:";
                // The test looks at the whole path, so "tif" in a folder name also selects the
                // TIFF root, while a mixed case such as "Tif" does not.
                if (filename.Contains("tif") || filename.Contains("TIF"))
                {
                    root = "/ifd/xmp/daldarix:";
                }

                // FileShare.Read lets other readers open the file while it is decoded.
                using (FileStream strm = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var decoder = BitmapDecoder.Create(strm, BitmapCreateOptions.None, BitmapCacheOption.Default);
                    // Only the first frame's metadata is read.
                    var bframe = decoder.Frames[0];
                    var bmd = (bframe.Metadata as BitmapMetadata);
                    if (bmd == null)
                    {
                        return null;
                    }

                    // Actual image aspect from the decoded size; for example, 1920 by 1080 gives
                    // about 1.778.
                    float aspect = (float)bframe.Width / (float)bframe.Height;
                    float cpx = Parse(bmd, root + "Daldarix_CameraPosX");
                    float cpy = Parse(bmd, root + "Daldarix_CameraPosY");
                    float cpz = Parse(bmd, root + "Daldarix_CameraPosZ");
                    float crx = Parse(bmd, root + "Daldarix_CameraRotX");
                    float cry = Parse(bmd, root + "Daldarix_CameraRotY");
                    float crz = Parse(bmd, root + "Daldarix_CameraRotZ");
                    float fov = Parse(bmd, root + "Daldarix_FOV");
                    float asp = Parse(bmd, root + "Daldarix_Aspect");
                    float ctx = Parse(bmd, root + "Daldarix_CenterX");
                    float cty = Parse(bmd, root + "Daldarix_CenterY");
                    float skw = Parse(bmd, root + "Daldarix_Skew");

                    // s compares the stored aspect with the real one. A stored 1.5 on a 1.5 image
                    // gives s = 1, and the a axis stays unchanged.
                    float s = asp / aspect;
                    // Y rotation is passed as yaw, X as pitch and Z as roll.
                    Matrix34 cameraPosition = Matrix34.RotationYawPitchRoll(cry, crx, crz);
                    cameraPosition.d = new Float3(cpx, cpy, cpz);
                    cameraPosition.a *= s;
                    // Only the horizontal centre is scaled by the stored aspect: ctx 0.1 with asp
                    // 1.5 gives 0.15, while cty stays as read. Skew is multiplied by asp in the
                    // same way.
                    Float2 projection = new Float2(ctx * asp, cty);
                    return cameraCreator.CreateAndAddCameraWithTransform(cameraPosition, fov, projection, skw * asp, "Camera for " + Path.GetFileNameWithoutExtension(filename), undoRedoManager);
                }
            }
            catch (NotSupportedException)
            {
                /* Can't read metadata from a JPEG or TGA file. */
                return null;
            }
            catch (ParseException)
            {
                /* Calibration metadata is missing or not a number. */
                return null;
            }
            /* For TIFF, this is thrown if the file contains an IPTC metadata header but no XMP metadata header. */
            catch (COMException e)
            {
                // Only COM errors are logged; unsupported formats and missing fields return null
                // silently. Other exceptions, such as file access errors, reach the caller.
                log.Error("Failed to read metadata out of image file: " + filename, e);
                return null;
            }

        }

    }
}
