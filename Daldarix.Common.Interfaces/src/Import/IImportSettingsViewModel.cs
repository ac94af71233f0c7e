/*
 * Holds the state an import options view binds to: which data kinds the importer can supply, which
 * of them the user chooses to bring in, axis, unit and tessellation settings, animation baking,
 * and texture search paths. It extends INotifyPropertyChanged, so implementers raise
 * PropertyChanged to let bound views refresh. Most choices come as a pair: a List of offered
 * values and a property holding the selected one, as with Units and Unit.
 */
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.Base.Types;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Import
{
    [Obfuscation(Exclude = true)]
    public interface IImportSettingsViewModel : global::System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The ImporterProvides flags describe what the source data contains. The Import flags
        /// below are separate settable values, and nothing in this interface ties one set to the
        /// other.
        /// </summary>
        bool ImporterProvidesGeometryData { get; set; }
        bool ImporterProvidesTessellatableGeometryData { get; set; }
        bool ImporterProvidesInternalTessellation { get; set; }
        bool ImporterProvidesMaterialData { get; set; }
        bool ImporterProvidesTextureReferenceData { get; set; }
        bool ImporterProvidesAnimationData { get; set; }
        bool ImporterProvidesCameraData { get; set; }
        bool ImporterProvidesLightData { get; set; }
        bool ImporterProvidesEnvironmentData { get; set; }
        bool ImporterProvidesDecalData { get; set; }


        bool ImportGeometry { get; set; }
        bool ImportMaterials { get; set; }
        bool ImportAnimations { get; set; }
        bool ImportCameras { get; set; }
        bool ImportScenes { get; set; }
        bool ImportHdriBackgrounds { get; set; }
        bool ImportLights { get; set; }
        bool ImportBackplates { get; set; }
        bool ImportDecals { get; set; }
        List<ImportMaterialMappingGroupingTypes> MaterialGroupingModes { get; set; }
        ImportMaterialMappingGroupingTypes MaterialGroupingMode { get; set; }

        bool ShowCordinateOptions { get; set; }
        List<CoordinateAxes> VerticalAxes { get; set; }
        CoordinateAxes VerticalAxis { get; set; }
        /// <summary>
        /// Depth axes appear both as a settable list and through GetAvailableDepthAxes, and
        /// AvailableDepthAxis and DepthAxis are two distinct selected values.
        /// </summary>
        List<CoordinateAxes> AvailableDepthAxes { get; set; }
        CoordinateAxes AvailableDepthAxis { get; set; }
        CoordinateAxes DepthAxis { get; set; }
        List<CoordinateAxes> GetAvailableDepthAxes();

        List<Units> Units { get; set; }
        Units Unit { get; set; }

        string FileExtention { get; set; }

        double TessellationQuality { get; set; }

        double DistTolerance { get; set; }

        double NormalAngleTolerance { get; set; }

        double MaxEdgeLength { get; set; }
        bool IgnoreInvisibleGeometry { get; set; }

        bool AutomaticallyReimportFile { get; set; }

        bool SnapToFloor { get; set; }

        bool IgnoreTextureReferences { get; set; }

        bool AutoSearchForMissingTextures { get; set; }

        bool ManualSearchForMissingTextures { get; set; }

        bool AllowAutoPaint { get; set; }

        bool AutoPaintDataPresent { get; set; }

        bool AutoPaint { get; set; }

        bool EnableInstancing { get; set; }

        bool AllowEnableInstancing { get; set; }

        bool ImportAnimationsIntoCurrentAnimationSet { get; set; }

        AnimationBakingModes AnimationBakingMode { get; set; }
        float KeyDensityThreshold { get; set; }

        float FrameRateForBakedAnimations { get; set; }

        /// <summary>
        /// Search paths change through these three methods. RemoveTextureSearchPath works by
        /// position in TextureSearchPaths, and SetTextureSearchPaths takes a StringCollection. The
        /// collection property has only a getter, so callers cannot swap in a new instance.
        /// </summary>
        void AddTextureSearchPath(string path);
        void RemoveTextureSearchPath(int index);
        void SetTextureSearchPaths(StringCollection paths);
        CountableObservableCollection<string> TextureSearchPaths { get; }
    }
}
