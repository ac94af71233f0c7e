namespace Daldarix.Common.Interfaces.Import
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using Daldarix.Common.Base.Types;

    /// <summary>
    /// Import options that are stored with an imported model.
    /// </summary>
    public interface IImportSettingsDataModel
    {
        /// <summary>
        /// Chooses how imported nodes are grouped for material mapping.
        /// </summary>
        ImportMaterialMappingGroupingTypes ImportMapping { get; set; }
        /// <summary>
        /// Each of these flags selects whether that kind of data is imported.
        /// </summary>
        bool ImportMaterials { get; set; }
        bool ImportAnimations { get; set; }
        bool ImportCameras { get; set; }
        bool ImportDecals { get; set; }
        bool ImportScenes { get; set; }
        bool ImportHdriBackgrounds { get; set; }
        bool ImportLights { get; set; }
        bool ImportBackplates { get; set; }
        /// <summary>
        /// When true, the source file is imported again automatically.
        /// </summary>
        bool AutomaticallyReimportFile { get; set; }
        /// <summary>
        /// Places the imported model onto the floor.
        /// </summary>
        bool SnapToFloor { get; set; }
        bool EnableInstancing { get; set; }

        /// <summary>
        /// Time of the last import of this model.
        /// </summary>
        DateTime ImportTimeStamp { get; set; }
        /// <summary>
        /// Preserved unresolved OriginalFilePath for the model we've imported
        /// </summary>
        string OriginalFilePath { get; set; }
        /// <summary>
        /// For assemblies, try to go find all the original files of said assembly
        /// </summary>
        List<string> AssemblySubFiles { get; set; }
        // Keep this as we need to understand if a CAD Import is from external/platform or from package
        bool IsPlatformImport { get; set; }
        /// <summary>
        /// Hint passed to the importer, and the importer may use it for any purpose.
        /// </summary>
        ImporterHint ImporterHint { get; set; }
    }
}
