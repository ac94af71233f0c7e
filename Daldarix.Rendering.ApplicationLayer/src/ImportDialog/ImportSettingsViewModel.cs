/*
 * Holds the import dialog's options as bindable properties, and each setter raises a change
 * notification only when the value actually changes. Most properties are independent flags, but a
 * few are linked. Tessellation quality and distance tolerance recompute each other through
 * MeshRefinementData. Choosing material grouping switches off animation import and automatic
 * reimport. The vertical axis decides which depth axes can be picked. The grouping choice is
 * stored as an enum, while the view binds to a lazily built list of tooltip wrappers that the SW
 * import flag invalidates.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.GlobalExceptionResources;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Presentation.BasicControls.Dialogs;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Tessellation.Types;

namespace Daldarix.Rendering.ApplicationLayer.ImportDialog
{
    /// <summary>
    /// Implements both the dialog's settings interface and the data-model one, and keeps the
    /// product settings passed in for feature and license queries.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ImportSettingsViewModel : BaseViewModel, IImportSettingsViewModel, Daldarix.Common.DataModel.ViewModels.IImportSettingsViewModel
    {
        /// <summary>
        /// Shared by all instances; it is written to only when copying texture search paths fails.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger();

        /// <summary>
        /// Plain grouping enums to choose from; they must be set before
        /// MaterialGroupingModesWithToolTips is first read, because that list is built by
        /// enumerating this one.
        /// </summary>
        private List<ImportMaterialMappingGroupingTypes> _materialGroupingModes;
        /// <summary>
        /// Cache of wrapper objects, built on first read and dropped whenever IsSWImport changes.
        /// </summary>
        private List<ImportMaterialMappingGroupingTypeWithToolTip> _materialGroupingModesWithToolTips;
        private ImportMaterialMappingGroupingTypes _materialGroupingMode;
        /// <summary>
        /// Holds the wrapper the getter found last, which is what the setter's equality check
        /// compares against.
        /// </summary>
        private ImportMaterialMappingGroupingTypeWithToolTip _materialGroupingModeWithToolTip;

        /// <summary>
        /// The four tessellation fields are kept in step: setting the quality derives the three
        /// advanced values, and setting the distance tolerance derives the quality back.
        /// </summary>
        private double tessellationQuality;

        private double distTolerance;
        private double normalAngleTolerance;
        private double maxEdgeLength;

        private bool showCordinateOptions;

        private List<CoordinateAxes> _verticalAxes;
        private List<CoordinateAxes> _availableDepthAxes;
        private CoordinateAxes _availableDepthAxis;
        private CoordinateAxes _depthAxis;
        private string fileExtention;
        private List<Units> _units;
        private Units _unit;

        /// <summary>
        /// Starts at Y, so GetAvailableDepthAxes offers X and Z until the vertical axis is changed.
        /// </summary>
        private CoordinateAxes _verticalAxis = CoordinateAxes.Y_Axis;

        private bool importerProvidesGeometryData;
        private bool importerProvidesMaterialData;
        private bool importerProvidesTextureReferenceData;
        private bool importerProvidesAnimationData;
        private bool importerProvidesCameraData;
        private bool importerProvidesLightData;
        private bool importerProvidesEnvironmentData;
        private bool importerProvidesDecalData;
        private bool importerProvidesTessellatableGeometryData;
        private bool importerProvidesInternalTessellation;
        /// <summary>
        /// Every category switch from here down to importDecals starts on, so a fresh dialog
        /// imports each kind of data the importer offers.
        /// </summary>
        private bool importGeometry = true;
        private bool importMaterials = true;
        private bool importAnimations = true;
        private bool importCameras = true;
        private bool importScenes = true;
        private bool importHdriBackgrounds = true;
        private bool importBackplates = true;
        private bool importLights = true;
        private bool importDecals = true;
        private bool ignoreInvisibleGeometry;
        private bool automaticallyReimportFile;
        private bool snapToFloor;
        private bool allowAutoPaint;
        private bool autoPaintDataPresent;
        /// <summary>
        /// AutoPaint and both missing-texture search options start on, while the other behaviour
        /// flags in this block start off.
        /// </summary>
        private bool autoPaint = true;
        private bool ignoreTextureReferences;
        private bool autoSearchForMissingTextures = true;
        private bool manualSearchForMissingTextures = true;
        /// <summary>
        /// Owned by this instance and never replaced, so the view binds to one object;
        /// notifications for it come from the methods that edit it.
        /// </summary>
        private readonly CountableObservableCollection<string> textureSearchPaths = new CountableObservableCollection<string>();
        private bool importAnimationsIntoCurrentAnimationSet = true;
        private AnimationBakingModes animationBakingMode;
        /// <summary>
        /// Key density threshold starts at 8 and the baked animation frame rate at 60; both setters
        /// compare with a float tolerance.
        /// </summary>
        private float keyDensityThreshold = 8f;
        private float frameRateForBakedAnimations = 60f;
        private bool isPlatformImport;
        /// <summary>
        /// Instancing and the permission to enable it both start as true.
        /// </summary>
        private bool _enableInstancing = true;
        private bool _allowEnableInstancing = true;
        private bool _disableRetessellation;
        private bool _isSWImport;

        /// <summary>
        /// The caller's depth axis list is kept by reference and is not checked against the Y
        /// default of VerticalAxis; a freshly built list replaces it whenever VerticalAxis changes.
        /// </summary>
        public ImportSettingsViewModel(IComposerProductSettings productSettings, List<CoordinateAxes> availableDepthAxes)
        {
            ProductSettings = productSettings;
            _availableDepthAxes = availableDepthAxes;
        }

        /// <summary>
        /// Like every importer capability flag after it, the setter returns early on an unchanged
        /// value so listeners hear only real changes; no other member of this class reads these
        /// flags.
        /// </summary>
        public bool ImporterProvidesGeometryData
        {
            get { return importerProvidesGeometryData; }
            set
            {
                if (importerProvidesGeometryData == value)
                {
                    return;
                }
                importerProvidesGeometryData = value;
                RaiseThisPropertyChanged("ImporterProvidesGeometryData");
            }
        }

        public bool ImporterProvidesTessellatableGeometryData
        {
            get { return importerProvidesTessellatableGeometryData; }
            set
            {
                if (importerProvidesTessellatableGeometryData == value)
                {
                    return;
                }
                importerProvidesTessellatableGeometryData = value;
                RaiseThisPropertyChanged("ImporterProvidesTessellatableGeometryData");
            }
        }

        public bool ImporterProvidesInternalTessellation
        {
            get { return importerProvidesInternalTessellation; }
            set
            {
                if (importerProvidesInternalTessellation == value)
                {
                    return;
                }
                importerProvidesInternalTessellation = value;
                RaiseThisPropertyChanged("ImporterProvidesInternalTessellation");
            }
        }

        public bool ImporterProvidesMaterialData
        {
            get { return importerProvidesMaterialData; }
            set
            {
                if (importerProvidesMaterialData == value)
                {
                    return;
                }
                importerProvidesMaterialData = value;
                RaiseThisPropertyChanged("ImporterProvidesMaterialData");
            }
        }

        public bool ImporterProvidesTextureReferenceData
        {
            get { return importerProvidesTextureReferenceData; }
            set
            {
                if (importerProvidesTextureReferenceData == value)
                {
                    return;
                }
                importerProvidesTextureReferenceData = value;
                RaiseThisPropertyChanged("ImporterProvidesTextureReferenceData");
            }
        }

        public bool ImporterProvidesAnimationData
        {
            get { return importerProvidesAnimationData; }
            set
            {
                if (importerProvidesAnimationData == value)
                {
                    return;
                }
                importerProvidesAnimationData = value;
                RaiseThisPropertyChanged("ImporterProvidesAnimationData");
            }
        }

        public bool ImporterProvidesCameraData
        {
            get { return importerProvidesCameraData; }
            set
            {
                if (importerProvidesCameraData == value)
                {
                    return;
                }
                importerProvidesCameraData = value;
                RaiseThisPropertyChanged("ImporterProvidesCameraData");
            }
        }

        public bool ImporterProvidesLightData
        {
            get { return importerProvidesLightData; }
            set
            {
                if (importerProvidesLightData == value)
                {
                    return;
                }
                importerProvidesLightData = value;
                RaiseThisPropertyChanged("ImporterProvidesLightData");
            }
        }

        public bool ImporterProvidesEnvironmentData
        {
            get { return importerProvidesEnvironmentData; }
            set
            {
                if (importerProvidesEnvironmentData == value)
                {
                    return;
                }
                importerProvidesEnvironmentData = value;
                RaiseThisPropertyChanged("ImporterProvidesEnvironmentData");
            }
        }

        public bool ImporterProvidesDecalData
        {
            get { return importerProvidesDecalData; }
            set
            {
                if (importerProvidesDecalData == value)
                {
                    return;
                }
                importerProvidesDecalData = value;
                RaiseThisPropertyChanged("ImporterProvidesDecalData");
            }
        }

        /// <summary>
        /// Compared with string equality, so setting the same text again raises nothing; null is
        /// accepted.
        /// </summary>
        public string FileExtention
        {
            get { return fileExtention; }
            set
            {
                if (fileExtention == value)
                {
                    return;
                }
                fileExtention = value;
                RaiseThisPropertyChanged("FileExtention");
            }
        }

        /// <summary>
        /// Compared by reference, so a new list with the same items still notifies; changing it
        /// does not clear the cached tooltip list.
        /// </summary>
        public List<ImportMaterialMappingGroupingTypes> MaterialGroupingModes
        {
            get
            {
                return _materialGroupingModes;
            }

            set
            {
                if (_materialGroupingModes == value)
                {
                    return;
                }
                _materialGroupingModes = value;
                RaiseThisPropertyChanged("MaterialGroupingModes");
            }
        }

        public List<ImportMaterialMappingGroupingTypeWithToolTip> MaterialGroupingModesWithToolTips
        {
            get
            {

                // Built on first read from MaterialGroupingModes, passing the current SW import
                // flag to each wrapper; a null MaterialGroupingModes makes the foreach throw here.
                if (_materialGroupingModesWithToolTips == null)
                {
                    _materialGroupingModesWithToolTips = new List<ImportMaterialMappingGroupingTypeWithToolTip>();

                    foreach (var materialGroupingMode in MaterialGroupingModes)
                    {
                        _materialGroupingModesWithToolTips.Add(new ImportMaterialMappingGroupingTypeWithToolTip(materialGroupingMode, _isSWImport));
                    }
                }
                return _materialGroupingModesWithToolTips;
            }

            set
            {
                if (_materialGroupingModesWithToolTips == value)
                {
                    return;
                }
                // A list assigned here replaces the cache until the next IsSWImport change clears
                // it.
                _materialGroupingModesWithToolTips = value;
                RaiseThisPropertyChanged("MaterialGroupingModesWithToolTips");
            }
        }

        public ImportMaterialMappingGroupingTypeWithToolTip MaterialGroupingModeWithToolTip
        {
            // SingleOrDefault yields null when no wrapper carries the current mode and throws if
            // two wrappers share it; the lookup also overwrites the field on every read.
            get
            {
                //This utilizes the desired setup where the source collection contains a much more complicated ImportMaterialMappingGroupingTypeWithToolTip
                //but the selected item is stored in a simpler format which requires that we map from the selected item back to the desired items
                //we do this by doing a singleordefault search out of the list of availible items to find one that matches the current selected item enum.
                _materialGroupingModeWithToolTip = MaterialGroupingModesWithToolTips.SingleOrDefault(e => e.ImportMaterialMappingGroupingType == MaterialGroupingMode);

                return _materialGroupingModeWithToolTip;
            }
            set
            {
                if (_materialGroupingModeWithToolTip == value)
                {
                    return;
                }
                // The value must not be null, because its grouping type is read at once; the enum
                // is updated before this property's own notification, so the grouping side effects
                // run first.
                _materialGroupingModeWithToolTip = value;
                MaterialGroupingMode = _materialGroupingModeWithToolTip.ImportMaterialMappingGroupingType;
                RaiseThisPropertyChanged("MaterialGroupingModeWithToolTip");
            }
        }

        public ImportMaterialMappingGroupingTypes MaterialGroupingMode
        {
            get
            {
                return _materialGroupingMode;
            }

            set
            {
                if (_materialGroupingMode == value)
                {
                    return;
                }
                _materialGroupingMode = value;
                // Material grouping forces animation import and automatic reimport off through
                // their setters, so both raise their own notifications; switching to another mode
                // later does not turn them back on.
                if (AppeareanceMaterialGroupingSelected)
                {
                    ImportAnimations = false;
                    AutomaticallyReimportFile = false;
                }
                RaiseThisPropertyChanged("MaterialGroupingMode");
                // The derived flag has no field of its own, so it is announced here whenever the
                // mode it depends on changes.
                RaisePropertyChanged("AppeareanceMaterialGroupingSelected");
            }
        }

        public bool AppeareanceMaterialGroupingSelected
        {
            // Computed on every read; true only for the Material grouping type.
            get { return MaterialGroupingMode == ImportMaterialMappingGroupingTypes.Material; }
        }

        public double TessellationQuality
        {
            get
            {
                return tessellationQuality;
            }

            set
            {
                if (MathHelpers.DoubleEqual(tessellationQuality, value))
                {
                    return;
                }
                tessellationQuality = value;
                RaiseThisPropertyChanged("TessellationQuality");
                // A fresh MeshRefinementData derives the three advanced values from the new
                // quality, and each value goes through its property setter, so the clamps and
                // notifications there apply too.
                var tessSettings = new MeshRefinementData();
                tessSettings.CalcAdvancedFromTq(value);
                // Setting DistTolerance recomputes a quality and assigns it back to
                // TessellationQuality; the equality check at the top of each setter returns early
                // when the recomputed value matches the stored one, which is what ends this mutual
                // assignment.
                DistTolerance = tessSettings.DistTolerance;
                MaxEdgeLength = tessSettings.MaxEdgeLength;
                NormalAngleTolerance = tessSettings.NormalAngleTolerance;
            }
        }

        public double DistTolerance
        {
            get
            {
                return distTolerance;
            }

            set
            {
                if (MathHelpers.DoubleEqual(distTolerance, value))
                {
                    return;
                }
                // Clamped to a floor of 0.002, the float literal widened to double; for example,
                // 0.0005 is stored as that floor. The early-return check above compares the
                // unclamped value.
                distTolerance = Math.Max(0.002f, value);
                // The quality is recomputed from the new distance together with the edge length
                // and angle values currently stored.
                var customTessSetting = new MeshRefinementData
                {
                    DistTolerance = distTolerance,
                    MaxEdgeLength = maxEdgeLength,
                    NormalAngleTolerance = normalAngleTolerance
                };
                TessellationQuality = customTessSetting.CalcTqFromAdvanced();
                RaiseThisPropertyChanged("DistTolerance");
            }
        }

        public double NormalAngleTolerance
        {
            get
            {
                return normalAngleTolerance;
            }

            set
            {
                if (MathHelpers.DoubleEqual(normalAngleTolerance, value))
                {
                    return;
                }
                // Negative angles are stored as 0, so -5 becomes 0; unlike DistTolerance, this
                // setter does not recompute TessellationQuality.
                normalAngleTolerance = Math.Max(0, value);
                RaiseThisPropertyChanged("NormalAngleTolerance");
            }
        }

        public double MaxEdgeLength
        {
            get
            {
                return maxEdgeLength;
            }

            set
            {
                if (MathHelpers.DoubleEqual(maxEdgeLength, value))
                {
                    return;
                }
                // Negative lengths are clamped to 0 in the same way, and TessellationQuality is
                // left as it is.
                maxEdgeLength = Math.Max(0, value);
                RaiseThisPropertyChanged("MaxEdgeLength");
            }
        }

        /// <summary>
        /// The category switches from here on share one pattern: an unchanged value returns early,
        /// and any other value is stored and announced. They do not affect each other, though
        /// ImportAnimations can be forced off by MaterialGroupingMode.
        /// </summary>
        public bool ImportGeometry
        {
            get
            {
                return importGeometry;
            }

            set
            {
                if (importGeometry == value)
                {
                    return;
                }
                importGeometry = value;
                RaiseThisPropertyChanged("ImportGeometry");
            }
        }

        public bool ImportMaterials
        {
            get
            {
                return importMaterials;
            }

            set
            {
                if (importMaterials == value)
                {
                    return;
                }
                importMaterials = value;
                RaiseThisPropertyChanged("ImportMaterials");
            }
        }

        public bool ImportAnimations
        {
            get
            {
                return importAnimations;
            }

            set
            {
                if (importAnimations == value)
                {
                    return;
                }
                importAnimations = value;
                RaiseThisPropertyChanged("ImportAnimations");
            }
        }

        public bool ImportCameras
        {
            get
            {
                return importCameras;
            }

            set
            {
                if (importCameras == value)
                {
                    return;
                }
                importCameras = value;
                RaiseThisPropertyChanged("ImportCameras");
            }
        }

        /// <summary>
        /// Written as a positive check instead of an early return; the behaviour is the same.
        /// </summary>
        public bool ImportScenes
        {
            get { return importScenes; }
            set
            {
                if (importScenes != value)
                {
                    importScenes = value;
                    RaiseThisPropertyChanged("ImportScenes");
                }
            }
        }

        public bool ImportHdriBackgrounds
        {
            get { return importHdriBackgrounds; }
            set
            {
                if (importHdriBackgrounds != value)
                {
                    importHdriBackgrounds = value;
                    RaiseThisPropertyChanged("ImportHdriBackgrounds");
                }
            }
        }

        public bool ImportLights
        {
            get { return importLights; }
            set
            {
                if (importLights != value)
                {
                    importLights = value;
                    RaiseThisPropertyChanged("ImportLights");
                }
            }
        }

        public bool ImportBackplates
        {
            get { return importBackplates; }
            set
            {
                if (importBackplates != value)
                {
                    importBackplates = value;
                    RaiseThisPropertyChanged("ImportBackplates");
                }
            }
        }

        public bool ImportDecals
        {
            get { return importDecals; }
            set
            {
                if (importDecals == value)
                {
                    return;
                }
                importDecals = value;
                RaiseThisPropertyChanged("ImportDecals");
            }
        }

        public bool IgnoreInvisibleGeometry
        {
            get
            {
                return ignoreInvisibleGeometry;
            }

            set
            {
                if (ignoreInvisibleGeometry == value)
                {
                    return;
                }
                ignoreInvisibleGeometry = value;
                RaiseThisPropertyChanged("IgnoreInvisibleGeometry");
            }
        }

        /// <summary>
        /// Also forced off when material grouping is selected; this setter does not stop it being
        /// set back to true afterwards.
        /// </summary>
        public bool AutomaticallyReimportFile
        {
            get { return automaticallyReimportFile; }
            set
            {
                if (automaticallyReimportFile == value)
                {
                    return;
                }
                automaticallyReimportFile = value;
                RaiseThisPropertyChanged("AutomaticallyReimportFile");
            }
        }

        public bool SnapToFloor
        {
            get
            {
                return snapToFloor;
            }

            set
            {
                if (snapToFloor == value)
                {
                    return;
                }
                snapToFloor = value;
                RaiseThisPropertyChanged("SnapToFloor");
            }
        }

        public bool IgnoreTextureReferences
        {
            get
            {
                return ignoreTextureReferences;
            }

            set
            {
                if (ignoreTextureReferences == value)
                {
                    return;
                }
                ignoreTextureReferences = value;
                RaiseThisPropertyChanged("IgnoreTextureReferences");
            }
        }

        public bool AutoSearchForMissingTextures
        {
            get { return autoSearchForMissingTextures; }
            set
            {
                if (autoSearchForMissingTextures == value)
                {
                    return;
                }
                autoSearchForMissingTextures = value;
                RaiseThisPropertyChanged("AutoSearchForMissingTextures");
            }
        }

        public bool ManualSearchForMissingTextures
        {
            get { return manualSearchForMissingTextures; }
            set
            {
                if (manualSearchForMissingTextures == value)
                {
                    return;
                }
                manualSearchForMissingTextures = value;
                RaiseThisPropertyChanged("ManualSearchForMissingTextures");
            }
        }

        /// <summary>
        /// Passed through from the product settings on every read, so ProductSettings must not be
        /// null; no change notification is raised for it.
        /// </summary>
        public IFeatureSettings FeatureSettings
        {
            get
            {
                return ProductSettings.FeatureSettings;
            }
        }

        /// <summary>
        /// Also a pass-through, reading the license flag of the product settings.
        /// </summary>
        public bool Is3DXWorks
        {
            get
            {
                return ProductSettings.License.Is3DxWorks;
            }
        }

        /// <summary>
        /// Set once in the constructor and never changed afterwards.
        /// </summary>
        public IComposerProductSettings ProductSettings { get; }

        /// <summary>
        /// Only stored and announced; this class does not link it to AutoPaint.
        /// </summary>
        public bool AllowAutoPaint
        {
            get
            {
                return allowAutoPaint;
            }

            set
            {
                if (allowAutoPaint == value)
                {
                    return;
                }
                allowAutoPaint = value;
                RaiseThisPropertyChanged("AllowAutoPaint");
            }
        }

        public bool AutoPaintDataPresent
        {
            get
            {
                return autoPaintDataPresent;
            }

            set
            {
                if (autoPaintDataPresent == value)
                {
                    return;
                }
                autoPaintDataPresent = value;
                RaiseThisPropertyChanged("AutoPaintDataPresent");
            }
        }

        /// <summary>
        /// Starts as true and is not checked here against AllowAutoPaint or AutoPaintDataPresent.
        /// </summary>
        public bool AutoPaint
        {
            get
            {
                return autoPaint;
            }

            set
            {
                if (autoPaint == value)
                {
                    return;
                }
                autoPaint = value;
                RaiseThisPropertyChanged("AutoPaint");
            }
        }


        public bool EnableInstancing {
            get {
                return _enableInstancing;
            }
            set {
                if (_enableInstancing == value) return;

                _enableInstancing = value;
                RaiseThisPropertyChanged("EnableInstancing");
            }
        }

        public bool DisableRetessellation {
            get {
                return _disableRetessellation;
            }
            set {
                if (_disableRetessellation == value) return;

                _disableRetessellation = value;
                RaiseThisPropertyChanged("DisableRetessellation");
            }
        }

        /// <summary>
        /// The dialog has no per-model refinement panel; the tessellation values are its own properties.
        /// </summary>
        public Daldarix.Common.DataModel.ViewModels.IMeshRefinementViewModel MeshRefinementViewModel => null;

        /// <summary>
        /// A plain stored flag; this class does not tie it to EnableInstancing.
        /// </summary>
        public bool AllowEnableInstancing {
            get {
                return _allowEnableInstancing;
            }
            set {
                if (_allowEnableInstancing == value) return;

                _allowEnableInstancing = value;
                RaiseThisPropertyChanged("AllowEnableInstancing");
            }
        }

        public bool IsSWImport
        {
            get
            {
                return _isSWImport;
            }
            set
            {
                // An unchanged value returns before the cache is dropped, so the tooltip list is
                // rebuilt only after a real change.
                if (_isSWImport == value) return;
                _isSWImport = value;

                //Invalidate the cached tooltip entries, which depend on the SW import flag
                _materialGroupingModesWithToolTips = null;

                //SW import can also change the tooltips of the existing MaterialGroupingModeWithTooltip object
                RaisePropertyChanged("MaterialGroupingModesWithToolTips");
                // The selected item is looked up again from the rebuilt list, so the binding must
                // get it again; if the list has not been rebuilt before that read, the getter
                // rebuilds it.
                RaisePropertyChanged("MaterialGroupingModeWithToolTip");
            }
        }

        public bool ImportAnimationsIntoCurrentAnimationSet
        {
            get
            {
                return importAnimationsIntoCurrentAnimationSet;
            }
            set
            {
                if (importAnimationsIntoCurrentAnimationSet == value)
                {
                    return;
                }
                importAnimationsIntoCurrentAnimationSet = value;
                RaiseThisPropertyChanged("ImportAnimationsIntoCurrentAnimationSet");
            }
        }

        /// <summary>
        /// Starts at the enum's default value, because the field has no initializer.
        /// </summary>
        public AnimationBakingModes AnimationBakingMode
        {
            get { return animationBakingMode; }
            set
            {
                if (animationBakingMode == value)
                {
                    return;
                }
                animationBakingMode = value;
                RaiseThisPropertyChanged("AnimationBakingMode");
            }
        }

        /// <summary>
        /// Compared with MathHelpers.FloatingEqual, so a value within its tolerance of the stored
        /// one is ignored and raises nothing.
        /// </summary>
        public float KeyDensityThreshold
        {
            get { return keyDensityThreshold; }
            set
            {
                if (MathHelpers.FloatingEqual(keyDensityThreshold, value))
                {
                    return;
                }
                keyDensityThreshold = value;
                RaiseThisPropertyChanged("KeyDensityThreshold");
            }
        }

        public float FrameRateForBakedAnimations
        {
            get { return frameRateForBakedAnimations; }
            set
            {
                if (MathHelpers.FloatingEqual(frameRateForBakedAnimations, value))
                {
                    return;
                }
                frameRateForBakedAnimations = value;
                RaiseThisPropertyChanged("FrameRateForBakedAnimations");
            }
        }

        /// <summary>
        /// Always the same collection instance; edit it through the methods below so that the
        /// TextureSearchPaths notification is raised.
        /// </summary>
        public CountableObservableCollection<string> TextureSearchPaths
        {
            get
            {
                return textureSearchPaths;
            }
        }

        public bool IsPlatformImport
        {
            get
            {
                return isPlatformImport;
            }

            set
            {
                if (isPlatformImport == value)
                {
                    return;
                }
                isPlatformImport = value;
                RaiseThisPropertyChanged("IsPlatformImport");
            }
        }

        /// <summary>
        /// Adds the path as given, with no null or duplicate check, then announces the collection
        /// property.
        /// </summary>
        public void AddTextureSearchPath(string path)
        {
            textureSearchPaths.Add(path);
            RaisePropertyChanged("TextureSearchPaths");
        }

        /// <summary>
        /// The index must be valid for the collection; it is not checked here before removal.
        /// </summary>
        public void RemoveTextureSearchPath(int index)
        {
            textureSearchPaths.RemoveAt(index);
            RaisePropertyChanged("TextureSearchPaths");
        }

        public void SetTextureSearchPaths(StringCollection paths)
        {
            // Cleared before the try block, so if copying fails the collection stays empty or
            // partly filled and no TextureSearchPaths notification is raised.
            textureSearchPaths.Clear();
            try
            {
                // A null paths argument makes the foreach throw; the exception is caught below,
                // which leaves the list empty.
                foreach (var path in paths)
                {
                    textureSearchPaths.Add(path);
                }
                RaisePropertyChanged("TextureSearchPaths");
            }
            catch (Exception e)
            {
                // Failures are logged and shown as a general error box instead of being passed to
                // the caller.
                Log.Error("Error in SetTextureSearchPaths", e);
                TextMessageBox.Show(GlobalExceptionResource.GlobalException_General, NotificationButtons.Ok, NotificationTypes.GenericError);
            }
        }

        public bool ShowCordinateOptions
        {
            get { return showCordinateOptions; }
            set
            {
                if (showCordinateOptions == value)
                {
                    return;
                }
                showCordinateOptions = value;
                RaiseThisPropertyChanged("ShowCordinateOptions");
            }
        }

        /// <summary>
        /// No equality check here, so every assignment raises a notification, even one that assigns
        /// the same list.
        /// </summary>
        public List<CoordinateAxes> VerticalAxes
        {
            get { return _verticalAxes; }
            set
            {
                _verticalAxes = value;
                RaiseThisPropertyChanged("VerticalAxes");
            }
        }

        public CoordinateAxes VerticalAxis
        {
            get { return _verticalAxis; }
            set
            {
                if (_verticalAxis == value)
                {
                    return;
                }
                _verticalAxis = value;

                //Update AvailabledepthAxes to ensure that availabledepthaxis can be calculated with the new verticalaxis selected
                AvailableDepthAxes = GetAvailableDepthAxes();

                //If the DepthAxis is the same as the VerticalAxis then we need to switch it to some other axis.  Default to first availableAxis
                if (VerticalAxis == DepthAxis)
                {
                    // Example: switching the vertical axis to Z while the depth axis is Z rebuilds
                    // the list as [X, Y], so X becomes the new depth axis.
                    AvailableDepthAxis = AvailableDepthAxes[0];
                    // Set explicitly because the AvailableDepthAxis setter returns early, without
                    // touching DepthAxis, when it already holds that axis.
                    DepthAxis = AvailableDepthAxis;
                }
                // Raised last, after the depth axis has been moved off the new vertical axis.
                RaiseThisPropertyChanged("VerticalAxis");
            }
        }

        /// <summary>
        /// Compared by reference; GetAvailableDepthAxes builds a new list on each call, so every
        /// real vertical axis change notifies.
        /// </summary>
        public List<CoordinateAxes> AvailableDepthAxes
        {
            get { return _availableDepthAxes; }
            set
            {
                if (_availableDepthAxes == value)
                {
                    return;
                }
                _availableDepthAxes = value;
                RaiseThisPropertyChanged("AvailableDepthAxes");
            }
        }

        /// <summary>
        /// Forwards each new selection to DepthAxis; DepthAxis can still be set on its own without
        /// updating this selection.
        /// </summary>
        public CoordinateAxes AvailableDepthAxis
        {
            get { return _availableDepthAxis; }
            set
            {
                if (_availableDepthAxis == value)
                {
                    return;
                }
                _availableDepthAxis = value;

                //Update the DepthAxis when the availableDeptAxis is selected
                DepthAxis = _availableDepthAxis;
                RaiseThisPropertyChanged("AvailableDepthAxis");
            }
        }

        public CoordinateAxes DepthAxis
        {
            get { return _depthAxis; }
            set
            {
                if (_depthAxis == value)
                {
                    return;
                }
                _depthAxis = value;
                RaiseThisPropertyChanged("DepthAxis");
            }
        }


        /// <summary>
        /// Compared by reference like the other list properties.
        /// </summary>
        public List<Units> Units
        {
            get
            {
                return _units;
            }

            set
            {
                if (_units == value)
                {
                    return;
                }
                _units = value;
                RaiseThisPropertyChanged("Units");
            }
        }

        /// <summary>
        /// Not checked against the Units list.
        /// </summary>
        public Units Unit
        {
            get { return _unit; }
            set
            {
                if (_unit == value)
                {
                    return;
                }
                _unit = value;
                RaiseThisPropertyChanged("Unit");
            }
        }

        /// <summary>
        /// Generates the available depth axes based on a given vertical axis.
        /// </summary>
        /// <returns></returns>
        public List<CoordinateAxes> GetAvailableDepthAxes()
        {
            // Builds a new list of the two axes other than VerticalAxis, in X, Y, Z order; for
            // example, vertical X gives [Y, Z]. A VerticalAxis value outside these three cases
            // leaves the list empty.
            var availableDepthAxes = new List<CoordinateAxes>();

            //VerticalAxes can only map to two other axes
            switch (VerticalAxis)
            {
                case CoordinateAxes.X_Axis:
                    availableDepthAxes.Add(CoordinateAxes.Y_Axis);
                    availableDepthAxes.Add(CoordinateAxes.Z_Axis);
                    break;
                case CoordinateAxes.Y_Axis:
                    availableDepthAxes.Add(CoordinateAxes.X_Axis);
                    availableDepthAxes.Add(CoordinateAxes.Z_Axis);
                    break;
                case CoordinateAxes.Z_Axis:
                    availableDepthAxes.Add(CoordinateAxes.X_Axis);
                    availableDepthAxes.Add(CoordinateAxes.Y_Axis);
                    break;
            }

            return availableDepthAxes;
        }
    }
}
