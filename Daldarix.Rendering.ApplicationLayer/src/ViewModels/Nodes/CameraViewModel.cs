namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using Daldarix.Common.AppFramework;
    using Daldarix.Common.Base.Maths;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.DataModel.Manipulate;
    using Daldarix.Common.DataModel.TransformHierarchy;
    using Daldarix.Common.DataModel.ViewModels;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.Interfaces.Controls;
    using Daldarix.Common.Interfaces.Drawing;
    using Daldarix.Common.Interfaces.Manipulate;
    using Daldarix.Common.Interfaces.Raytrace;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.Common.Interfaces.Thumbnail;
    using Daldarix.Common.Interfaces.ViewModels;
    using Daldarix.LocalizationResources.NodePropertiesResources;
    using Daldarix.Presentation.BasicControls;
    using Daldarix.Presentation.BasicControls.Helpers;
    using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
    using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
    using Daldarix.Rendering.ApplicationLayer.ViewModels.Comparer;
    using Daldarix.LorbeTra.Manipulate.Camera;
    using Daldarix.LorbeTra.Manipulate.Interfaces;
    using Color = System.Windows.Media.Color;
    using Colors = System.Windows.Media.Colors;
    using Point = System.Windows.Point;
    using Size = System.Windows.Size;

    /// <summary>
    /// The view model for a single camera's properties.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class CameraViewModel : AnimatableViewModel<ICameraDataModel>, ICameraViewModel, ISmartComboBoxItem
    {
        /// <summary>
        /// The list of AvailableRuleOfThirdsGridTypes.
        /// </summary>
        private static readonly IEnumerable<RuleOfThirdsGridType> ruleOfThirdsGridTypesList = new List<RuleOfThirdsGridType>
                                                           {
                                                               RuleOfThirdsGridType.Thirds,
                                                               RuleOfThirdsGridType.Fourths
                                                           };

        private readonly ICameraFileOperator cameraFileOperator;

        private readonly IFileDialogManager fileDialogManager;

        /// <summary>
        /// The user folders
        /// </summary>
        private readonly IUserFolders userFolders;

        private readonly ICameraManipulationManager cameraManipulationManager;

        private readonly MainWindowViewModel mainWindowViewModel;

        private readonly IRendererApi rendererApi;

        private RuleOfThirdsGridType ruleOfThirdsGridType = RuleOfThirdsGridType.Thirds;

        private bool enableRuleOfThirdsGrid;

        private Color ruleOfThirdsGridColor = Colors.Black;

        private bool aspectRatioChanged;

        private Color _ppColorFilter;

        private IViewportViewModel viewportViewModel;

        private double regionRectangleX;

        private double regionRectangleY;

        private double regionRectangleWidth;

        private double regionRectangleHeight;

        private Rect maxRegion = new Rect(0, 0, 0, 0);

        private bool isRegionLocked;

        private RelayCommand saveToFileCommand;

        private RelayCommand resetCommand;

        private RelayCommand lockCommand;

        private ParameterizedDelegateCommand setCameraOrthographicView;

        private ParameterizedDelegateCommand setCameraIsometricView;

        private Matrix34 previousPosition;

        private Matrix34 previousTarget;

        private float previousOrthoHeight;

        private float previousPerspectiveVFieldOfView;

        private CameraTypes previousCameraType;

        private bool hasPreviousData;

        private bool isInternalCameraChange;

        private DelegateCommand restoreCameraCommand;

        private DelegateCommand lockRegionAndCameraCommand;

        private DelegateCommand lockRegionCommand;

        private DelegateCommand removeRegionCommand;

        private RelayCommand setSphericalOrientationCommand;

        private List<ToonPresetSettings> ToonPresetDefinitions { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="changer">A changer object to submit changes.</param>
        /// <param name="fileDialogManager">The file dialog manager</param>
        /// <param name="cameraFileOperator">Performs operations on the CameraFile assets</param>
        /// <param name="currentViewportContextProvider">The current view context provider</param>
        /// <param name="userFolders">The user folders</param>
        /// <param name="projectDataStoreProvider">The provider of a IProjectPackageDataStore</param>
        /// <param name="nodeThumbnailQueue">The queue to enqueue the thumbnails in</param>
        /// <param name="userSettings">The User Settings</param>
        /// <param name="productSettings">The Product Create Settings</param>
        /// <param name="animationAssetAccessor">The animation asset accessor</param>
        /// <param name="positionChanger">The position changer</param>
        /// <param name="developerSettings">Disables some features if enabled</param>
        /// <param name="cameraManipulationManager">The camera manipulation manager.</param>
        /// <param name="followableViewModelProvider">the followable view model provider</param>
        /// <param name="mainWindowViewModel">The main window view model.</param>
        /// <param name="rendererApiProvider">Provider for the global renderer api.</param>
        public CameraViewModel(
            IUiChanger changer,
            IFileDialogManager fileDialogManager,
            ICameraFileOperator cameraFileOperator,
            ICurrentViewportContextProvider currentViewportContextProvider,
            IUserFolders userFolders,
            IProjectPackageDataStoreProvider projectDataStoreProvider,
            IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
            IUserSettings userSettings,
            IComposerProductSettings productSettings,
            IAnimationAssetAccessor animationAssetAccessor,
            IUiPositionChanger positionChanger,
            IDeveloperSettings developerSettings,
            ICameraManipulationManager cameraManipulationManager, 
            FollowableViewModelProvider followableViewModelProvider, 
            MainWindowViewModel mainWindowViewModel, IRendererApiProvider rendererApiProvider)
            : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, positionChanger, animationAssetAccessor, developerSettings, followableViewModelProvider, productSettings)
        {
            this.userFolders = userFolders;
            this.cameraManipulationManager = cameraManipulationManager;
            this.cameraFileOperator = cameraFileOperator;
            this.fileDialogManager = fileDialogManager;
            this.mainWindowViewModel = mainWindowViewModel;

            // The renderer API is read once at construction and used for the CPU toon support
            // check.
            this.rendererApi = rendererApiProvider.RendererApi;

            this.BuildToonPresetDefinitions();

            // The view model subscribes to user settings so ViewportAspectRatio follows display
            // method changes.
            userSettings.PropertyChanged += this.UserSettings_PropertyChanged;
        }

        /// <summary>
        /// Builds the fixed preset table that the toon preset combo box and the preset matching
        /// read from. Keys must be the same strings that CurrentSettingsMatchPreset and
        /// UpdateToonSettingsForSelectedPreset look up. Colour values use Color3F.ToString, because
        /// matching compares against that string and applying splits it on commas.
        /// </summary>
        private void BuildToonPresetDefinitions()
        {
            //create new settings if null.
            if (this.ToonPresetDefinitions == null)
            {
                this.ToonPresetDefinitions = new List<ToonPresetSettings>();
            }

            //Preset 1
            NameValueCollection newSettings = new NameValueCollection();
            newSettings.Add("ToonEdgeColor", Color3F.Black.ToString());
            newSettings.Add("ToonShadingStyle", ToonShadingStyles.Normal.ToString());
            newSettings.Add("ToonDetailLevel", "0");
            newSettings.Add("ToonShadingColorOverrideChecked", "False");
            newSettings.Add("ToonShadingOverrideColor", Color3F.White.ToString());

            ToonPresetSettings newPresetDef = new ToonPresetSettings();
            newPresetDef.presetName = ToonPresets.BlackEdges.ToString();

            newPresetDef.presetSettings = newSettings;

            // List order matters. Lookups use presetName.Contains, and Find returns the first
            // match. With Dark first, the name "Dark" resolves to Dark and not to Multi_Dark or
            // Mono_Dark.
            this.ToonPresetDefinitions.Add(newPresetDef);


            //Preset 2
            NameValueCollection newSettings2 = new NameValueCollection();
            newSettings2.Add("ToonEdgeColor", Color3F.White.ToString());
            newSettings2.Add("ToonShadingStyle", ToonShadingStyles.ToonShaded.ToString());
            newSettings2.Add("ToonDetailLevel", "0");
            newSettings2.Add("ToonShadingColorOverrideChecked", "True");
            newSettings2.Add("ToonShadingOverrideColor", Color3F.Black.ToString());

            ToonPresetSettings newPresetDef2 = new ToonPresetSettings();
            newPresetDef2.presetName = ToonPresets.WhiteOnBlack.ToString();

            newPresetDef2.presetSettings = newSettings2;

            this.ToonPresetDefinitions.Add(newPresetDef2);

            //Preset 3
            NameValueCollection newSettings3 = new NameValueCollection();
            newSettings3.Add("ToonEdgeColor", Color3F.Black.ToString());
            newSettings3.Add("ToonShadingStyle", ToonShadingStyles.ToonShaded.ToString());
            newSettings3.Add("ToonDetailLevel", "0");
            newSettings3.Add("ToonShadingColorOverrideChecked", "True");
            newSettings3.Add("ToonShadingOverrideColor", Color3F.White.ToString());

            ToonPresetSettings newPresetDef3 = new ToonPresetSettings();
            newPresetDef3.presetName = ToonPresets.BlackOnWhite.ToString();

            newPresetDef3.presetSettings = newSettings3;

            this.ToonPresetDefinitions.Add(newPresetDef3);


            //Preset 4
            NameValueCollection newSettings4 = new NameValueCollection();
            newSettings4.Add("ToonEdgeColor", Color3F.Black.ToString());
            newSettings4.Add("ToonShadingStyle", ToonShadingStyles.PlainShaded.ToString());
            newSettings4.Add("ToonDetailLevel", "0");
            newSettings4.Add("ToonShadingColorOverrideChecked", "True");
            newSettings4.Add("ToonShadingOverrideColor", Color3F.White.ToString());

            ToonPresetSettings newPresetDef4 = new ToonPresetSettings();
            newPresetDef4.presetName = ToonPresets.AmbientOcclussion.ToString();

            newPresetDef4.presetSettings = newSettings4;

            this.ToonPresetDefinitions.Add(newPresetDef4);

            //Preset 5
            NameValueCollection newSettings5 = new NameValueCollection();
            newSettings5.Add("ToonEdgeColor", Color3F.Black.ToString());
            newSettings5.Add("ToonShadingStyle", ToonShadingStyles.Normal.ToString());
            newSettings5.Add("ToonDetailLevel", "0");
            newSettings5.Add("ToonShadingColorOverrideChecked", "False");
            newSettings5.Add("ToonShadingOverrideColor", Color3F.White.ToString());

            ToonPresetSettings newPresetDef5 = new ToonPresetSettings();
            // Custom1 holds the same values as Dark. FindMatchingPreset tests Dark first, so these
            // settings report Dark, and Custom1 serves as the fallback.
            newPresetDef5.presetName = ToonPresets.Custom.ToString();

            newPresetDef5.presetSettings = newSettings5;

            this.ToonPresetDefinitions.Add(newPresetDef5);

            this.toonPresetDefinitionsBuilt = true;

        }

        /// <summary>
        /// One named preset. presetName holds the ToonPresets enum name, and presetSettings maps
        /// setting names to their string values.
        /// </summary>
        public struct ToonPresetSettings
        {
            public string presetName;
            public NameValueCollection presetSettings;
        }

        /// <summary>
        /// Sets the DataModel property.
        /// </summary>
        public override ICameraDataModel DataModel
        {
            set
            {
                // The handler is removed from the old model before base.DataModel replaces it. The
                // view model would otherwise keep reacting to a camera it no longer shows.
                if (this.DataModel != null)
                {
                    ((IBaseDataModel)this.DataModel).PropertyChanged -= this.CameraDataModelPropertyChanged;
                }

                base.DataModel = value;

                if (this.DataModel != null)
                {
                    if (this.DataModel.EnableRegionRendering)
                    {
                        // A camera loaded with region rendering already on starts with its region
                        // locked, so it is not moved by accident.
                        this.IsRegionLocked = true;
                    }

                    ((IBaseDataModel)this.DataModel).PropertyChanged += this.CameraDataModelPropertyChanged;

                    // The slider maxima are widened to fit the loaded camera. A value beyond the
                    // default range of 100 or 10 would otherwise be clipped by the slider.
                    if (this.GroundDistance > this.GroundDistanceMax)
                    {
                        this.GroundDistanceMax = this.GroundDistance;
                    }

                    if (this.GroundHeight > this.GroundHeightMax)
                    {
                        this.GroundHeightMax = this.GroundHeight;
                    }

                    if (this.FocusHeight > this.FocusHeightMax)
                    {
                        this.FocusHeightMax = this.FocusHeight;
                    }

                    // The colour filter is cached as the inverse of the white point. The
                    // PPColorFilter setter inverts again when writing, so the two stay in step.
                    this._ppColorFilter = this.DataModel.PostProcessingData.WhitePoint.Inversion().ToMediaColor();


                }
            }
        }

        /// <summary>
        /// Gets or sets the current CameraTabTabItem.
        /// </summary>
        public CameraTabTabItem CurrentCameraTabTabItem
        {
            get
            {
                return this.userSettings.SelectedCameraTabTabItem;
            }

            set
            {
                this.userSettings.SelectedCameraTabTabItem = value;
            }
        }

        /// <summary>
        /// Gets and sets the Locked property, which represents a value in DataModel.
        /// </summary>
        public bool Locked
        {
            get
            {
                return this.IsLocked;
            }

            set
            {
                this.IsLocked = value;
            }
        }

        /// <summary>
        /// Gets a comparer for this model.
        /// </summary>
        public static IBaseComparer Comparer { get; } = new CameraComparer();

        /// <summary>
        /// Gets all CameraTypes.
        /// </summary>
        public IEnumerable<CameraTypes> AllCameraTypes
        {
            get
            {
                if (this.FeatureSettings.SupportsSteroscopy || this.IsSpherical)
                {
                    return Enum.GetValues(typeof(CameraTypes)).Cast<CameraTypes>();
                }

                // Spherical is offered only when stereoscopy is supported, or when the camera is
                // already spherical so that the current value still appears in the list.
                return Enum.GetValues(typeof(CameraTypes)).Cast<CameraTypes>().Where(var => var != CameraTypes.Spherical);
            }
        }

        /// <summary>
        /// Gets all toon presets.
        /// </summary>
        public IEnumerable<ToonPresets> AllToonPresets
        {
            get
            {
                if (!this.toonPresetDefinitionsBuilt)
                {
                    this.BuildToonPresetDefinitions();
                    this.toonPresetDefinitionsBuilt = true;
                }

                return Enum.GetValues(typeof(ToonPresets)).Cast<ToonPresets>();
            }
        }

        /// <summary>
        /// Gets all ToonShadingStyles.
        /// </summary>
        public IEnumerable<ToonShadingStyles> AllToonShadingStyles
        {
            get
            {
                return Enum.GetValues(typeof(ToonShadingStyles)).Cast<ToonShadingStyles>();
            }
        }

        /// <summary>
        /// report if toon preset definitions have been assigned.
        /// </summary>
        private bool toonPresetDefinitionsBuilt = false;

        /// <summary>
        /// Gets and sets the toon filter checkbox property, which represents a value in DataModel.
        /// </summary>
        public bool EnableToonFilter
        {
            get
            {
                return this.DataModel.ToonEnabled;
            }

            set
            {
                if (this.DataModel.ToonEnabled == value)
                {
                    return;
                }

                this.changer.ChangeProperty(this.DataModel, "ToonEnabled", value);

                this.RaiseThisPropertyChanged("EnableToonFilter");
            }
        }

        /// <summary>
        /// Gets and sets the Toon edge color, which represents a value in DataModel.
        /// </summary>
        public Color ToonEdgeColor
        {
            get
            {
                return this.DataModel.ToonEdgeColor.ToMediaColor();
            }

            set
            {
                if (this.DataModel.ToonEdgeColor == value.ToColor3F())
                {
                    return;
                }

                this.changer.ChangeProperty(this.DataModel, "ToonEdgeColor", value.ToColor3F());
                this.RaiseThisPropertyChanged("ToonEdgeColor");

                //check if current settins match a preset.
                this.FindMatchingPreset();
            }
        }

        /// <summary>
        /// Gets and sets the toon shading overide color, which represents a value in DataModel.
        /// </summary>
        public Color ToonShadingOverrideColor
        {
            get
            {
                return this.DataModel.ToonShadingOverrideColor.ToMediaColor();
            }

            set
            {
                if (this.DataModel.ToonShadingOverrideColor == value.ToColor3F())
                {
                    return;
                }

                this.changer.ChangeProperty(this.DataModel, "ToonShadingOverrideColor", value.ToColor3F());
                this.RaiseThisPropertyChanged("ToonShadingOverrideColor");

                //check if current settins match a preset.
                this.FindMatchingPreset();
            }
        }

        /// <summary>
        /// Gets and sets the toon shading preset, which represents a value in DataModel.
        /// </summary>
        public void UpdateToonPresetValue(ToonPresets value, bool UpdateAllSettings)
        {
            // Reselecting the current preset does nothing. This also stops FindMatchingPreset from
            // re-entering when it reports the preset already shown.
            if (this.DataModel.ToonPreset.Equals(value))
            {
                return;
            }

            this.changer.ChangeProperty(this.DataModel, "ToonPreset", value);
            this.RaiseThisPropertyChanged("UpdateToonPresetValue");

            // Passing false only relabels the preset. FindMatchingPreset relies on this, because
            // applying settings from there would call the setters again, and they would call
            // FindMatchingPreset again.
            if (UpdateAllSettings)
            {
                this.UpdateToonSettingsForSelectedPreset(value.ToString());

            }

        }

        public ToonPresets ToonPreset 
        {
            get 
            {
                return this.DataModel.ToonPreset;
            }
            set
            {
                this.UpdateToonPresetValue(value, true);
            }
        }

        private void UpdateToonSettingsForSelectedPreset(string name)
        {
            // A custom preset keeps whatever settings the user has.
            if (name.Contains("Custom"))
                return;//dont change anything for the custom preset.

            // If nothing matches, Find returns a default struct with null settings, and the loop
            // below then fails. Every non-custom enum name needs an entry in
            // ToonPresetDefinitions.
            ToonPresetSettings presetData =  this.ToonPresetDefinitions.Find(x => x.presetName.Contains(name));

            foreach (var setting in presetData.presetSettings)
            {
                string entryValue = presetData.presetSettings[(string)setting];

                if (setting.ToString().Contains("ToonEdgeColor"))
                {
                    // Colours are stored as comma-separated float components and applied as opaque
                    // scRGB. Each assignment runs the property setter, which writes to the model
                    // and re-runs preset matching.
                    List<float> strData = entryValue.Split(',').Select(float.Parse).ToList();

                    Color colorvalue = new Color();
                    colorvalue = System.Windows.Media.Color.FromScRgb(1f, strData[0], strData[1], strData[2]);

                    this.ToonEdgeColor = colorvalue;
                }
                else if (setting.ToString().Contains("ToonShadingStyle"))
                {
                    // The style setter may also force the override checkbox. The explicit override
                    // entry is applied after it in the collection order, so the preset's own value
                    // wins.
                    this.ToonShadingStyle = (ToonShadingStyles)Enum.Parse(typeof(ToonShadingStyles), entryValue);
                }
                else if (setting.ToString().Contains("ToonDetailLevel"))
                {
                    this.ToonDetailLevel = int.Parse(entryValue);
                }
                else if (setting.ToString().Contains("ToonShadingColorOverrideChecked"))
                {
                    this.ToonShadingColorOverrideChecked = bool.Parse(entryValue);
                }
                else if (setting.ToString().Contains("ToonShadingOverrideColor"))
                {
                    List<float> strData = entryValue.Split(',').Select(float.Parse).ToList();

                    Color colorvalue = new Color();
                    colorvalue = System.Windows.Media.Color.FromScRgb(1f, strData[0], strData[1], strData[2]);

                    this.ToonShadingOverrideColor = colorvalue;
                }

            }
        }

        /// <summary>
        /// Gets and sets the Toon preset type, which represents a value in DataModel.
        /// </summary>
        public ToonShadingStyles ToonShadingStyle
        {
            get
            {
                return this.DataModel.ToonShadingStyle;
            }

            set
            {
                if (this.DataModel.ToonShadingStyle.Equals(value))
                {
                    return;
                }

                // Monochrome always uses an override colour and Standard never does. The checkbox
                // is set before the style is written, so the matching that follows sees a
                // consistent pair.
                if (value == ToonShadingStyles.PlainShaded)
                {
                    this.ToonShadingColorOverrideChecked = true;
                }

                if (value == ToonShadingStyles.Normal)
                {
                    this.ToonShadingColorOverrideChecked = false;
                }

                this.changer.ChangeProperty(this.DataModel, "ToonShadingStyle", value);
                this.RaiseThisPropertyChanged("ToonShadingStyle");

                //check if current settins match a preset.
                this.FindMatchingPreset();
            }
        }

        /// <summary>
        /// Gets and sets the toon detail level, which represents a value in DataModel.
        /// </summary>
        public int ToonDetailLevel
        {
            get
            {
                return (int)this.DataModel.ToonDetailLevel;
            }

            set
            {
                if (this.DataModel.ToonDetailLevel.Equals(value))
                {
                    return;
                }

                this.changer.ChangeProperty(this.DataModel, "ToonDetailLevel", value);
                this.RaiseThisPropertyChanged("ToonDetailLevel");

                //check if current settins match a preset.
                this.FindMatchingPreset();
            }
        }

        /// <summary>
        /// Gets and sets the toon shading color overide, which represents a value in DataModel.
        /// </summary>
        public bool ToonShadingColorOverrideChecked
        {
            get
            {
                return this.DataModel.ToonShadingColorOverrideChecked;
            }

            set
            {
                if (this.DataModel.ToonShadingColorOverrideChecked.Equals(value))
                {
                    return;
                }

                this.changer.ChangeProperty(this.DataModel, "ToonShadingColorOverrideChecked", value);
                this.RaiseThisPropertyChanged("ToonShadingColorOverrideChecked");

                //check if current settins match a preset.
                this.FindMatchingPreset();
            }
        }

        /// <summary>
        /// Gets if color overide is supported by the selected toonshadestyle
        /// </summary>
        public Boolean ToonStyleSupportsColorOverride
        {
            get
            {
                //only support color overide on the monochrome and multi
                return (this.ToonShadingStyle == ToonShadingStyles.PlainShaded || this.ToonShadingStyle == ToonShadingStyles.ToonShaded);
                
            }
        }

        /// <summary>
        /// Update the preset toon combo box to match values (just a quick way to offer them a couple of customizable presets)
        /// base this find on a list of possibilities and just test for which combination of settings are confgured.
        /// select custom from the preset list if it doesnt match specific combos.
        /// </summary>
        private void FindMatchingPreset()
        {
            //cuz I was lazy and didnt create an enumerable from the strings of ToonPresets
            //i am using the text works off the values of the individual settings to detect which set of stings matches.

            
            if (this.CurrentSettingsMatchPreset(ToonPresets.AmbientOcclussion))
            {
                this.UpdateToonPresetValue(ToonPresets.AmbientOcclussion, false);
            }
            else if (this.CurrentSettingsMatchPreset(ToonPresets.BlackEdges))
            {
                this.UpdateToonPresetValue(ToonPresets.BlackEdges, false);
            }
            else if (this.CurrentSettingsMatchPreset(ToonPresets.BlackOnWhite))
            {
                this.UpdateToonPresetValue(ToonPresets.BlackOnWhite, false);
            }
            else if (this.CurrentSettingsMatchPreset(ToonPresets.WhiteOnBlack))
            {
                this.UpdateToonPresetValue(ToonPresets.WhiteOnBlack, false);
            }
            else
            {
                this.UpdateToonPresetValue(ToonPresets.Custom, false);
            }
        }

        /// <summary>
        /// fetch the specified presets settings and test them against the current stored data in the camera.
        /// </summary>
        private Boolean CurrentSettingsMatchPreset(ToonPresets preset)
        {
            // Current values are turned into the same string forms used in the table. The
            // comparison is exact string equality, so colours must round-trip through
            // Color3F.ToString to match.
            string comparisonEdgeColor = this.ToonEdgeColor.ToColor3F().ToString();
            string comparisonSTyle = this.ToonShadingStyle.ToString();
            string comparisonDetail = this.ToonDetailLevel.ToString();
            string comparisonColorOverride = this.ToonShadingColorOverrideChecked.ToString();
            string comparisonShadingOverrideColor = this.ToonShadingOverrideColor.ToColor3F().ToString();

            // The presets are looked up by name containment, with the same first-match order as in
            // BuildToonPresetDefinitions.
            ToonPresetSettings presetData = this.ToonPresetDefinitions.Find(x => x.presetName.Contains(preset.ToString()));

            if (presetData.presetSettings["ToonEdgeColor"] == comparisonEdgeColor
                && presetData.presetSettings["ToonShadingStyle"] == comparisonSTyle
                && presetData.presetSettings["ToonDetailLevel"] == comparisonDetail
                && presetData.presetSettings["ToonShadingColorOverrideChecked"] == comparisonColorOverride
                && presetData.presetSettings["ToonShadingOverrideColor"] == comparisonShadingOverrideColor
                )
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Gets and sets the camera type, which represents a value in DataModel.
        /// </summary>
        public CameraTypes CameraType
        {
            get
            {
                return this.DataModel.CameraType;
            }

            set
            {
                // This must be read before CameraType is written, because IsSpherical reads the
                // data model. When the camera leaves Spherical and stereoscopy is unsupported,
                // AllCameraTypes changes and has to be raised again.
                bool needToRaiseCameraTypePropertyChanged = this.IsSpherical && !this.FeatureSettings.SupportsSteroscopy;
                this.changer.ChangeProperty(this.DataModel, "CameraType", value);

                if (value == CameraTypes.Spherical)
                {
                    // Spherical output is forced to 2:1. The IfNotEqual form avoids adding an undo
                    // entry when the ratio is already 2:1.
                    this.changer.ChangePropertyIfNotEqual(this.DataModel, "AspectRatio", this.DataModel.AspectRatio, new Float2(2f, 1f));
                }

                if (needToRaiseCameraTypePropertyChanged)
                {
                    this.RaisePropertyChanged("AllCameraTypes");
                }
            }
        }

        /// <summary>
        /// Gets and sets the orthographic, which represents a value in DataModel.
        /// </summary>
        public bool IsOrthographic
        {
            get
            {
                return this.DataModel.CameraType == CameraTypes.Ortho;
            }

            set
            {
                this.changer.ChangeProperty(this.DataModel, "CameraType", value ? CameraTypes.Ortho : CameraTypes.Perspective);
            }
        }
        
        /// <summary>
        /// Gets the perspective, which represents a value in DataModel.
        /// </summary>
        public bool IsPerspective
        {
            get
            {
                return this.DataModel.CameraType == CameraTypes.Perspective;
            }
        }
        
        /// <summary>
        /// Gets the spherical, which represents a value in DataModel.
        /// </summary>
        public bool IsSpherical
        {
            get
            {
                return this.DataModel.CameraType == CameraTypes.Spherical;
            }
        }

        /// <summary>
        /// Gets and sets the focal length (in mm), which represents a value in DataModel.
        /// </summary>
        public float FocalLength
        {
            get
            {
                // The data model keeps focal length in metres and the panel shows millimetres.
                // Example: 0.05 is shown as 50.
                return this.DataModel.GetFocalLength() * 1000.0f;
            }

            set
            {
                // Millimetres are converted back to metres. SetFocalLength on the data model does
                // the actual change through the changer.
                this.DataModel.SetFocalLength(this.changer, value * 0.001f);
            }
        }

        /// <summary>
        /// Gets and sets the distance to the focal plane, which represents a value in DataModel.
        /// </summary>
        public float DistanceToFocalPlane
        {
            get
            {
                return Float3.Distance(this.DataModel.GetWorldMatrix().d, this.DataModel.GetAimTargetMatrix().d);
            }
            
            set
            {
                var manipulationData = new CameraManipulationData();
                manipulationData.FromCameraData(this.DataModel);

                // Setting a value equal to the current distance within float tolerance writes
                // nothing, which avoids an undo entry that changes nothing.
                if (MathHelpers.FloatingEqual(manipulationData.Distance, value))
                {
                    return;
                }

                manipulationData.Distance = value;
                manipulationData.ConstrainToCameraSettings(this.DataModel);
                this.WriteCameraManipulationData(manipulationData);
                // After the perspective distance is written, the orthographic height is updated
                // from the same distance so a later switch to orthographic keeps a related
                // framing.
                this.OrthoHeight = value;
            }
        }

        /// <summary>
        /// Sets the ortho height, which represents a value in DataModel.
        /// </summary>
        public float OrthoHeight
        {
            set
            {
                // OrthoHeight is derived as value × tan(PerspectiveVFieldOfView / 2). Example: a
                // distance of 10 with a stored angle of 0.4 gives 10 × tan(0.2) ≈ 2.03.
                this.changer.ChangeProperty(this.DataModel, "OrthoHeight", (float)(value * Math.Tan(this.DataModel.PerspectiveVFieldOfView / 2f)));
            }
        }

        /// <summary>
        /// Gets and sets the azimuth, which represents a value in DataModel.
        /// </summary>
        public float Azimuth
        {
            get
            {
                // Manipulation angles are radians and the panel shows degrees. Example: π/2 is
                // shown as 90.
                return (float)((this.GetCameraManipulationData().Azimuth * 180.0) / Math.PI);
            }
            
            set
            {
                var manipulationData = this.GetCameraManipulationData();
                manipulationData.Azimuth = (float)(value * Math.PI / 180.0);
                this.WriteCameraManipulationData(manipulationData);
            }
        }
        
        /// <summary>
        /// Gets and sets the incline, which represents a value in DataModel.
        /// </summary>
        public float Incline
        {
            get
            {
                return (float)((this.GetCameraManipulationData().Incline * 180.0) / Math.PI);
            }
            
            set
            {
                var manipulationData = this.GetCameraManipulationData();
                manipulationData.Incline = (float)(value * Math.PI / 180.0);
                // Incline is constrained after the change, so out-of-range tilts are limited by
                // the camera settings before they are written. Azimuth and Twist are written
                // without constraint.
                manipulationData.ConstrainToCameraSettings(this.DataModel);
                this.WriteCameraManipulationData(manipulationData);
            }
        }
        
        /// <summary>
        /// Gets and sets the twist, which represents a value in DataModel.
        /// </summary>
        public float Twist
        {
            get
            {
                return (float)((this.GetCameraManipulationData().Twist * 180.0) / Math.PI);
            }
            
            set
            {
                var manipulationData = this.GetCameraManipulationData();
                manipulationData.Twist = (float)(value * Math.PI / 180.0);
                this.WriteCameraManipulationData(manipulationData);
            }
        }
        
        /// <summary>
        /// Pans the camera horizontally and/or vertically with the given delta.
        /// </summary>
        /// <param name="xDirection">The amount to pan horizontally.</param>
        /// <param name="yDirection">The amount to pan vertically.</param>
        public void PanCamera(float xDirection, float yDirection)
        {
            IResolutionSettings viewportResolutionSettings = this.currentViewportContextProvider.FindVisibleViewportViewContext().Get<IResolutionSettings>();
            Size resolution = new Size(viewportResolutionSettings.Resolution.X, viewportResolutionSettings.Resolution.Y);

            var manipulationData = this.GetCameraManipulationData();

            // Get camera right and up axes in world space
            Float3 right = Matrix34.PolarCamera(manipulationData.Focus, manipulationData.Distance, manipulationData.Azimuth, manipulationData.Incline, manipulationData.Twist).A;
            Float3 up = Matrix34.PolarCamera(manipulationData.Focus, manipulationData.Distance, manipulationData.Azimuth, manipulationData.Incline, manipulationData.Twist).B;

            // The aspect ratio of the visible viewport is passed in, so the viewing size matches
            // what is on screen, not the camera's stored aspect ratio.
            Float2 viewingSize = this.cameraManipulationManager.CameraData.GetViewingSizeAtFocusDistance((((float)resolution.Width) / ((float)resolution.Height)));
            // Mouse deltas are in pixels. Dividing by the viewport resolution gives the fraction
            // of the view crossed, and multiplying by the viewing size at focus distance turns
            // that into world units. Example: 100 px across an 800 px wide view that shows 8 units
            // moves the focus 1 unit. X is negated so the scene follows the cursor.
            manipulationData.Focus += (-right * viewingSize.X * (float)(xDirection / resolution.Width)) + (up * viewingSize.Y * (float)(yDirection / resolution.Height));

            this.WriteCameraManipulationData(manipulationData);
        }

        /// <summary>
        /// Gets the focal plane height, which represents a value in the DataModel.
        /// </summary>
        public double FocalPlaneHeight
        {
            get
            {
                if (this.IsOrthographic)
                {
                    return this.DataModel.OrthoHeight;
                }

                // The full plane height is 2 × distance × tan(PerspectiveVFieldOfView / 2).
                // Example: distance 10 and an angle of 0.4 give 2 × 10 × 0.2027 ≈ 4.05.
                // Orthographic cameras use OrthoHeight as it is.
                return 2f * this.DistanceToFocalPlane * Math.Tan(this.DataModel.PerspectiveVFieldOfView / 2f);
            }
        }

        /// <summary>
        /// Gets the focal plane width, which represents a value in the DataModel.
        /// </summary>
        public double FocalPlaneWidth
        {
            get
            {
                // Width = height × AspectRatio.X / AspectRatio.Y. Example: a height of 4.05 at
                // 16:9 gives a width of 7.2.
                return (this.FocalPlaneHeight * this.AspectRatioWidth) / this.AspectRatioHeight;
            }
        }

        /// <summary>
        /// Gets and sets the field of view, which represents a value in DataModel.
        /// </summary>
        public float FieldOfView
        {
            get
            {
                // 2f = getting the "full" field of view because the frustum angle variable holds the half the angle
                return (float)(2f * this.DataModel.PerspectiveVFieldOfView * 180f / Math.PI);
            }
            
            set
            {
                // 2f = getting the "full" field of view because the frustum angle variable holds the half the angle
                this.changer.ChangeProperty(this.DataModel, "PerspectiveVFieldOfView", (float)(value * (Math.PI / 180.0) / 2f));
            }
        }
        
        /// <summary>
        /// Gets and sets the perspective, which represents a value in DataModel.
        /// </summary>
        public float Perspective
        {
            get
            {
                // 2f = getting the "full" field of view because the frustum angle variable holds the half the angle
                return (float)(2f * this.DataModel.PerspectiveVFieldOfView * 180f / Math.PI);
            }
            
            set
            {
                // 2f = getting the "full" field of view because the frustum angle variable holds the half the angle
                using (this.changer.BeginCompositeCommand())
                {
                    var oldPFov = this.DataModel.PerspectiveVFieldOfView;
                    var newPFov = (float)(value * (Math.PI / 180.0) / 2f);


                    var manipulationData = this.GetCameraManipulationData();
                    // The stored angle is PerspectiveVFieldOfView, and the distance is scaled by
                    // tan(old/2) / tan(new/2) so the subject keeps about the same framed size.
                    // Example: old 0.2, new 0.4 gives tan(0.1) ≈ 0.1003 and tan(0.2) ≈ 0.2027. A
                    // distance of 10 becomes about 4.95.
                    manipulationData.Distance = manipulationData.Distance * (float)(Math.Tan(oldPFov / 2) / Math.Tan(newPFov / 2));
                    manipulationData.PerspectiveVFieldOfView = newPFov;
                    // Constraining runs after the distance is rescaled, so camera limits apply to
                    // the final distance, not the requested one.
                    manipulationData.ConstrainToCameraSettings(this.DataModel);
                    manipulationData.WriteToCamera(this.DataModel, this.positionChanger, this.changer);
                }
            }
        }
        
        /// <summary>
        /// Gets and sets the depth of field, which represents a value in DataModel.
        /// </summary>
        public bool EnableDepthOfField
        {
            get
            {
                return this.DataModel.EnableDepthOfField;
            }
            
            set
            {
                this.changer.ChangeProperty(this.DataModel, "EnableDepthOfField", value);

                // Turning depth of field on with no focus distance set takes the current distance
                // to the focal plane. This check runs after the change, so it reads the new state.
                if (this.DataModel.EnableDepthOfField && this.DepthOfFieldDistance == 0)
                {
                    this.DepthOfFieldDistance = this.DistanceToFocalPlane;
                }

                // Apertures below 0.01 (in the panel's millimetre units) are bumped to 0.25 mm, so
                // enabling depth of field always has a visible effect.
                if (this.DataModel.EnableDepthOfField && this.ApertureRadius < 0.01f)
                {
                    this.ApertureRadius = 0.25f;
                }
            }
        }

        /// <summary>
        /// Gets and sets the depth of field distance, which represents a value in DataModel.
        /// </summary>
        public float DepthOfFieldDistance
        {
            get
            {
                return this.DataModel.DepthOfFieldDistance;
            }
            
            set
            {
                this.changer.ChangeProperty(this.DataModel, "DepthOfFieldDistance", value);    
            }
        }

        /// <summary>
        /// Gets and sets the f-stop property, which represents a value in DataModel.
        /// </summary>
        public float FStop
        {
            get
            {
                return this.DataModel.GetFStopValue();
            }

            set
            {
                this.DataModel.SetFStopValue(this.changer, value);
            }
        }
        
        /// <summary>
        /// Gets and sets the aperature radius, which represents a value in DataModel.
        /// </summary>
        public float ApertureRadius
        {
            get
            {
                // The aperture is stored in metres and shown in millimetres. The setter multiplies
                // by 0.001 to match.
                return this.DataModel.ApertureRadius * 1000.0f;
            }
            
            set
            {
                this.changer.ChangeProperty(this.DataModel, "ApertureRadius", value * 0.001f);
            }
        }
        
        /// <summary>
        /// Gets and sets the aspect ratio width, which represents a value in DataModel.
        /// </summary>
        public double AspectRatioWidth
        {
            get
            {
                return this.DataModel.AspectRatio.X;
            }
            
            set
            {
                if (value == this.DataModel.AspectRatio.X)
                {
                    return;
                }

                double newValue = value;
                // A zero component is replaced by 1, so AspectRatio and FocalPlaneWidth never
                // divide by a zero width or height taken from this setter.
                if (value == 0)
                {
                    newValue = 1;
                }

                this.changer.ChangeProperty(this.DataModel, "AspectRatio", new Float2(newValue, this.DataModel.AspectRatio.Y));
            }
        }
        
        /// <summary>
        /// Gets and sets the aspect ratio height, which represents a value in DataModel.
        /// </summary>
        public double AspectRatioHeight
        {
            get
            {
                return this.DataModel.AspectRatio.Y;
            }
            
            set
            {
                if (value == this.DataModel.AspectRatio.Y)
                {
                    return;
                }

                double newValue = value;
                // The same rule for height: 0 becomes 1, so the ratio stays finite.
                if (value == 0)
                {
                    newValue = 1;
                }

                this.changer.ChangeProperty(this.DataModel, "AspectRatio", new Float2(this.DataModel.AspectRatio.X, newValue));
            }
        }

        /// <summary>
        /// Gets and sets the aspect ratio, which represents a value in DataModel.
        /// </summary>
        public float AspectRatio
        {
            get
            {
                float ratio;
                try
                {
                    ratio = this.DataModel.AspectRatio.X / this.DataModel.AspectRatio.Y;
                }
                catch (DivideByZeroException)
                {
                    ratio = float.NaN;
                }

                return ratio;
            }

            set
            {
                // The ratio is stored as value:1. Example: 1.777 becomes (1.777, 1), which
                // replaces any width and height pair such as 16:9.
                this.changer.ChangeProperty(this.DataModel, "AspectRatio", new Float2(value, 1));
            }
        }

        /// <summary>
        /// Gets or sets whether the aspect ratio changed
        /// </summary>
        public bool AspectRatioChanged
        {
            get
            {
                return this.aspectRatioChanged;
            }

            set
            {
                if (this.aspectRatioChanged == value)
                {
                    return;
                }

                this.aspectRatioChanged = value;
                this.RaiseThisPropertyChanged("AspectRatioChanged");
            }
        }

        /// <summary>
        /// Gets the main viewport's aspect ratio.
        /// </summary>
        public float ViewportAspectRatio
        {
            get
            {
                if (this.DataModel.StereoMode == CameraStereoTypes.StereoTwoUp && this.userSettings.DisplayMethod != DisplayMethodEnum.Raster)
                {
                    // Side by side stereo puts two eyes in one frame, so each half has half the
                    // aspect ratio when the display is not mono. Example: 16:9 ≈ 1.78 becomes
                    // 0.89.
                    return this.AspectRatio * 0.5f;
                }

                return this.AspectRatio;
            }
        }
        
        /// <summary>
        /// Gets and sets whether the camera is allowed to travel below the ground
        /// </summary>
        public bool KeepAboveGround
        {
            get
            {
                return !this.DataModel.AllowUnderGround;
            }
            
            set
            {
                // The data model stores the opposite flag, so both directions invert.
                this.changer.ChangeProperty(this.DataModel, "AllowUnderGround", !value);
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show the rule of thirds grid in the vision port.
        /// </summary>
        public bool EnableRuleOfThirdsGrid
        {
            get
            {
                return this.enableRuleOfThirdsGrid;
            }

            set
            {
                if (this.enableRuleOfThirdsGrid == value)
                {
                    return;
                }

                this.enableRuleOfThirdsGrid = value;
                this.RaiseThisPropertyChanged("EnableRuleOfThirdsGrid");
            }
        }

        /// <summary>
        /// Gets or sets the type of rule of thirds grid.
        /// </summary>
        public RuleOfThirdsGridType RuleOfThirdsGridType
        {
            get
            {
                return this.ruleOfThirdsGridType;
            }

            set
            {
                if (this.ruleOfThirdsGridType == value)
                {
                    return;
                }

                this.ruleOfThirdsGridType = value;
                this.RaiseThisPropertyChanged("RuleOfThirdsGridType");
            }
        }

        /// <summary>
        /// Gets the list of all available Rule of third types.
        /// </summary>
        public IEnumerable<RuleOfThirdsGridType> RuleOfThirdsGridTypes
        {
            get
            {
                return ruleOfThirdsGridTypesList;
            }
        }

        /// <summary>
        /// Gets or sets the color of the rule of thirds grid.
        /// </summary>
        public Color RuleOfThirdsGridColor
        {
            get
            {
                return this.ruleOfThirdsGridColor;
            }

            set
            {
                if (this.ruleOfThirdsGridColor == value)
                {
                    return;
                }

                this.ruleOfThirdsGridColor = value;
                this.RaiseThisPropertyChanged("RuleOfThirdsGridColor");
            }
        }
        
        /// <summary>
        /// Gets and sets the X position of the viewport region rectangle
        /// </summary>
        public double RegionRectangleX
        {
            get
            {
                return this.regionRectangleX;
            }

            set
            {
                this.regionRectangleX = value;
                this.RaiseThisPropertyChanged("RegionRectangleX");
            }
        }
        
        /// <summary>
        /// Gets and sets the Y position of the viewport region rectangle
        /// </summary>
        public double RegionRectangleY
        {
            get
            {
                return this.regionRectangleY;
            }

            set
            {
                this.regionRectangleY = value;
                this.RaiseThisPropertyChanged("RegionRectangleY");
            }
        }
        
        /// <summary>
        /// Gets and sets the width of the viewport region rectangle
        /// </summary>
        public double RegionRectangleWidth
        {
            get
            {
                return this.regionRectangleWidth;
            }

            set
            {
                this.regionRectangleWidth = value;
                this.RaiseThisPropertyChanged("RegionRectangleWidth");
            }
        }
        
        /// <summary>
        /// Gets and sets the height of the viewport region rectangle
        /// </summary>
        public double RegionRectangleHeight
        {
            get
            {
                return this.regionRectangleHeight;
            }

            set
            {
                this.regionRectangleHeight = value;
                this.RaiseThisPropertyChanged("RegionRectangleHeight");
            }
        }

        /// <summary>
        /// Gets and sets the MaxRegion
        /// </summary>
        public Rect MaxRegion
        {
            get
            {
                return this.maxRegion;
            }

            set
            {
                this.maxRegion = value;
                this.RaiseThisPropertyChanged("MaxRegion");
            }
        }

        /// <summary>
        /// Gets and sets the relative region rectangle.
        /// </summary>
        public Rect RegionRectangleRelative
        {
            get
            {
                return this.DataModel.RegionRectangleRelative;
            }

            set
            {
                this.changer.ChangeProperty(this.DataModel, "RegionRectangleRelative", value);
            }
        }

        /// <summary>
        /// Gets and sets the EnableRegionRendering property, which represents a value in DataModel.
        /// </summary>
        public bool EnableRegionRendering
        {
            get
            {
                return this.DataModel.EnableRegionRendering;
            }

            set
            {
                this.changer.ChangeProperty(this.DataModel, "EnableRegionRendering", value);

                if (value)
                {
                    // Turning region rendering on unlocks the region so it can be dragged. Turning
                    // it off leaves the lock state unchanged.
                    this.IsRegionLocked = false;
                }
            }
        }

        /// <summary>
        /// Gets and sets the EnableMotionBlur property, which represents a value in DataModel.
        /// </summary>
        public bool EnableMotionBlur
        {
            get
            {
                return this.DataModel.EnableMotionBlur;
            }

            set
            {
                this.changer.ChangeProperty(this.DataModel, "EnableMotionBlur", value);
            }
        }

        /// <summary>
        /// Gets and sets the AlternateNoiseSampling property, which represents a value in DataModel.
        /// </summary>
        public bool AlternateNoiseSampling
        {
            get
            {
                return this.DataModel.AlternateNoiseSampling;
            }
            set
            {
                this.changer.ChangeProperty(this.DataModel, "AlternateNoiseSampling", value);
            }
        }

        /// <summary>
        /// Gets and sets the MotionBlurShutterTime property, which represents a value in DataModel.
        /// </summary>
        public float MotionBlurShutterTime
        {
            get
            {
                // Shutter time is stored in seconds and shown in milliseconds. Example: 0.02 is
                // shown as 20.
                return this.DataModel.MotionBlurShutterTime * 1000f;
            }

            set
            {
                this.changer.ChangeProperty(this.DataModel, "MotionBlurShutterTime", value / 1000f);
            }
        }

        /// <summary>
        /// Gets or sets whether or not the region model is locked.
        /// </summary>
        public bool IsRegionLocked
        {
            get
            {
                return this.isRegionLocked;
            }

            set
            {
                if (this.isRegionLocked == value)
                {
                    return;
                }

                this.isRegionLocked = value;
                this.RaiseThisPropertyChanged("IsRegionLocked");

                // The camera cannot stay locked while its region is unlocked. Unlocking the region
                // also unlocks the camera. The opposite rule is in CameraDataModelPropertyChanged
                // under IsLocked.
                if (this.IsLocked && !this.isRegionLocked)
                {
                    this.IsLocked = false;
                }
            }
        }

        /// <summary>
        /// Gets and sets the bloom filter checkbox property, which represents a value in DataModel.
        /// </summary>
        public bool EnableBloomFilter
        {
            get
            {
                return this.DataModel.PostProcessingData.EnableBloomFilter;
            }

            set
            {
                if (this.DataModel.PostProcessingData.EnableBloomFilter == value)
                {
                    return;
                }

                this.ChangePostOp(c => c.EnableBloomFilter = value);
                this.RaiseThisPropertyChanged("EnableBloomFilter");
            }
        }

        /// <summary>
        /// Gets and sets the bloom intensity property, which represents a value in DataModel.
        /// </summary>
        public float BloomIntensity
        {
            get
            {
                return this.DataModel.PostProcessingData.BloomIntensity;
            }

            set
            {
                if (this.DataModel.PostProcessingData.BloomIntensity.Equals(value))
                {
                    return;
                }

                this.ChangePostOp(c => c.BloomIntensity = value);
            }
        }

        /// <summary>
        /// Gets and sets the bloom radius property, which represents a value in DataModel.
        /// </summary>
        public float BloomRadius
        {
            get
            {
                return this.DataModel.PostProcessingData.BloomRadius;
            }

            set
            {
                if (this.DataModel.PostProcessingData.BloomRadius.Equals(value))
                {
                    return;
                }

                this.ChangePostOp(c => c.BloomRadius = value);
            }
        }

        /// <summary>
        /// Gets and sets the bloom threshold property, which represents a value in DataModel.
        /// </summary>
        public float BloomThreshold
        {
            get
            {
                return this.DataModel.PostProcessingData.BloomThreshold;
            }

            set
            {
                if (this.DataModel.PostProcessingData.BloomThreshold.Equals(value))
                {
                    return;
                }

                this.ChangePostOp(c => c.BloomThreshold = value);
            }
        }

        /// <summary>
        /// Gets and sets the backplate lens effect property, which represents a value in DataModel.
        /// </summary>
        public bool BackplateLensEffectsEnabled
        {
            get
            {
                return this.DataModel.BackplateLensEffectsEnabled;
            }

            set
            {
                this.changer.ChangePropertyIfNotEqual(
                    this.DataModel,
                    "BackplateLensEffectsEnabled",
                    this.DataModel.BackplateLensEffectsEnabled,
                    value);
            }
        }

        /// <summary>
        /// Gets and sets the backgroundPlate tonemapping property, which represents a value in DataModel.
        /// </summary>
        public bool BackplateTonemappingEnabled
        {
            get
            {
                return this.DataModel.BackplateTonemappingEnabled;
            }

            set
            {
                this.changer.ChangePropertyIfNotEqual(
                    this.DataModel,
                    "BackplateTonemappingEnabled",
                    this.DataModel.BackplateTonemappingEnabled,
                    value);
            }
        }

        public bool BackplateFiltersDisabled
        {
            get
            {
                return !this.DataModel.BackplateTonemappingEnabled;
            }

            set
            {
                // Both backplate flags are driven to the opposite of value. The getter reflects
                // only the tonemapping flag.
                this.changer.ChangePropertyIfNotEqual(
                    this.DataModel,
                    "BackplateLensEffectsEnabled",
                    this.DataModel.BackplateLensEffectsEnabled,
                    !value);

                this.changer.ChangePropertyIfNotEqual(
                    this.DataModel,
                    "BackplateTonemappingEnabled",
                    this.DataModel.BackplateTonemappingEnabled,
                    !value);
            }
        }

        /// <summary>
        /// Gets all CameraStereoTypes.
        /// </summary>
        public IEnumerable<CameraStereoTypes> CameraStereoModeTypes
        {
            get
            {
                return Enum.GetValues(typeof(CameraStereoTypes)).Cast<CameraStereoTypes>();
            }
        }

        /// <summary>
        /// Gets and sets the Camera Stereo Mode.
        /// </summary>
        public CameraStereoTypes StereoMode
        {
            get
            {
                return this.DataModel.StereoMode;
            }

            set
            {
                // Only a real mode change writes anything, so reselecting the same mode does not
                // reset the distance or add undo steps.
                if (this.DataModel.StereoMode != value)
                {
                    this.changer.ChangeProperty(this.DataModel, "StereoMode", value);

                    // Stereo modes need a positive convergence distance. A distance at or below
                    // 0.001 is replaced by 10 when stereo is turned on. Turning stereo off leaves
                    // the distance as it is.
                    if (value != CameraStereoTypes.Mono && this.DataModel.DepthOfFieldDistance <= 0.001f)
                    {
                        this.changer.ChangeProperty(this.DataModel, "DepthOfFieldDistance", 10.0f);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Stereo properties should be enabled.
        /// </summary>
        public bool EnableStereoParameters
        {
            get
            {
                return this.DataModel.StereoMode != CameraStereoTypes.Mono;
            }
        }

        /// <summary>
        /// Gets and sets the interocular distance.
        /// </summary>
        public float InterocularDistance
        {
            get { return this.DataModel.InterocularDistance; }
            set
            {
                this.changer.ChangePropertyIfNotEqual(this.DataModel, "InterocularDistance", this.DataModel.InterocularDistance, value);
            }
        }

        /// <summary>
        /// Gets and sets the preview projected image preview enable property.
        /// </summary>
        public bool PreviewProjectedImage
        {
            get { return this.DataModel.PreviewProjectedImage; }
            set
            {
                this.changer.ChangePropertyIfNotEqual(this.DataModel, "PreviewProjectedImage", this.DataModel.PreviewProjectedImage, value);
            }
        }

        /// <summary>
        /// Gets and sets the post processing is expanded IUserSettings property.
        /// </summary>
        public bool CameraTabPostProcessingExpanded
        {
            get { return this.userSettings.CameraTabPostProcessingExpanded; }
            set { this.userSettings.CameraTabPostProcessingExpanded = value; }
        }

        /// <summary>
        /// Gets and sets the bloom is expanded IUserSettings property.
        /// </summary>
        public bool CameraTabBloomExpanded
        {
            get { return this.userSettings.CameraTabBloomExpanded; }
            set { this.userSettings.CameraTabBloomExpanded = value; }
        }

        /// <summary>
        /// Gets and sets the toon is expanded IUserSettings property.
        /// </summary>
        public bool CameraTabToonExpanded
        {
            get { return this.userSettings.CameraTabToonExpanded; }
            set { this.userSettings.CameraTabToonExpanded = value; }
        }

        public bool CanToonBeActivated
        {
            get
            {
                // Toon shading is available on GPU rendering, and on CPU only when the renderer
                // reports CPU toon support.
                return !this.rendererApi.IsCpuEnabled() || this.rendererApi.Details.SupportsCPUToonShading;
            }
        }

        /// <summary>
        /// Gets and sets the depth of field is expanded IUserSettings property.
        /// </summary>
        public bool CameraTabDepthOfFieldExpanded
        {
            get { return this.userSettings.CameraTabDepthOfFieldExpanded; }
            set { this.userSettings.CameraTabDepthOfFieldExpanded = value; }
        }

        /// <summary>
        /// Gets and sets the follow is expanded IUserSettings property.
        /// </summary>
        public bool CameraTabFollowExpanded
        {
            get { return this.userSettings.CameraTabFollowExpanded; }
            set { this.userSettings.CameraTabFollowExpanded = value; }
        }

        /// <summary>
        /// Gets and sets the render region is expanded IUserSettings property.
        /// </summary>
        public bool CameraTabRenderRegionExpanded
        {
            get { return this.userSettings.CameraTabRenderRegionExpanded; }
            set { this.userSettings.CameraTabRenderRegionExpanded = value; }
        }

        /// <summary>
        /// Gets or sets the motion blur is expanded IUserSettings property.
        /// </summary>
        public bool CameraTabMotionBlurExpanded
        {
            get { return this.userSettings.CameraTabMotionBlurExpanded; }
            set { this.userSettings.CameraTabMotionBlurExpanded = value; }
        }

        /// <summary>
        /// Gets or sets the stereo is expanded IUserSettings property.
        /// </summary>
        public bool CameraTabStereoExpanded
        {
            get { return this.userSettings.CameraTabStereoExpanded; }
            set { this.userSettings.CameraTabStereoExpanded = value; }
        }

        /// <summary>
        /// Gets and sets the lens is expanded IUserSettings property.
        /// </summary>
        public bool CameraTabLensExpanded
        {
            get { return this.userSettings.CameraTabLensExpanded; }
            set { this.userSettings.CameraTabLensExpanded = value; }
        }

        /// <summary>
        /// Gets and sets the motion camera positioning is expanded IUserSettings property.
        /// </summary>
        public bool CameraTabMotionCameraPositioningExpanded
        {
            get { return this.userSettings.CameraTabMotionCameraPositioningExpanded; }
            set { this.userSettings.CameraTabMotionCameraPositioningExpanded = value; }
        }

        /// <summary>
        /// Gets and sets the rule of thirds is expanded IUserSettings property.
        /// </summary>
        public bool CameraTabRuleOfThirdsExpanded
        {
            get { return this.userSettings.CameraTabRuleOfThirdsExpanded; }
            set { this.userSettings.CameraTabRuleOfThirdsExpanded = value; }
        }

        /// <summary>
        /// Gets the name of the data model.
        /// </summary>
        /// <remarks>The name should only be set through <see cref="INamableVm"/>.</remarks>
        public override string Name
        {
            get
            {
                if (this.Dispatcher != null)
                {
                    this.VerifyAccess();
                }
                
                // The stored default name is shown localised. A renamed camera shows its own name.
                return this.BaseDataModel.Name.Equals("Default Camera") ? NodePropertiesResource.CVM_Default_Camera_Name : this.BaseDataModel.Name;
            }

            set
            {
                if (this.Dispatcher != null)
                {
                    this.VerifyAccess();
                }
                
                // The name is written only if it is unique in the project. It is treated as not
                // unique when no viewport is visible, so the setter throws in that case too.
                if (this.CheckName(value))
                {
                    this.changer.ChangeProperty(this.BaseDataModel, "Name", value);
                }
                else
                {
                    throw new Exception(NodePropertiesResource.CN_Already_Exists);
                }
            }
        }
        
        /// <summary>
        /// Gets and sets whether post processing is enabled, which represents a value in DataModel.
        /// </summary>
        public bool EnablePostprocessing
        {
            get
            {
                return this.DataModel.PostProcessingData.Enabled;
            }
            
            set
            {
                this.ChangePostOp(c => c.Enabled = value);
            }
        }
        
        /// <summary>
        /// Gets and sets the PPColorFilter property, which represents a value in DataModel.
        /// </summary>
        public Color PPColorFilter
        {
            get
            {
                return this._ppColorFilter;
            }

            set
            {
                if (this._ppColorFilter == value)
                {
                    return;
                }

                this._ppColorFilter = value;
                this.RaiseThisPropertyChanged("PPColorFilter");
                // The cache is also refreshed when DataModel is set and whenever the data model
                // reports a PostProcessingData change.
                this.ChangePostOp(c => c.WhitePoint = value.ToColor3F().Inversion());
            }
        }

        /// <summary>
        /// Gets and sets the white point, which represents a value in DataModel.
        /// </summary>
        public Color WhitePoint
        {
            get
            {
                // The data model stores the inverse of the colour shown. The setter inverts again,
                // so get and set round-trip.
                return this.DataModel.PostProcessingData.WhitePoint.Inversion().ToMediaColor();
            }
            
            set
            {
                this.ChangePostOp(c => c.WhitePoint = value.ToColor3F().Inversion());
            }
        }
        
        /// <summary>
        /// Gets and sets the vignette, which represents a value in DataModel.
        /// </summary>
        public float Vignette
        {
            get
            {
                return this.DataModel.PostProcessingData.Vignette;
            }
            
            set
            {
                this.ChangePostOp(c => c.Vignette = value);
            }
        }

        /// <summary>
        /// Gets and sets the crush black, which represents a value in DataModel.
        /// </summary>
        public float CrushBlacks
        {
            get
            {
                return this.DataModel.PostProcessingData.CrushBlacks;
            }

            set
            {
                this.ChangePostOp(c => c.CrushBlacks = value);
            }
        }
        
        /// <summary>
        /// Gets and sets the burn highlights, which represents a value in DataModel.
        /// </summary>
        public float BurnHighlights
        {
            get
            {
                return this.DataModel.PostProcessingData.BurnHighlights;
            }
            
            set
            {
                this.ChangePostOp(c => c.BurnHighlights = value);
            }
        }
        
        /// <summary>
        /// Gets and sets the saturation, which represents a value in DataModel.
        /// </summary>
        public float Saturation
        {
            get
            {
                return this.DataModel.PostProcessingData.Saturation;
            }
            
            set
            {
                this.ChangePostOp(c => c.Saturation = value);
            }
        }
        
        /// <summary>
        /// Gets and sets the cm2 factor, which represents a value in DataModel.
        /// </summary>
        public float Cm2Factor
        {
            get
            {
                return this.DataModel.PostProcessingData.Cm2Factor;
            }
            
            set
            {
                this.ChangePostOp(c => c.Cm2Factor = value);
            }
        }
        
        /// <summary>
        /// Gets and sets the film iso, which represents a value in DataModel.
        /// </summary>
        public float FilmIso
        {
            get
            {
                return this.DataModel.PostProcessingData.FilmIso;
            }
            
            set
            {
                this.ChangePostOp(c => c.FilmIso = value);
            }
        }
        
        /// <summary>
        /// Gets and sets the camera shutter, which represents a value in DataModel.
        /// </summary>
        public float CameraShutter
        {
            get
            {
                return this.DataModel.PostProcessingData.CameraShutter;
            }
            
            set
            {
                this.ChangePostOp(c => c.CameraShutter = value);
            }
        }

        /// <summary>
        /// Gets and sets the gamma correction term
        /// </summary>
        public float GammaCorrection
        {
            get { return this.DataModel.GammaCorrection; }
            set
            {
                this.changer.ChangeProperty(this.DataModel, "GammaCorrection", value);
            }
        }
        
        /// <summary>
        /// Gets or sets the multilplier for the output color.
        /// Used to increase image brightness when the user doesn't have/allows tonemapping enabled.
        /// The value is also considered in the fireflies filter decision.
        /// </summary>
        public float OutputBrightness 
        {
            get { return this.DataModel.OutputBrightness; }

            set 
            {
                using (this.changer.BeginCompositeCommand())
                {
                    this.changer.ChangeProperty(this.DataModel, "OutputBrightness", value);
                }
                
            }
        }
        
        /// <summary>
        /// Changes the post processing op.
        /// </summary>
        /// <param name="cameraPostprocessChangeDelegate">The code to change the options.</param>
        private void ChangePostOp(CameraPostprocessChangeDelegate cameraPostprocessChangeDelegate)
        {
            // The post-processing data is cloned, changed and written back as a whole object. This
            // gives one undoable property change and does not mutate the instance the data model
            // still holds.
            var postProcessingSettings = this.DataModel.PostProcessingData.Clone() as CameraPostprocessingData;
            cameraPostprocessChangeDelegate(postProcessingSettings);
            this.changer.ChangeProperty(this.DataModel, "PostProcessingData", postProcessingSettings);
        }

        /// <summary>
        /// Gets a value indicating whether it is single selection.
        /// </summary>
        public bool IsSingleSelection
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the ground height.
        /// </summary>
        public float GroundHeight
        {
            get
            {
                return this.DataModel.GetWorldMatrix().d.y;
            }

            set
            {
                if (this.Dispatcher != null)
                {
                    this.VerifyAccess();
                }

                var worldMatrix = this.DataModel.GetWorldMatrix();
                worldMatrix.d.y = value;
                this.positionChanger.ChangeWorldPosition(this.DataModel, worldMatrix);

                if (value > this.GroundHeightMax)
                {
                    this.GroundHeightMax = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the ground distance.
        /// </summary>
        public float GroundDistance
        {
            get
            {
                var worldMatrix = this.DataModel.GetWorldMatrix();
                var aimTargetMatrix = this.DataModel.GetAimTargetMatrix();
                var latDist = new Float2(worldMatrix.d.x - aimTargetMatrix.d.x, worldMatrix.d.z - aimTargetMatrix.d.z);

                return latDist.Magnitude();
            }

            set
            {
                if (this.Dispatcher != null)
                {
                    this.VerifyAccess();
                }

                var worldMatrix = this.DataModel.GetWorldMatrix();
                var aimTargetMatrix = this.DataModel.GetAimTargetMatrix();
                var latDist = new Float2(worldMatrix.d.x - aimTargetMatrix.d.x, worldMatrix.d.z - aimTargetMatrix.d.z);
                var latMag = latDist.Magnitude();

                // To prevent a divide-by-zero, which wouldn't make sense anyways
                if (latMag < 0.0005f)
                {
                    latDist = Float2.XAxis;
                    latMag = 1f;
                }

                // Adding scale × latDist to the position moves the camera along the horizontal
                // line from the target so that its horizontal distance becomes value. Example:
                // latMag 5 and value 10 give scale 1, so the full offset is added again and the
                // new distance is 10. The y coordinate is left unchanged.
                var scale = (value / latMag) - 1.0f;

                worldMatrix.d.x += scale * latDist.x;
                worldMatrix.d.z += scale * latDist.y;

                this.positionChanger.ChangeWorldPosition(this.DataModel, worldMatrix);

                // The slider maximum only grows. A typed value beyond the range widens the range
                // instead of being clamped.
                if (value > this.GroundDistanceMax)
                {
                    this.GroundDistanceMax = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the focus height.
        /// </summary>
        public float FocusHeight
        {
            get
            {
                return this.DataModel.GetAimTargetMatrix().d.y;
            }

            set
            {
                if (this.Dispatcher != null)
                {
                    this.VerifyAccess();
                }

                var aimTarget = this.DataModel.GetAimTargetMatrix();
                aimTarget.d.y = value;
                this.positionChanger.ChangeAimTargetPosition(this.DataModel, aimTarget);

                if (value > this.FocusHeightMax)
                {
                    this.FocusHeightMax = value;
                }
            }
        }

        /// <summary>
        /// The maximum of the ground height range.
        /// </summary>
        private float groundHeightMax = 100;

        /// <summary>
        /// Gets or sets the ground height max.
        /// </summary>
        public float GroundHeightMax
        {
            get
            {
                return this.groundHeightMax;
            }

            set
            {
                if (this.Dispatcher != null)
                {
                    this.VerifyAccess();
                }

                if (MathHelpers.FloatingEqual(value, this.groundHeightMax))
                {
                    return;
                }

                this.groundHeightMax = value;
                this.RaiseThisPropertyChanged("GroundHeightMax");
            }
        }

        /// <summary>
        /// The maximum of the ground distance range.
        /// </summary>
        private float groundDistanceMax = 100;

        /// <summary>
        /// Gets or sets the ground distance max.
        /// </summary>
        public float GroundDistanceMax
        {
            get
            {
                return this.groundDistanceMax;
            }

            set
            {
                if (this.Dispatcher != null)
                {
                    this.VerifyAccess();
                }

                if (MathHelpers.FloatingEqual(value, this.groundDistanceMax))
                {
                    return;
                }

                this.groundDistanceMax = value;
                this.RaiseThisPropertyChanged("GroundDistanceMax");
            }
        }

        private float focusHeightMax = 10;

        /// <summary>
        /// Gets or sets the focus height max.
        /// </summary>
        public float FocusHeightMax
        {
            get
            {
                return this.focusHeightMax;
            }

            set
            {
                if (this.Dispatcher != null)
                {
                    this.VerifyAccess();
                }

                if (MathHelpers.FloatingEqual(value, this.focusHeightMax))
                {
                    return;
                }

                this.focusHeightMax = value;
                this.RaiseThisPropertyChanged("FocusHeightMax");
            }
        }

        /// <summary>
        /// Gets or sets whether to show the 3D widget
        /// </summary>
        public bool Display3DCameraInformation
        {
            get
            {
                return this.DataModel.Display3DCameraInformation;
            }

            set
            {
                this.changer.ChangeProperty(this.DataModel, "Display3DCameraInformation", value);
            }
        }

        /// <summary>
        /// Restores a camera to default.
        /// </summary>
        public void Reset()
        {
            // All reset steps form one composite command, so a single undo restores the previous
            // camera.
            using (this.changer.BeginCompositeCommand())
            {
                // place the camera 10 units in X and Y, 20 in Z, and focus it at the origin.
                var default3fPos = new Float3(10, 10, 20);

                CameraHelpers.LookAt(this.DataModel, default3fPos, Float3.Origin, this.changer);
                // This is the stored half-angle in radians, about 22.9 degrees of full vertical
                // field of view.
                this.changer.ChangeProperty(this.DataModel, "PerspectiveVFieldOfView", 0.2f);

                this.changer.ChangeProperty(this.DataModel, "OrthoHeight", 1f);
                this.changer.ChangeProperty(this.DataModel, "CameraType", CameraTypes.Perspective);
                this.changer.ChangeProperty(this.DataModel, "AspectRatio", new Float2(16f, 9f));
                this.changer.ChangeProperty(this.DataModel, "ShiftCenter", Float2.Origin);
                this.changer.ChangeProperty(this.DataModel, "ShiftCrop", new Float2(1f, 1f));

                // DoF
                this.changer.ChangeProperty(this.DataModel, "EnableDepthOfField", false);

                // Motion blur
                this.changer.ChangeProperty(this.DataModel, "EnableMotionBlur", false);

                this.changer.ChangeProperty(this.DataModel, "EnableRegionRendering", false);

                // PostFx
                var postProcessingSettings = new CameraPostprocessingData();
                this.changer.ChangeProperty(this.DataModel, "PostProcessingData", postProcessingSettings);

                this.changer.ChangeProperty(this.DataModel, "Display3DCameraInformation", false);
            }
        }
        
        /// <summary>
        /// Saves a camera file to disk.
        /// </summary>
        /// <param name="file">The file to save.</param>
        public void SaveToFile(string file)
        {
            this.cameraFileOperator.SaveCameraDocumentFile(file, this.DataModel);
        }

        /// <summary>
        /// Gets the view matrix.
        /// </summary>
        /// <value>
        /// The view matrix.
        /// </value>
        public Matrix44 ViewMatrix
        {
            get
            {
                var resolutionSettings = this.currentViewportContextProvider.FindVisibleViewportViewContext().Get<IResolutionSettings>();
                var resolution = new Size(resolutionSettings.Resolution.X, resolutionSettings.Resolution.Y);
                
                var frustumData = DataModel.GenerateFrustum(resolution);
                // The frustum's aspect ratio is overridden by the camera's own ratio, so the
                // matrix matches the camera and not the viewport shape.
                frustumData.AspectRatio = this.AspectRatio;
                return Matrix44.Multiply(frustumData.ViewMatrix.ToMatrix44(), frustumData.ProjectionMatrixWithShift);
            }
        }

        /// <summary>
        /// Gets the command for saving a token to a file.
        /// </summary>
        public ICommand SaveToFileCommand
        {
            get
            {
                if (this.saveToFileCommand == null)
                {
                    this.saveToFileCommand = new RelayCommand(this.ExecuteSaveToFile);
                }

                return this.saveToFileCommand;
            }
        }

        /// <summary>
        /// Executes the SaveToFileCommand command.
        /// </summary>
        /// <param name="param">A parameter passed to the command.</param>
        public void ExecuteSaveToFile(object param)
        {
            // The suggested file name is the camera's name, or "Camera" when the name is empty,
            // plus the camera file extension. It is placed in the user's cameras folder.
            string name = string.Format("{0}.{1}", string.IsNullOrEmpty(this.DataModel.Name) ? "Camera" : this.DataModel.Name, DaldarixFileOperations.CAMERA_DEFAULT_FILE_EXTENSION);
            this.fileDialogManager.SaveCameraFileDialog.FileName = System.IO.Path.Combine(this.userFolders.CamerasFolder, name);

            if (this.fileDialogManager.SaveCameraFileDialog.ShowDialog(this.fileDialogManager.Win32Window) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // Update last location
            string dir = System.IO.Path.GetDirectoryName(this.fileDialogManager.SaveCameraFileDialog.FileName);
            this.fileDialogManager.SaveCameraFileDialog.InitialDirectory = dir;

            this.SaveToFile(this.fileDialogManager.SaveCameraFileDialog.FileName);
        }

        /// <summary>
        /// The command to reset the camera.
        /// </summary>
        public ICommand ResetCommand
        {
            get
            {
                if (this.resetCommand == null)
                {
                    this.resetCommand = new RelayCommand(param => this.Reset());
                }

                return this.resetCommand;
            }
        }
        
        /// <summary>
        /// The command to lock or unlock the camera.
        /// </summary>
        public ICommand LockCommand
        {
            get
            {
                if (this.lockCommand == null)
                {
                    this.lockCommand = new RelayCommand(param => this.IsLocked = !this.IsLocked);
                }

                return this.lockCommand;
            }
        }

        /// <summary>
        /// The command to set the camera view.
        /// </summary>
        public ICommand SetCameraOrthographicView
        {
            get
            {
                if (this.setCameraOrthographicView == null)
                {
                    this.setCameraOrthographicView = new ParameterizedDelegateCommand(this.HandleSetCameraOrthographicView);
                }

                return this.setCameraOrthographicView;
            }
        }

        /// <summary>
        /// The command to set the camera view.
        /// </summary>
        public ICommand SetCameraIsometricView
        {
            get
            {
                if (this.setCameraIsometricView == null)
                {
                    this.setCameraIsometricView = new ParameterizedDelegateCommand(this.HandleSetCameraIsometricView);
                }

                return this.setCameraIsometricView;
            }
        }

        private ICommand _zoomToFit;

        /// <summary>
        /// Command to focus and zoom camera on an entire model/assembly/part
        /// </summary>
        public ICommand ZoomToFit
        {
            get { return this._zoomToFit ?? (this._zoomToFit = new RelayCommand(this.ExecuteZoomToFit)); }
        }

        private void ExecuteZoomToFit(object param)
        {
            if (this.cameraManipulationManager != null)
            {
                // Zoom to fit does nothing when no manipulation manager was supplied.
                this.cameraManipulationManager.DoFocusAndZoom();
            }            
        }

        /// <summary>
        /// Handle setting the camera view based on parameter
        /// </summary>
        /// <param name="parameter">parameter from command that describes the requested view change</param>
        private void HandleSetCameraOrthographicView(object parameter)
        {
            if (!(parameter is OrthographicViewAngle))
            {
                return;
            }

            // The snapshot is taken only while none is held. Several preset views in a row
            // therefore restore to the camera as it was before the first one, not to the previous
            // preset.
            if (!this.hasPreviousData)
            {
                this.previousTarget = this.DataModel.Target;
                this.previousPosition = this.DataModel.Position;
                this.previousOrthoHeight = this.DataModel.OrthoHeight;
                this.previousPerspectiveVFieldOfView = this.DataModel.PerspectiveVFieldOfView;
                this.previousCameraType = this.DataModel.CameraType;
            }

            // The flag has to be set before the manipulation manager moves the camera. The
            // property changes it fires would otherwise clear hasPreviousData in
            // CameraDataModelPropertyChanged. The callback passed below clears the flag once the
            // manager is done.
            this.isInternalCameraChange = true;

            this.cameraManipulationManager.SetCameraOrthographicView((OrthographicViewAngle)parameter, () => { this.isInternalCameraChange = false; });

            this.cameraManipulationManager.DoFocusAndZoom();

            // This is set after DoFocusAndZoom, so the snapshot counts as valid only once the
            // whole preset change has been issued.
            this.hasPreviousData = true;

            // The command exists only after the view has read RestoreCameraCommand. Invalidate
            // asks it to query CanRestoreCamera again so the button enables.
            if (this.restoreCameraCommand != null)
            {
                this.restoreCameraCommand.Invalidate();
            }
        }

        /// <summary>
        /// Handle setting the camera view based on parameter
        /// </summary>
        /// <param name="parameter">parameter from command that describes the requested view change</param>
        private void HandleSetCameraIsometricView(object parameter)
        {
            if (!(parameter is IsometricViewAngle))
            {
                return;
            }

            // The same snapshot rule as the orthographic handler: keep the first pre-preset state
            // across repeated preset views.
            if (!this.hasPreviousData)
            {
                this.previousTarget = this.DataModel.Target;
                this.previousPosition = this.DataModel.Position;
                this.previousOrthoHeight = this.DataModel.OrthoHeight;
                this.previousPerspectiveVFieldOfView = this.DataModel.PerspectiveVFieldOfView;
                this.previousCameraType = this.DataModel.CameraType;
            }

            // The flag is set before the call so that the changes SetIsometricView causes do not
            // discard the restore snapshot. The completion callback resets it.
            this.isInternalCameraChange = true;
            
            this.cameraManipulationManager.SetIsometricView((IsometricViewAngle)parameter, () => { this.isInternalCameraChange = false; });

            this.cameraManipulationManager.DoFocusAndZoom();

            this.hasPreviousData = true;

            if (this.restoreCameraCommand != null)
            {
                this.restoreCameraCommand.Invalidate();
            }
        }

        /// <summary>
        /// Gets the command to restore the previous camera
        /// </summary>
        public ICommand RestoreCameraCommand
        {
            get
            {
                if (this.restoreCameraCommand == null)
                {
                    this.restoreCameraCommand = new DelegateCommand(this.RestoreCameraHandler, this.CanRestoreCamera);
                }

                return this.restoreCameraCommand;
            }
        }

        /// <summary>
        /// Determines whether the restore camera command is valid.
        /// </summary>
        /// <returns>True if restore camera command can execute, false otherwise.</returns>
        private bool CanRestoreCamera()
        {
            return this.hasPreviousData;
        }

        /// <summary>
        /// Restores the previous camera.
        /// </summary>
        private void RestoreCameraHandler()
        {
            if (!this.CanRestoreCamera())
            {
                return;
            }

            // All five properties go in one composite command, so a single undo reverts the whole
            // restore.
            using (this.changer.BeginCompositeCommand())
            {
                this.changer.ChangeProperty(this.DataModel, "Target", this.previousTarget);
                this.changer.ChangeProperty(this.DataModel, "Position", this.previousPosition);
                this.changer.ChangeProperty(this.DataModel, "OrthoHeight", this.previousOrthoHeight);
                this.changer.ChangeProperty(this.DataModel, "PerspectiveVFieldOfView", this.previousPerspectiveVFieldOfView);
                this.changer.ChangeProperty(this.DataModel, "CameraType", this.previousCameraType);
            }

            // The snapshot is used up. Restore stays disabled until another preset view records a
            // new one.
            this.hasPreviousData = false;

            if (this.restoreCameraCommand != null)
            {
                this.restoreCameraCommand.Invalidate();
            }
        }

        /// <summary>
        /// Gets the command to lock the active region and camera
        /// </summary>
        public ICommand LockRegionAndCameraCommand
        {
            get
            {
                if (this.lockRegionAndCameraCommand == null)
                {
                    this.lockRegionAndCameraCommand = new DelegateCommand(this.HandleLockRegionAndCameraCommand);
                }

                return this.lockRegionAndCameraCommand;
            }
        }

        /// <summary>
        /// Handles locking the camera and region
        /// </summary>
        private void HandleLockRegionAndCameraCommand()
        {
            this.IsRegionLocked = true;
            this.IsLocked = true;
        }

        /// <summary>
        /// Gets the command to lock the active region
        /// </summary>
        public ICommand LockRegionCommand
        {
            get
            {
                // The command is created on first access and then reused.
                return this.lockRegionCommand ?? (this.lockRegionCommand = new DelegateCommand(() => { this.IsRegionLocked = true; }));
            }
        }

        /// <summary>
        /// Gets the command to remove the region
        /// </summary>
        public ICommand RemoveRegionCommand
        {
            get
            {
                return this.removeRegionCommand ?? (this.removeRegionCommand = new DelegateCommand(() => { this.EnableRegionRendering = false; }));
            }
        }

        /// <summary>
        /// The command to set the camera spherical orientation to the current view azimuth.
        /// </summary>
        public ICommand SetSphericalOrientationCommand
        {
            get
            {
                if (this.setSphericalOrientationCommand == null)
                {
                    this.setSphericalOrientationCommand = new RelayCommand(param => this.SetSphericalOrientation());
                }

                return this.setSphericalOrientationCommand;
            }
        }

        /// <summary>
        /// Sets the spherical camera orientation based on the current azimuth.
        /// </summary>
        public void SetSphericalOrientation()
        {
            // The spherical orientation is a Y rotation by the negated current azimuth, so the
            // panorama's forward direction lines up with the current view.
            this.changer.ChangePropertyIfNotEqual(this.DataModel, "SphericalCameraOrientation", this.DataModel.SphericalCameraOrientation, Matrix33.RotationY(MathHelpers.DegreesToRadians(-this.Azimuth)));
        }

        /// <summary>
        /// Handles any events signalled by the camera data model.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void CameraDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The data model can raise changes from a worker thread. The handler re-posts itself
            // to the dispatcher and returns, so every RaisePropertyChanged below runs on the UI
            // thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Common.Base.General.PropertyChangedDelegate(this.CameraDataModelPropertyChanged), sender, e);
                return;
            }

            if (this.Dispatcher != null)
            {
                this.VerifyAccess();
            }
            
            // These values come from the camera and aim-target matrices, which any model change
            // may move, so they are raised on every notification.
            this.RaisePropertyChanged("Azimuth");
            this.RaisePropertyChanged("Incline");
            this.RaisePropertyChanged("Twist");
            this.RaisePropertyChanged("DistanceToFocalPlane");
            this.RaisePropertyChanged("GroundHeight");
            this.RaisePropertyChanged("GroundDistance");
            this.RaisePropertyChanged("FocusHeight");
            this.RaisePropertyChanged("FStop");
            this.RaisePropertyChanged("FocalLength");

            // The viewport view model is looked up once, when a viewport is visible, and cached.
            // Until then each notification tries again.
            if (this.viewportViewModel == null)
            {
                var viewContext = this.currentViewportContextProvider.FindVisibleViewportViewContext();

                if (viewContext != null)
                {
                    viewportViewModel = viewContext.Get<IViewportViewModel>();

                    if (viewportViewModel != null)
                        viewportViewModel.UpdateFocalLength();
                }
            }
            else
                this.viewportViewModel.UpdateFocalLength();


            // One data model property can back several view model properties. Each branch raises
            // every dependent name, for example the field of view for both FieldOfView and
            // Perspective.
            if (e.PropertyName == "PerspectiveVFieldOfView")
            {
                this.RaisePropertyChanged("FieldOfView");
                this.RaisePropertyChanged("Perspective");
            }
            else if (e.PropertyName == "AspectRatio")
            {
                this.RaisePropertyChanged("AspectRatio");
                this.RaisePropertyChanged("AspectRatioWidth");
                this.RaisePropertyChanged("AspectRatioHeight");
                this.RaisePropertyChanged("ViewportAspectRatio");
            }
            else if (e.PropertyName == "AllowUnderGround")
            {
                this.RaisePropertyChanged("KeepAboveGround");
            }
            else if (e.PropertyName == "CameraType")
            {
                this.RaisePropertyChanged("IsOrthographic");
                this.RaisePropertyChanged("IsPerspective");
                this.RaisePropertyChanged("IsSpherical");
            }
            else if (e.PropertyName == "PostProcessingData")
            {
                this.RaisePropertyChanged("EnablePostprocessing");
                this._ppColorFilter = this.DataModel.PostProcessingData.WhitePoint.Inversion().ToMediaColor();
                this.RaisePropertyChanged("PPColorFilter");
                this.RaisePropertyChanged("WhitePoint");
                this.RaisePropertyChanged("Vignette");
                this.RaisePropertyChanged("CrushBlacks");
                this.RaisePropertyChanged("BurnHighlights");
                this.RaisePropertyChanged("Saturation");
                this.RaisePropertyChanged("Cm2Factor");
                this.RaisePropertyChanged("FilmIso");
                this.RaisePropertyChanged("CameraShutter");
                this.RaisePropertyChanged("EnableBloomFilter");
                this.RaisePropertyChanged("BloomIntensity");
                this.RaisePropertyChanged("BloomRadius");
                this.RaisePropertyChanged("BloomThreshold");
            }
            else if (e.PropertyName == "Display3DCameraInformation")
            {
                this.RaisePropertyChanged("Display3DCameraInformation");
            }
            else if (e.PropertyName == "GammaCorrection")
            {
                this.RaisePropertyChanged("GammaCorrection");
            }
            else if (e.PropertyName == "OutputBrightness") 
            {
                this.RaisePropertyChanged("OutputBrightness");
            }
            else if (e.PropertyName == "IsLocked")
            {
                this.RaisePropertyChanged("IsLocked");
                this.RaisePropertyChanged("Locked");

                // Locking the camera also locks the region. Together with the IsRegionLocked
                // setter, this keeps the camera locked only while the region is locked.
                if (!this.IsRegionLocked && this.IsLocked) {
                    this.IsRegionLocked = true;
                }
            }
            else if (e.PropertyName == "BackplateTonemappingEnabled")
            {
                this.RaisePropertyChanged("BackplateTonemappingEnabled");
                this.RaisePropertyChanged("BackplateFiltersDisabled");
            }
            else if (e.PropertyName == "BackplateLensEffectsEnabled")
            {
                this.RaisePropertyChanged("BackplateLensEffectsEnabled");
                this.RaisePropertyChanged("BackplateFiltersDisabled");
            }
            else if (e.PropertyName == "StereoMode")
            {
                this.RaisePropertyChanged("StereoMode");
                this.RaisePropertyChanged("EnableStereoParameters");
                this.RaisePropertyChanged("ViewportAspectRatio");
            }
            else if (e.PropertyName == "InterocularDistance")
            {
                this.RaisePropertyChanged("InterocularDistance");
            }
            else if (e.PropertyName == "PreviewProjectedImage")
            {
                this.RaisePropertyChanged("PreviewProjectedImage");
            }
            else if (e.PropertyName == "ToonEnabled")
            {
                this.RaisePropertyChanged("EnableToonFilter");
            }
            else if (e.PropertyName == "ToonEdgeColor")
            {
                this.RaisePropertyChanged("ToonEdgeColor");
            }
            else if (e.PropertyName == "ToonShadingStyle")
            {
                this.RaisePropertyChanged("ToonShadingStyle");
                this.RaisePropertyChanged("ToonStyleSupportsColorOverride");
            }
            else if (e.PropertyName == "ToonDetailLevel")
            {
                this.RaisePropertyChanged("ToonDetailLevel");
            }
            else if (e.PropertyName == "ToonShadingColorOverrideChecked")
            {
                this.RaisePropertyChanged("ToonShadingColorOverrideChecked");
            }
            else if (e.PropertyName == "ToonPreset")
            {
                this.RaisePropertyChanged("ToonPreset");
            }
            else if (e.PropertyName == "ToonShadingOverrideColor")
            {
                this.RaisePropertyChanged("ToonShadingOverrideColor");
            }

            // invalidate the restore camera command
            if (!this.isInternalCameraChange)
            {
                this.hasPreviousData = false;

                if (this.restoreCameraCommand != null)
                {
                    this.restoreCameraCommand.Invalidate();
                }
            }
        }

        /// <summary>
        /// ViewportAspectRatio depends on the display method in user settings as well as on the
        /// camera, so it is raised again when that setting changes.
        /// </summary>
        private void UserSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayMethod")
            {
                this.RaisePropertyChanged("ViewportAspectRatio");
            }
        }

        /// <summary>
        /// Gets or creates CameraManipulationData.
        /// </summary>
        /// <returns>CameraManipulationData.</returns>
        private CameraManipulationData GetCameraManipulationData()
        {
            // A fresh snapshot is built from the model on every call. Edits affect the camera only
            // after WriteCameraManipulationData.
            var manipulationData = new CameraManipulationData();
            manipulationData.FromCameraData(this.DataModel);
            return manipulationData;
        }

        /// <summary>
        /// Writes the values in a CameraManipulationData object to a CameraData object.
        /// </summary>
        /// <param name="cameraManipulationData">The CameraManipulationData that will be written out.</param>
        private void WriteCameraManipulationData(CameraManipulationData cameraManipulationData)
        {
            cameraManipulationData.WriteToCamera(this.DataModel, this.positionChanger, this.changer);
        }

        /// <summary>
        /// A simple check for whether a specific name is unused.
        /// </summary>
        /// <param name="proposedName">The name you want more information about.</param>
        /// <returns>True if unused, false if in use.</returns>
        private bool CheckName(string proposedName)
        {
            var viewContext = this.currentViewportContextProvider.FindVisibleViewportViewContext();
            // The camera itself is passed so that keeping its current name does not count as a
            // clash.
            return viewContext != null && viewContext.Get<IObjectNameManager>().IsNamedObjectProjectUnique(typeof(CameraDataModel), proposedName, this.DataModel as BaseDataModel);
        }

        /// Delegate for ChangePostOp method
        private delegate void CameraPostprocessChangeDelegate(CameraPostprocessingData data);
    }
}
