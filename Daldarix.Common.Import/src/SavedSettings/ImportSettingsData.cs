using System;
using System.Reflection;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Exchange.Tessellation.Types;

namespace Daldarix.Common.Import.SavedSettings
{
    /// <summary>
    /// The ImportSettingsData class is an XML-serializable version of <see cref="Daldarix.Common.Interfaces.Import.IImportSettingsData"/>
    /// and is used by the <see cref="ImportSettingsDataProvider"/> to populate the data from disk based on an embedded resource.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class ImportSettingsData
    {
        /// <summary>
        /// The file extension of the asset that the setting data will apply data for.
        /// </summary>
        public string FileExtension { get; set; }

        /// <summary>
        /// The data will have a boolean for each possible option, and the boolean will be true in the data, or false
        /// when the option (import animations, for example) is omitted from the desired data.
        /// </summary>
        public bool ImportGeometry { get; set; } = true;

        /// <summary>
        /// The data will have a boolean for each possible option, and the boolean will be true in the data, or false
        /// when the option (import animations, for example) is omitted from the desired data.
        /// </summary>
        public bool ImportMaterials { get; set; } = true;

        /// <summary>
        /// The data will have a boolean for each possible option, and the boolean will be true in the data, or false
        /// when the option (import animations, for example) is omitted from the desired data.
        /// </summary>
        public bool ImportAnimations { get; set; } = true;

        /// <summary>
        /// The data will have a boolean for each possible option, and the boolean will be true in the data, or false
        /// when the option (import animations, for example) is omitted from the desired data.
        /// </summary>
        public bool ImportCameras { get; set; } = true;

        /// <summary>
        /// The data will have a boolean for each possible option, and the boolean will be true in the data, or false
        /// when the option (import animations, for example) is omitted from the desired data.
        /// </summary>
        public bool ImportScenes { get; set; } = true;

        /// <summary>
        /// The data will have a boolean for each possible option, and the boolean will be true in the data, or false
        /// when the option (import animations, for example) is omitted from the desired data.
        /// </summary>
        public bool ImportHdriBackgrounds { get; set; } = true;

        /// <summary>
        /// The data will have a boolean for each possible option, and the boolean will be true in the data, or false
        /// when the option (import animations, for example) is omitted from the desired data.
        /// </summary>
        public bool ImportBackplates { get; set; } = true;

        /// <summary>
        /// The data will have a boolean for each possible option, and the boolean will be true in the data, or false
        /// when the option (import animations, for example) is omitted from the desired data.
        /// </summary>
        public bool ImportLights { get; set; } = true;

        /// <summary>
        /// The data will have a boolean for each possible option, and the boolean will be true in the data, or false
        /// when the option (import animations, for example) is omitted from the desired data.
        /// </summary>
        public bool ImportDecals { get; set; } = true;

        /// <summary>
        /// If there are multiple materials assigned to an object via the bind, the importer can break up the object into multiple
        /// objects or it can leave it as a single object.
        /// </summary>
        public ImportMaterialMappingGroupingTypes MaterialGroupingMode { get; set; }

        /// <summary>
        /// Unlike the Import* flags, this defaults to false when absent from the XML.
        /// </summary>
        public bool AllowAutoPaint { get; set; }

        /// <summary>
        /// Under certain circumstances the auto paint value cannot be set.
        /// </summary>
        public bool AutoPaintDataPresent { get; set; }

        public bool AutoPaint { get; set; }

        /// <summary>
        /// Like the other enum properties here, this takes the enum's default value when the
        /// element is missing.
        /// </summary>
        public CoordinateAxes VerticalAxis { get; set; }

        public CoordinateAxes DepthAxis { get; set; }

        /// <summary>
        /// Enable for prefs to show capabilitly of changing vertical or depth axis.
        /// </summary>
        public bool ShowCordinateOptions { get; set; }

        public Units Unit { get; set; }

        public bool AutomaticallyReimportFile { get; set; }

        public bool SnapToFloor { get; set; }

        public bool EnableInstancing { get; set; }

        public bool DisableRetessellation { get; set; }

        /// <summary>
        /// Stays null when the XML omits it, so readers must handle that case.
        /// </summary>
        public MeshRefinementData MeshRefinementInfo { get; set; }

    }
}
