/*
 * Names that lay out project, material and camera packages: file names, subdirectory names,
 * relationship type strings, package descriptions and the current package document version.
 */
namespace Daldarix.Common.DataModel.DataStore
{
    public static class ProjectPackageConstants
    {
        /// <summary>
        /// These are const, so their values are compiled into every assembly that reads them, and a
        /// change takes effect there only after that assembly is rebuilt.
        /// </summary>
        public const string ProjectDocumentXmlFilename = "Project.xml";

        public const string PackageThumbnailFilename = "Thumb.png";

        public const string ProjectCurrentsFilename = "Currents.xml";

        public const string RenderProfilesFilename = "RenderProfiles.xml";

        public const string AssetsSubdirectoryName = "Assets";

        public const string ThumbnailsSubdirectoryName = "Thumbnails";

        public const string PackageDocumentCurrentVersion = "2011.0";

        /// <summary>
        /// Relationship types are separate strings from file names, though some share text with a
        /// file name stem, as Currents does with Currents.xml.
        /// </summary>
        public const string PackageThumbnailRelationshipType = "Thumbnail";

        public const string AssetRelationshipType = "Asset";

        public const string AssetThumbnailRelationshipType = "AssetThumbnail";

        public const string AssetThumbnailExtension = ".thb.png";

        public const string ProjectCurrentsRelationshipType = "Currents";

        public const string ProjectPackageDescription = "Daldarix Project File";

        public const string ProjectDocumentFileRelationshipType = "Project";

        public const string ModelFileRelationshipType = "ModelFile";

        //
        // MATERIALS PACKAGE
        //

        #region Material

        public const string MaterialDocumentXmlFilename = "Material.xml";

        public const string MaterialPackageDescription = "Daldarix Material File";

        public const string MaterialRelationshipType = "Material";
        #endregion

        //
        // CAMERA PACKAGE
        //

        #region Camera
        public const string CameraDocumentXmlFilename = "Camera.xml";

        public const string CameraPackageDescription = "Daldarix Camera File";

        public const string CameraRelationshipType = "Camera";
        #endregion

        /// <summary>
        /// Same text as RenderProfilesFilename without the .xml extension.
        /// </summary>
        public const string RenderProfiles = "RenderProfiles";
    }
}
