/// <summary>
/// This file implements the interface for the ImportSettingsViewModel.
/// This way we can use the exact Interface in the IImportSettingsViewModel without having to
/// create all new public properties for those Viewmodels already using ImportSettingsViewModel.
/// </summary>
namespace Daldarix.Common.DataModel.ViewModels {
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Reflection;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.Base.Mesh;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Interfaces.Import;

    /// <summary>
    /// The import options shown to the user. Because it extends INotifyPropertyChanged, bound
    /// controls can refresh when any setting changes.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IImportSettingsViewModel : INotifyPropertyChanged {
        // properties specified by the importer
        bool ImporterProvidesGeometryData { get; set; }
        /// <summary>
        /// These capability flags describe what the importer can supply. Several of them pair with
        /// a user choice further down, such as geometry, materials, cameras, lights and decals.
        /// </summary>
        bool ImporterProvidesTessellatableGeometryData { get; set; }
        bool ImporterProvidesInternalTessellation { get; set; }
        bool ImporterProvidesMaterialData { get; set; }
        bool ImporterProvidesTextureReferenceData { get; set; }
        bool ImporterProvidesAnimationData { get; set; }
        bool ImporterProvidesCameraData { get; set; }
        bool ImporterProvidesLightData { get; set; }
        bool ImporterProvidesEnvironmentData { get; set; }
        bool ImporterProvidesDecalData { get; set; }

        // properties for user to set
        bool ImportGeometry { get; set; }
        bool ImportMaterials { get; set; }
        bool ImportAnimations { get; set; }
        bool ImportCameras { get; set; }
        bool ImportScenes { get; set; }
        bool ImportHdriBackgrounds { get; set; }
        bool ImportLights { get; set; }
        bool ImportBackplates { get; set; }
        bool ImportDecals { get; set; }

        /// <summary>
        /// Each list and single-value pair works the same way: the list holds the options and the
        /// single property holds the current choice. The same holds for the axes and for Units and
        /// Unit.
        /// </summary>
        List<ImportMaterialMappingGroupingTypes> MaterialGroupingModes { get; set; }
        ImportMaterialMappingGroupingTypes MaterialGroupingMode { get; set; }

        bool ShowCordinateOptions { get; set; }
        List<CoordinateAxes> VerticalAxes { get; set; }
        CoordinateAxes VerticalAxis { get; set; }
        List<CoordinateAxes> AvailableDepthAxes { get; set; }
        CoordinateAxes AvailableDepthAxis { get; set; }
        CoordinateAxes DepthAxis { get; set; }

        /// <summary>
        /// This is a method, unlike the settable AvailableDepthAxes property. The interface does
        /// not say how its result relates to VerticalAxis.
        /// </summary>
        List<CoordinateAxes> GetAvailableDepthAxes();

        List<Units> Units { get; set; }
        Units Unit { get; set; }

        string FileExtention { get; set; }
        /// <summary>
        /// A member with the same name and type also sits on IMeshRefinementViewModel, which is
        /// reachable through MeshRefinementViewModel below.
        /// </summary>
        double TessellationQuality { get; set; }
        bool AutomaticallyReimportFile { get; set; }
        bool SnapToFloor { get; set; }
        bool IgnoreTextureReferences { get; set; }
        bool AutoSearchForMissingTextures { get; set; }
        /// <summary>
        /// Automatic and manual texture search are separate settable flags, and nothing here makes
        /// them exclusive.
        /// </summary>
        bool ManualSearchForMissingTextures { get; set; }
        bool AllowAutoPaint { get; set; }
        /// <summary>
        /// AllowAutoPaint and AllowEnableInstancing sit next to the options they relate to. All of
        /// them are settable, so the interface itself enforces no link between them.
        /// </summary>
        bool AutoPaintDataPresent { get; set; }
        bool AutoPaint { get; set; }
        bool EnableInstancing { get; set; }
        bool AllowEnableInstancing { get; set; }
        bool IsSWImport { get; set; }
        bool ImportAnimationsIntoCurrentAnimationSet { get; set; }
        AnimationBakingModes AnimationBakingMode { get; set; }
        float KeyDensityThreshold { get; set; }

        /// <summary>
        /// Paths are added by value, removed by position, or replaced all at once from a
        /// StringCollection. TextureSearchPaths has no setter, so the collection reference cannot
        /// be swapped through this interface.
        /// </summary>
        void AddTextureSearchPath(string path);
        void RemoveTextureSearchPath(int index);
        void SetTextureSearchPaths(StringCollection paths);
        CountableObservableCollection<string> TextureSearchPaths { get; }

        bool IsPlatformImport { get; set; }
        /// <summary>
        /// Unlike IsPlatformImport and IsSWImport, this flag cannot be set through the interface.
        /// </summary>
        bool Is3DXWorks { get; }

        /// <summary>
        /// Refinement settings live on their own view model, reached through this get-only
        /// property, while DisableRetessellation stays settable here.
        /// </summary>
        IMeshRefinementViewModel MeshRefinementViewModel { get; }
        bool DisableRetessellation { get; set; }
    }
}
