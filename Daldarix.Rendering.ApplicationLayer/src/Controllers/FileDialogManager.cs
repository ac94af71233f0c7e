/*
 * Builds and caches Windows Forms open and save file dialogs for many kinds of files, and checks
 * file names picked through them. Each dialog property creates its dialog on the first read and
 * returns that same instance after that. The filter, title, default extension and start folder
 * come from injected user folders, user settings, product naming, and the file support info of the
 * import, image and export managers. Several dialogs copy the filter of the texture or environment
 * open dialog, so reading them creates that dialog as well. The name checks split a list into
 * usable and unusable files, warn once about the unusable ones and return the usable ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Daldarix;
using Daldarix.Common.AppFramework;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Export;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.ApplicationsResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.UICommandResources;
using Forms = System.Windows.Forms;
using Daldarix.Common.Base.ExtensionMethods;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    public class FileDialogManager : IFileDialogManager
    {
        /// <summary>
        /// Each dialog field stays null until its property is first read. From then on the same
        /// instance is handed out, so anything a caller sets on it, such as a chosen file name,
        /// stays on it between uses.
        /// </summary>
        private Forms.OpenFileDialog openProjectFileDialog;
        private Forms.OpenFileDialog openImageFileDialog;
        private Forms.OpenFileDialog openTextureFileDialog;
        private Forms.OpenFileDialog openVideoFileDialog;
        private Forms.OpenFileDialog openMaterialFileDialog;
        private Forms.OpenFileDialog openCameraFileDialog;
        private Forms.OpenFileDialog openEnvironmentFileDialog;
        private Forms.OpenFileDialog openBackgroundPlateFileDialog;
        private Forms.OpenFileDialog openForegroundPlateFileDialog;
        private Forms.OpenFileDialog openBoostConfigurationFileDialog;
        private Forms.OpenFileDialog openHotKeyFileDialog;
        private Forms.OpenFileDialog openIESProfileDialog;
        private Forms.OpenFileDialog openSwatchPaletteFileDialog;

        private Forms.SaveFileDialog saveProjectFileDialog;
        private Forms.SaveFileDialog saveImageFileDialog;
        private Forms.SaveFileDialog saveSnapshotImageFileDialog;
        private Forms.SaveFileDialog saveMaterialFileDialog;
        private Forms.SaveFileDialog exportMdlFileDialog;
        private Forms.SaveFileDialog saveCameraFileDialog;
        private Forms.SaveFileDialog saveTextureFileDialog;
        private Forms.SaveFileDialog saveBackplateFileDialog;
        private Forms.SaveFileDialog saveEnvironmentFileDialog;
        private Forms.SaveFileDialog saveBoostConfigurationFileDialog;
        private Forms.SaveFileDialog saveHotKeyFileDialog;
        private Forms.SaveFileDialog saveSunLightInfoFileDialog;
        private Forms.SaveFileDialog exportSwatchPaletteFileDialog;
        private Forms.OpenFileDialog importFileDialog;
        private Forms.SaveFileDialog exportFileDialog;
        /// <summary>
        /// The injected services are only read when a dialog is built or a warning is shown.
        /// Nothing reads them here.
        /// </summary>
        private readonly IUserFolders userFolders;
        private readonly IUserSettings userSettings;
        private readonly IComposerProductSettings productSettings;
        private readonly IImportDataSourceManager importDataSourceManager;
        private readonly IImageManager imageManager;
        private readonly ISceneExporterManager sceneExporterManager;
        private readonly IMainWindowProvider mainWindowProvider;
        private readonly INotifications notifications;

        /// <summary>
        /// Only stores the services and creates no dialogs. None of them is checked for null, so a
        /// null service fails only when a dialog or check that uses it first runs.
        /// </summary>
        public FileDialogManager(IUserFolders userFolders, IUserSettings userSettings, IImageManager imageManager, IImportDataSourceManager importDataSourceManager, ISceneExporterManager sceneExporterManager, IMainWindowProvider mainWindowProvider, INotifications notifications, IComposerProductSettings productSettings)
        {
            this.userFolders = userFolders;
            this.userSettings = userSettings;
            this.productSettings = productSettings;
            this.sceneExporterManager = sceneExporterManager;
            this.importDataSourceManager = importDataSourceManager;
            this.imageManager = imageManager;
            this.mainWindowProvider = mainWindowProvider;
            this.notifications = notifications;
        }

        public Window MainWindow => mainWindowProvider.MainWindow;

        /// <summary>
        /// Wraps the provider's current native handle in a new object on every read. The result can
        /// be passed as the owner window when a Forms dialog is shown.
        /// </summary>
        public Forms.IWin32Window Win32Window => new FormsWin32Window(mainWindowProvider.Win32Window.Handle);

        /// <summary>
        /// Minimal IWin32Window that just carries a handle, so a Forms dialog can use a handle from
        /// outside Windows Forms as its owner.
        /// </summary>
        public class FormsWin32Window : Forms.IWin32Window
        {
            private readonly IntPtr handle;

            public FormsWin32Window(IntPtr handle)
            {
                this.handle = handle;
            }

            public IntPtr Handle => handle;
        }

        public Forms.OpenFileDialog OpenProjectFileDialog
        {
            get
            {
                // The filter is composed only once, so formats registered with the import or image
                // managers after the first read do not appear in this dialog.
                if (openProjectFileDialog == null)
                {
                    // The first entry is formatted with both publisher and product name, the
                    // second with the publisher name only.
                    var builder = new System.Text.StringBuilder();
                    builder.AppendFormat(ApplicationLayerResource.FDM_Project_Open_FilterString, productSettings.PublisherName, productSettings.ProductName);
                    builder.AppendFormat(ApplicationLayerResource.FDM_Project_Open_Documents_FilterString, productSettings.PublisherName);

                    var fileSupportInfo = new FileSupportInfo();

                    // The fresh FileSupportInfo first collects only the import formats, and the
                    // CAD entry is built from it. Later the same object takes the import formats
                    // again with the other flag, plus the image formats. That way the combined
                    // source entry covers both managers, while the CAD entry stays import-only.
                    fileSupportInfo.Assimilate(importDataSourceManager.FileLoadSupportInfo, false);

                    var filterString = fileSupportInfo.BuildFileDialogFilterString(ApplicationLayerResource.FDM_All_CAD_File_Types_FilterString, false, true);
                    // A file dialog filter is a "|"-separated run of description and pattern
                    // pairs, so each built piece is joined to the text before it with a separator.
                    builder.Append("|" + filterString);

                    // The image entry is built straight from the image manager's info, not from
                    // the shared FileSupportInfo.
                    filterString = imageManager.FileLoadSupportInfo.BuildFileDialogFilterString(ApplicationLayerResource.FDM_All_Registered_Image_Files_FilterString, false, true);
                    builder.Append("|" + filterString);

                    fileSupportInfo.Assimilate(importDataSourceManager.FileLoadSupportInfo, true);
                    fileSupportInfo.Assimilate(imageManager.FileLoadSupportInfo, true);
                    filterString = fileSupportInfo.BuildFileDialogFilterString(ApplicationLayerResource.FDM_All_Registered_Source_Files_FilterString, false, false);
                    builder.Append("|" + filterString);

                    // The all-files entry is appended last, with no separator added in front of
                    // it.
                    builder.Append(ApplicationLayerResource.FDM_All_Files_FilterString);

                    // The settings are read only now, at creation. A stored filter index is used
                    // when it is positive and 0 is used otherwise. An empty last-opened path falls
                    // back to the projects folder.
                    openProjectFileDialog = new Forms.OpenFileDialog
                    {
                        DefaultExt = "bif",
                        FilterIndex = userSettings.LastOpenedProjectFilterIndex > 0 ? userSettings.LastOpenedProjectFilterIndex : 0,
                        Filter = builder.ToString(),
                        Title = ApplicationLayerResource.FileDialogManager_Open_Project_Title,
                        InitialDirectory = string.IsNullOrEmpty(userSettings.LastOpenedProjectPath) ? userFolders.ProjectsFolder : userSettings.LastOpenedProjectPath
                    };
                }

                return openProjectFileDialog;
            }
        }

        public Forms.OpenFileDialog ImportFileDialog
        {
            get
            {
                // Only the dialog itself is cached. Multiselect is on, so callers read several
                // names from it. The filter index and start folder come from the import settings
                // at creation, with the models folder used when no path was stored.
                var openFileDialog = importFileDialog ?? (importFileDialog = (new Forms.OpenFileDialog
                {
                    FilterIndex = userSettings.LastImportedDocumentFilterIndex > 0 ? userSettings.LastImportedDocumentFilterIndex : 0,
                    Multiselect = true,
                    Title = CommonResource.C_Import,
                    InitialDirectory = string.IsNullOrEmpty(userSettings.LastImportedDocumentPath) ? userFolders.ModelsFolder : userSettings.LastImportedDocumentPath
                }));

                // Unlike the project dialog, the filter here is rebuilt on every read and assigned
                // to the cached dialog, so it follows the import support info at each call. It has
                // no image-format entry.
                var builder = new System.Text.StringBuilder();
                builder.AppendFormat(ApplicationLayerResource.FDM_Project_Open_FilterString, productSettings.PublisherName, productSettings.ProductName);
                builder.AppendFormat(ApplicationLayerResource.FDM_Project_Open_Documents_FilterString, productSettings.PublisherName);

                var fileSupportInfo = new FileSupportInfo();

                fileSupportInfo.Assimilate(importDataSourceManager.FileLoadSupportInfo, false);

                var filterString = fileSupportInfo.BuildFileDialogFilterString(ApplicationLayerResource.FDM_All_CAD_File_Types_FilterString, false, true);
                builder.Append("|" + filterString);

                // This reuses the same FileSupportInfo, which holds only the import formats, so
                // both entries cover the same formats and differ only in the builder's arguments.
                filterString = fileSupportInfo.BuildFileDialogFilterString(ApplicationLayerResource.FDM_All_Registered_Source_Files_FilterString, false, false);
                builder.Append("|" + filterString);

                builder.Append(ApplicationLayerResource.FDM_All_Files_FilterString);
                openFileDialog.Filter = builder.ToString();

                return openFileDialog;
            }
        }

        /// <summary>
        /// The image and texture dialogs build the same image filter. They differ in title and
        /// start folder.
        /// </summary>
        public Forms.OpenFileDialog OpenImageFileDialog =>
            openImageFileDialog ?? (openImageFileDialog = (new Forms.OpenFileDialog
            {
                Filter = imageManager.FileLoadSupportInfo.BuildFileDialogFilterString(ApplicationLayerResource.FDM_All_Registered_Image_Files_FilterString, false, true),
                Multiselect = true,
                Title = ApplicationLayerResource.FileDialogManager_Open_Image_Title,
                InitialDirectory = userFolders.ImagesFolder
            }));

        public Forms.OpenFileDialog OpenMaterialFileDialog =>
            openMaterialFileDialog ?? (openMaterialFileDialog = (new Forms.OpenFileDialog
            {
                Filter = string.Format(ApplicationLayerResource.FDM_Appearance_Open_FilterString_2, productSettings.PublisherName, productSettings.ProductName),
                FilterIndex = 0,
                Multiselect = true,
                Title = ApplicationLayerResource.FileDialogManager_Open_Appearance_Title,
                InitialDirectory = userFolders.MaterialsFolder
            }));

        /// <summary>
        /// The camera filter gets publisher and product joined into one argument, while the
        /// material filter gets them as two separate arguments.
        /// </summary>
        public Forms.OpenFileDialog OpenCameraFileDialog =>
            openCameraFileDialog ?? (openCameraFileDialog = (new Forms.OpenFileDialog
            {
                Filter = string.Format(ApplicationLayerResource.FDM_Camera_Open_FilterString,
                    $"{productSettings.PublisherName} {productSettings.ProductName}"),
                FilterIndex = 0,
                Multiselect = true,
                Title = ApplicationLayerResource.FileDialogManager_Open_Camera_Title,
                InitialDirectory = userFolders.CamerasFolder
            }));

        public Forms.OpenFileDialog OpenTextureFileDialog =>
            openTextureFileDialog ?? (openTextureFileDialog = (new Forms.OpenFileDialog
            {
                Filter = imageManager.FileLoadSupportInfo.BuildFileDialogFilterString(ApplicationLayerResource.FDM_All_Registered_Image_Files_FilterString, false, true),
                Multiselect = true,
                Title = ApplicationLayerResource.FileDialogManager_Import_Texture_Title,
                InitialDirectory = userFolders.TexturesFolder
            }));

        /// <summary>
        /// Single selection only. Path.Combine with one argument returns that path unchanged, so
        /// the start folder is simply the textures folder.
        /// </summary>
        public Forms.OpenFileDialog OpenVideoFileDialog =>
            openVideoFileDialog ?? (openVideoFileDialog = new Forms.OpenFileDialog
            {
                Filter = ApplicationLayerResource.FileDialogManager_Import_VideoTexture_FilterString,
                Multiselect = false,
                Title = ApplicationLayerResource.FileDialogManager_Import_VideoTexture_Title,
                InitialDirectory = Path.Combine(userFolders.TexturesFolder)
            });

        public Forms.OpenFileDialog OpenEnvironmentFileDialog
        {
            get
            {
                // The resource string is read on every call but only used on the first, when the
                // dialog is created.
                var filter = ApplicationLayerResource.FDM_Radiance_Image_FilterString;

                return openEnvironmentFileDialog ?? (openEnvironmentFileDialog = (new Forms.OpenFileDialog
                {
                    Filter = filter,
                    Title = ApplicationLayerResource.FileDialogManager_Open_Environment_Title,
                    InitialDirectory = userFolders.EnvironmentsFolder
                }));
            }
        }

        /// <summary>
        /// Reading OpenTextureFileDialog.Filter builds and caches the texture dialog if it does not
        /// exist yet. The foreground dialog below does the same.
        /// </summary>
        public Forms.OpenFileDialog OpenBackgroundPlateFileDialog =>
            openBackgroundPlateFileDialog ?? (openBackgroundPlateFileDialog = (new Forms.OpenFileDialog
            {
                Filter = OpenTextureFileDialog.Filter,
                Title = ApplicationLayerResource.FileDialogManager_Open_Background_Plate_Title,
                InitialDirectory = userFolders.PlatesFolder
            }));

        public Forms.OpenFileDialog OpenForegroundPlateFileDialog =>
            openForegroundPlateFileDialog ?? (openForegroundPlateFileDialog = (new Forms.OpenFileDialog
            {
                Filter = OpenTextureFileDialog.Filter,
                Title = ApplicationLayerResource.FileDialogManager_Open_ForegoroundPlate_Title,
                InitialDirectory = userFolders.PlatesFolder
            }));

        public Forms.OpenFileDialog OpenBoostConfigurationFileDialog =>
            openBoostConfigurationFileDialog ?? (openBoostConfigurationFileDialog = (new Forms.OpenFileDialog
            {
                Filter = ApplicationLayerResource.FDM_XML_Filename,
                Title = ApplicationLayerResource.FileDialogManager_Open_BoostConfiguration_Title,
                InitialDirectory = userFolders.DocumentsFolder
            }));

        public Forms.OpenFileDialog OpenHotKeyFileDialog
        {
            get
            {
                // The filter is assembled on every read but only applied when the dialog is first
                // created. Later reads return the cached dialog with its original filter.
                var builder = new System.Text.StringBuilder();

                builder.Append(ApplicationLayerResource.FDM_XML_Filename);
                builder.Append(ApplicationLayerResource.FDM_All_Files_FilterString);

                return openHotKeyFileDialog ?? (openHotKeyFileDialog = (new Forms.OpenFileDialog
                {
                    Filter = builder.ToString(),
                    Title = ApplicationLayerResource.Open_KeyBoard_Shortcuts_File_Title,
                    InitialDirectory = userFolders.DocumentsFolder
                }));
            }
        }



        /// <summary>
        /// This follows the same pattern as the hot key dialog: the filter is rebuilt on each read,
        /// but only the first build is used, and the dialog starts in the lights folder.
        /// </summary>
        public Forms.OpenFileDialog OpenIESProfileDialog
        {
            get
            {
                var builder = new System.Text.StringBuilder();

                builder.Append(ApplicationLayerResource.FDM_IES_Filename);
                builder.Append(ApplicationLayerResource.FDM_All_Files_FilterString);

                return openIESProfileDialog ?? (openIESProfileDialog = (new Forms.OpenFileDialog
                {
                    Filter = builder.ToString(),
                    Title = ApplicationLayerResource.Open_IES_File_Title,
                    InitialDirectory = userFolders.LightsFolder
                }));
            }            
        }

        public Forms.SaveFileDialog SaveProjectFileDialog
        {
            get
            {
                var filter = ApplicationLayerResource.FDM_Project_Save_FilterString;

                // The filter resource takes publisher and product as its two format arguments. The
                // default extension comes from the shared project extension constant.
                return saveProjectFileDialog ?? (saveProjectFileDialog = (new Forms.SaveFileDialog
                {
                    Title = ApplicationLayerResource.FileDialogManager_Save_Project_Title,
                    DefaultExt = DaldarixFileOperations.PROJECT_DEFAULT_FILE_EXTENSION,
                    FilterIndex = 0,
                    InitialDirectory = userFolders.ProjectsFolder,
                    Filter = string.Format(filter, productSettings.PublisherName, productSettings.ProductName)
                }));
            }
        }

        /// <summary>
        /// Object initializers run in order. Reading OpenTextureFileDialog in Filter guarantees
        /// that openTextureFileDialog is set before InitialDirectory reads the field. If the two
        /// lines were swapped, the first read would dereference a null field whenever the texture
        /// dialog had not been created yet.
        /// </summary>
        public Forms.SaveFileDialog SaveImageFileDialog =>
            saveImageFileDialog ?? (saveImageFileDialog = (new Forms.SaveFileDialog()
            {
                Title = ApplicationLayerResource.FileDialogManager_Save_Image_Title,
                Filter = OpenTextureFileDialog.Filter,
                InitialDirectory = openTextureFileDialog.InitialDirectory
            }));

        /// <summary>
        /// Filter must come before InitialDirectory here, for the same reason as in
        /// SaveImageFileDialog. The texture dialog's start folder is copied once, at creation.
        /// </summary>
        public Forms.SaveFileDialog SaveSnapshotImageFileDialog =>
            saveSnapshotImageFileDialog ?? (saveSnapshotImageFileDialog = (new Forms.SaveFileDialog
            {
                Filter = OpenTextureFileDialog.Filter,
                InitialDirectory = openTextureFileDialog.InitialDirectory,
                Title = ApplicationLayerResource.FileDialogManager_Save_Snapshot_Image_Title
            }));

        public Forms.SaveFileDialog SaveMaterialFileDialog =>
            saveMaterialFileDialog ?? (saveMaterialFileDialog = (new Forms.SaveFileDialog
            {
                DefaultExt = DaldarixFileOperations.MATERIAL_DEFAULT_FILE_EXTENSION,
                Title = ApplicationLayerResource.FileDialogManager_Save_Appearance_File_Title,
                Filter = String.Format(ApplicationLayerResource.FDM_Appearance_Save_FilterString, $"{productSettings.PublisherName } {productSettings.ProductName}"),
                InitialDirectory = userFolders.MaterialsFolder
            }));

        public Forms.SaveFileDialog ExportMdlFileDialog =>
            exportMdlFileDialog ?? (exportMdlFileDialog = (new Forms.SaveFileDialog
            {
                DefaultExt = DaldarixFileOperations.MDL_MATERIAL_FILE_EXTENSION,
                Title = ApplicationLayerResource.FileDialogManager_Export_Appearance_File_Title,
                Filter = string.Format(ApplicationLayerResource.FDM_Appearance_Export_FilterString, productSettings.PublisherName),
                InitialDirectory = userFolders.MaterialsFolder
            }));

        public Forms.SaveFileDialog SaveCameraFileDialog =>
            saveCameraFileDialog ?? (saveCameraFileDialog = (new Forms.SaveFileDialog
            {
                DefaultExt = DaldarixFileOperations.CAMERA_DEFAULT_FILE_EXTENSION,
                Title = ApplicationLayerResource.FileDialogManager_Save_Camera_File_Title,
                Filter = String.Format(ApplicationLayerResource.FDM_Camera_Save_FilterString, productSettings.PublisherName),
                InitialDirectory = userFolders.CamerasFolder
            }));

        /// <summary>
        /// Also relies on Filter being set before InitialDirectory reads openTextureFileDialog.
        /// "jpg" is used when the typed name has no extension.
        /// </summary>
        public Forms.SaveFileDialog SaveTextureFileDialog =>
            saveTextureFileDialog ?? (saveTextureFileDialog = (new Forms.SaveFileDialog()
            {
                DefaultExt = "jpg",
                Title = ApplicationLayerResource.FileDialogManager_Save_Image_Title,
                Filter = OpenTextureFileDialog.Filter,
                InitialDirectory = openTextureFileDialog.InitialDirectory
            }));

        /// <summary>
        /// Shares the texture filter but starts in the plates folder, so only Filter depends on the
        /// texture dialog.
        /// </summary>
        public Forms.SaveFileDialog SaveBackplateFileDialog =>
            saveBackplateFileDialog ?? (saveBackplateFileDialog = (new Forms.SaveFileDialog()
            {
                DefaultExt = "jpg",
                Title = ApplicationLayerResource.FileDialogManager_Save_Image_Title,
                Filter = OpenTextureFileDialog.Filter,
                InitialDirectory = userFolders.PlatesFolder
            }));

        /// <summary>
        /// Reading OpenEnvironmentFileDialog.Filter creates the environment open dialog if needed,
        /// so both dialogs offer the same formats.
        /// </summary>
        public Forms.SaveFileDialog SaveEnvironmentFileDialog =>
            saveEnvironmentFileDialog ?? (saveEnvironmentFileDialog = (new Forms.SaveFileDialog()
            {
                DefaultExt = "hdr",
                Title = ApplicationLayerResource.FileDialogManager_Save_Image_Title,
                Filter = OpenEnvironmentFileDialog.Filter,
                InitialDirectory = userFolders.EnvironmentsFolder
            }));

        public Forms.SaveFileDialog SaveBoostConfigurationFileDialog =>
            saveBoostConfigurationFileDialog ?? (saveBoostConfigurationFileDialog = (new Forms.SaveFileDialog()
            {
                DefaultExt = "xml",
                Title = ApplicationLayerResource.FileDialogManager_Save_BoostConfiguration_Title,
                Filter = ApplicationLayerResource.FDM_XML_Filename,
                InitialDirectory = userFolders.DocumentsFolder
            }));

        public Forms.SaveFileDialog SaveHotKeyFileDialog
        {
            get
            {
                var builder = new System.Text.StringBuilder();

                builder.Append(ApplicationLayerResource.FDM_XML_Filename);
                builder.Append(ApplicationLayerResource.FDM_All_Files_FilterString);

                return saveHotKeyFileDialog ?? (saveHotKeyFileDialog = (new Forms.SaveFileDialog()
                {
                    DefaultExt = "xml",
                    Title = ApplicationLayerResource.Save_KeyBoard_Shortcuts_File_Title,
                    Filter = builder.ToString(),
                    InitialDirectory = userFolders.DocumentsFolder
                }));
            }
        }

        /// <summary>
        /// SwatchPaletteFilter already ends with "|", so the all-files entry can be appended
        /// directly and the pairs stay well formed.
        /// </summary>
        public Forms.OpenFileDialog OpenSwatchPaletteFileDialog
        {
            get
            {
                return openSwatchPaletteFileDialog ?? (openSwatchPaletteFileDialog = (new Forms.OpenFileDialog
                {
                    Filter = SwatchPaletteFilter + ApplicationLayerResource.FDM_All_Files_FilterString,
                    Title = UICommandResource.ColorPickerCommands_Import_SwatchPalette_Command,
                    InitialDirectory = userFolders.DocumentsFolder
                }));
            }
        }

        public Forms.SaveFileDialog ExportSwatchPaletteFileDialog
        {
            get
            {
                return exportSwatchPaletteFileDialog ?? (exportSwatchPaletteFileDialog = (new Forms.SaveFileDialog()
                {
                    DefaultExt = "sldclr",
                    Title = UICommandResource.ColorPickerCommands_Export_SwatchPalette_Command,
                    Filter = SwatchPaletteFilter + ApplicationLayerResource.FDM_All_Files_FilterString,
                    InitialDirectory = userFolders.DocumentsFolder
                }));
            }
        }

        public Forms.SaveFileDialog SaveSunLightInfoFileDialog
        {
            get
            {
                // No title or default extension is set, so those keep their SaveFileDialog
                // defaults.
                return saveSunLightInfoFileDialog ?? (saveSunLightInfoFileDialog = (new Forms.SaveFileDialog()
                {
                    Filter = ApplicationLayerResource.FDM_SunLightInfo_Save_FilterString,
                    InitialDirectory = userFolders.DocumentsFolder
                }));
            }
        }

        /// <summary>
        /// Swatch palettes are saved as .sldclr files.
        /// </summary>
        private const string SwatchPaletteFilter = "*.sldclr|*.sldclr|";

        public Forms.SaveFileDialog ExportFileDialog
        {
            get
            {
                // The filter's label argument is an empty string. The "obj" default extension and
                // the models folder are fixed at creation.
                if (exportFileDialog == null)
                {
                    exportFileDialog = new Forms.SaveFileDialog
                    {
                        DefaultExt = "obj",
                        Title = CommonResource.C_Export,
                        InitialDirectory = userFolders.ModelsFolder,
                        Filter = sceneExporterManager.FileSaveSupportInfo.BuildFileDialogFilterString(string.Empty, false, true)
                    };

                    // Splitting on "|" gives descriptions and patterns in turn, and the index
                    // taken is the position in that flat list. For example, "FBX (*.fbx)|*.fbx|OBJ
                    // (*.obj)|*.obj" splits into four items, the first match is "OBJ (*.obj)", and
                    // FilterIndex becomes 2.
                    var split = new List<string>(exportFileDialog.Filter.Split('|'));
                    var obj = split.FirstOrDefault(x => x.ContainsInvariantIgnoreCase("obj"));
                    // If no item contains "obj", FilterIndex keeps the dialog's default.
                    if (obj != null)
                        exportFileDialog.FilterIndex = split.IndexOf(obj);
                }

                return exportFileDialog;
            }
        }

        /// <summary>
        /// The material and camera checks differ only in the extension list passed to the shared
        /// check.
        /// </summary>
        public string[] ConfirmMaterialFilenamesAndWarnUser(string[] filenames)
        {
            return ConfirmFilenamesAndWarnUser(filenames, DaldarixFileOperations.MATERIAL_FILE_EXTENSIONS);
        }

        public string[] ConfirmCameraFilenamesAndWarnUser(string[] filenames)
        {
            return ConfirmFilenamesAndWarnUser(filenames, DaldarixFileOperations.CAMERA_FILE_EXTENSIONS);
        }

        /// <summary>
        /// Sorts the names into two lists. If any name fails, one warning lists them all, one per
        /// line under the resource message. Only the passing names are returned, in input order and
        /// with duplicates kept. Empty input returns an empty array and shows nothing.
        /// </summary>
        private string[] ConfirmFilenamesAndWarnUser(string[] filenames, List<string> extensions)
        {
            var validFilenames = new List<string>();
            var invalidFilenames = new List<string>();

            VerifyFilenames(filenames, extensions, ref validFilenames, ref invalidFilenames);

            // The warning is shown only when something failed, so a fully valid selection passes
            // without any prompt.
            if (invalidFilenames.Count > 0)
            {
                notifications.Show(
                    $"{ApplicationsResource.IO_Invalid_Files_Error_Message}\n\n{string.Join("\n", invalidFilenames)}", NotificationButtons.OK, NotificationTypes.GenericWarning);
            }

            return validFilenames.ToArray();
        }

        /// <summary>
        /// Adds each name to exactly one of the two caller-owned lists, keeping input order. The
        /// lists are filled in place. A null array throws when the loop starts.
        /// </summary>
        private void VerifyFilenames(string[] filenames, List<string> extensions, ref List<string> validFilenames, ref List<string> invalidFilenames)
        {
            foreach (var filename in filenames)
            {
                if (CheckFilenameValidity(filename, extensions))
                {
                    validFilenames.Add(filename);
                }
                else
                {
                    invalidFilenames.Add(filename);
                }
            }
        }

        /// <summary>
        /// A name passes only if the file exists now and its extension is in the list.
        /// FileInfo.Extension includes the leading dot, such as ".xml", and List.Contains uses
        /// ordinal, case-sensitive string equality, so list entries must match in both dot and
        /// case. A null name makes the FileInfo constructor throw.
        /// </summary>
        private bool CheckFilenameValidity(string filename, List<string> extensions)
        {
            var fileInfo = new FileInfo(filename);
            return (fileInfo.Exists && extensions.Contains(fileInfo.Extension));
        }
    }
}
