using Daldarix.Common.Base.Types;
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Interfaces.Import
{
    /// <summary>
    /// Serializable settings for a single import. Every flag starts false, ImportTimeStamp starts
    /// at DateTime.MinValue, and ImportMapping and ImporterHint start at their enum's zero value,
    /// because the constructor sets none of them.
    /// </summary>
    [Serializable]
    public class ImportSettingsDataModel : IImportSettingsDataModel
    {
        /// <summary>
        /// Only AssemblySubFiles gets a value here, so a new instance never has a null list. The
        /// public setter can still assign null, so readers of the property cannot assume it is
        /// non-null.
        /// </summary>
        public ImportSettingsDataModel()
        {
            // An empty list means no assembly sub-files are known, for example when the source is
            // a single part rather than a .wcar.
            AssemblySubFiles = new List<string>();
        }

        /// <summary>
        /// The mode of import mapping that the importers will apply.
        /// </summary>
        public ImportMaterialMappingGroupingTypes ImportMapping { get; set; }

        /// <summary>
        /// Whether to import materials specified in the imported file or from the assigned library.
        /// </summary>
        public bool ImportMaterials { get; set; }

        /// <summary>
        /// Whether to import keyframe animation data embedded in the imported file.
        /// </summary>
        public bool ImportAnimations { get; set; }

        /// <summary>
        /// Whether to import named cameras (as saved in the imported file) or the default cameras.
        /// </summary>
        public bool ImportCameras { get; set; }

        /// <summary>
        /// Whether manipulation moving, rotate, scaling could create new parts ("decals")
        /// </summary>
        public bool ImportDecals { get; set; }

        /// <summary>
	    /// Whether the importer should use any flythrough scenes defined in the source file.
	    /// </summary>
        public bool ImportScenes { get; set; }

        /// <summary>
        /// Whether the importer should apply environment background from the source file.
        /// </summary>
        public bool ImportHdriBackgrounds { get; set; }

        /// <summary>
        /// Whether the importer should import lights if the source file defines them.
        /// </summary>
        public bool ImportLights { get; set; }

        /// <summary>
        /// Whether the importer should import background image if source files defines them.
        /// </summary>
        public bool ImportBackplates { get; set; }

        /// <summary>
        /// Whether the importer should reimport the file if automatic reimport is set.
        /// </summary>
        public bool AutomaticallyReimportFile { get; set; }

        /// <summary>
        /// Whether to snap the imported geometry to the floor
        /// </summary>
        public bool SnapToFloor { get; set; }

        /// <summary>
        /// Whether to enable instancing upon importing and consecutive renders
        /// </summary>
       public bool EnableInstancing { get; set; }

        /// <summary>
        /// This is used to determine if a file has changed on disk since being imported. 
        /// </summary>
        public DateTime ImportTimeStamp { get; set; }

        /// <summary>
        /// filepath if assembly: a .wcar. file path if part: same path as loaded
        /// </summary>
        public string OriginalFilePath { get; set; }

        /// <summary>
        /// This is the list of subfiles when a .wcar has been opened.
        /// </summary>
        public List<string> AssemblySubFiles { get; set; }

        /// <summary>
        /// Whether this is a platform import.
        /// </summary>
        public bool IsPlatformImport { get; set; }

        /// <summary>
        /// This enum should specify the format that we expect to import. It effects loading 
        /// files into the database where a file extension is not always enough to determine
        /// the suitible importer to use. For example, whether to interpret a file as a non-
        /// editable JT file or an editable JT file can only be decided by this parameter.
        /// </summary>
        public Daldarix.Common.Base.Types.ImporterHint ImporterHint { get; set; }
    }
}
