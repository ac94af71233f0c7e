/*
 * Answers which file extensions a library of a given type may hold. The constructor gathers one
 * extension sequence per library type: four from fixed lists and two from the import and image
 * managers. GetAllowedFileTypes then picks one of them by library type.
 */
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.Common.AppFramework.Environment
{
    [Obfuscation(Exclude = true)]
    public class LibraryFileTypesProvider : ILibraryFileTypesProvider
    {
        /// <summary>
        /// Import and image lists come back without a dot, so one is prefixed, e.g. "png" becomes
        /// ".png".
        /// </summary>
        public LibraryFileTypesProvider(IImageManager imageManager, IImportDataSourceManager importDataSourceManager)
        {
            // Material, camera, project and light lists are taken as stored, with no dot added
            // here.
            allowedMaterialFileTypes = DaldarixFileOperations.MATERIAL_FILE_EXTENSIONS;
            allowedCameraFileTypes = DaldarixFileOperations.CAMERA_FILE_EXTENSIONS;
            allowedProjectFileTypes = DaldarixFileOperations.PROJECT_FILE_EXTENSIONS;
            // These Select queries are deferred and rerun against the support info on every
            // enumeration.
            allowedImportFileTypes = importDataSourceManager.FileLoadSupportInfo.BuildSupportedExtensionsList().Select(s => $".{s}");
            allowedImageFileTypes = imageManager.FileLoadSupportInfo.BuildSupportedExtensionsList().Select(s => $".{s}");
            allowedLightFileTypes = DaldarixFileOperations.LIGHT_FILE_EXTENSIONS;
        }

        /// <summary>
        /// The stored field itself is returned, not a copy, so repeated calls for one type give the
        /// same sequence object.
        /// </summary>
        public IEnumerable<string> GetAllowedFileTypes(LibraryType libraryType)
        {
            switch (libraryType)
            {
                case LibraryType.Cameras:
                    return allowedCameraFileTypes;
                case LibraryType.Appearances:
                    return allowedMaterialFileTypes;
                case LibraryType.Models:
                    return allowedImportFileTypes;
                case LibraryType.Projects:
                    return allowedProjectFileTypes;
                case LibraryType.Lights:
                    return allowedLightFileTypes;
                // Every library type not listed, including image libraries, gets the image
                // extensions.
                default:
                    return allowedImageFileTypes;
            }
        }

        /// <summary>
        /// There is one field per library type, except that the image list also serves every type
        /// the switch does not name.
        /// </summary>
        private readonly IEnumerable<string> allowedMaterialFileTypes;
        private readonly IEnumerable<string> allowedCameraFileTypes;
        private readonly IEnumerable<string> allowedProjectFileTypes;
        private readonly IEnumerable<string> allowedImportFileTypes;
        private readonly IEnumerable<string> allowedImageFileTypes;
        private readonly IEnumerable<string> allowedLightFileTypes;
    }
}
