/*
 * Presents one texture slot of a material for editing, binding UI properties and commands to two
 * data models. Per-texture operations such as tiling, shift, rotation, amplification and
 * modulation live on the material model under a path set once. Sampling modes and normal-map
 * settings live on the texture model. Each setter copies the current value object, changes one
 * field and hands the copy to the changer, while property-changed handlers on both models are
 * moved onto the dispatcher thread and re-raise the dependent view properties. An optional file
 * watcher reloads the image after edits on disk, with a one-second debounce timer.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using Daldarix.Common.Asset.Asset;
    using Daldarix.Common.Base.General;
    using Daldarix.Common.Base.Maths;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.Graphics.Direct3DWrapper;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.Interfaces.Animation;
    using Daldarix.Common.Interfaces.Asset;
    using Daldarix.Common.Interfaces.Draw;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.Common.Interfaces.Thumbnail;
    using Daldarix.Presentation.BasicControls;
    using Daldarix.Presentation.BasicControls.Helpers;
    using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
    using Daldarix.Raytrace.Neuray.Viewer.Extensions;
    using Daldarix.LorbeTra.Manipulate.Interfaces;
    using Daldarix.UI.Commands;
#pragma warning disable 1591

    /// <summary>
    /// View-model for a texture node, expected to receive both DataModel and MaterialDataModel plus
    /// TextureOperationsPropertyPath before its texture-operation properties are read. Subclasses
    /// override the virtual capability flags, TextureWrapper and the Remove, Load and Save hooks.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TextureViewModel : BaseTextureViewModel, IDisposable
    {
        #region Variables

        private readonly IFileDialogManager fileDialogManager;
        protected readonly IComposerProductSettings productSettings;
        protected IInventoryMaterialDataModel materialDataModel;
        /// <summary>
        /// Key used with GetValue and ChangeProperty on the material model, and compared against
        /// property-changed names to detect edits to this texture's operations.
        /// </summary>
        private string textureOperationsPropertyPath;
        /// <summary>
        /// Names raised as property-changed notifications whenever the material's texture
        /// operations change, so bound controls re-read their values.
        /// </summary>
        private readonly IList textureOperationsProperties = new ArrayList
                                                             {
                                                                 "TileS",
                                                                 "TileT",
                                                                 "ShiftS",
                                                                 "ShiftT",
                                                                 "Amplification",
                                                                 "InvertBumpTexture",
                                                                 "EnableTextureModulation",
                                                                 "ColorGain",
                                                                 "Rotation",
                                                                 "IsActive",
                                                                 "TextureModulate",
                                                                 "UseLuminanceAsAlpha"
                                                             };

        /// <summary>
        /// Names raised when the texture model reports a TextureSettings change; they match the
        /// RepeatU, RepeatV and RepeatW view properties.
        /// </summary>
        private readonly IList textureSettingsProperties = new ArrayList
                                                           {
                                                               "RepeatU",
                                                               "RepeatV",
                                                               "RepeatW"
                                                           };

        private bool _watchFileForChanges;
        private FileSystemWatcher _fileSystemWatcher;
        private DelegateCommand _watchFileForChangesCommand;

        /// <summary>
        /// Guards _fileWatcherTimer, which is touched both by watcher events on thread-pool threads
        /// and by the timer callback.
        /// </summary>
        private readonly object _fileWatcherLock = new object();
        /// <summary>
        /// One-shot debounce timer; null when no reload is pending.
        /// </summary>
        private Timer _fileWatcherTimer;
        /// <summary>
        /// Debounce and retry delay in milliseconds.
        /// </summary>
        private const int FileWatcherDelay = 1000;
        private RelayCommand _jumpToTexMapTabCommand;
        /// <summary>
        /// Upper range for the amplification control; starts at 10 and is only ever raised by the
        /// Amplification setter.
        /// </summary>
        private float amplificationMax = 10;
        /// <summary>
        /// TileS divided by TileT, captured when the data model is set or linking is re-enabled,
        /// and used to keep the two tilings proportional while linked.
        /// </summary>
        private float tileAspectRatio;
        #endregion
        #region Constructors

        public TextureViewModel(IUiChanger changer, IProjectPackageDataStoreProvider projectDataStoreProvider,
                                    ICurrentViewportContextProvider currentViewportContextProvider,
                                    IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
                                    IUserSettings userSettings, IAnimationAssetAccessor animationAssetAccessor, IUiPositionChanger positionChanger,
                                    IDeveloperSettings developerSettings, IFileDialogManager fileDialogManager,
                                    IComposerProductSettings productSettings)
               : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, positionChanger, animationAssetAccessor, developerSettings, productSettings)
        {
            this.fileDialogManager = fileDialogManager;
            this.productSettings = productSettings;
        }

        /// <summary>
        /// Stops and releases the file watcher; a pending debounce timer is left to run out on its
        /// own.
        /// </summary>
        public void Dispose()
        {
            DestroyFileSystemWatcher();
        }

        public virtual IInventoryMaterialDataModel MaterialDataModel
        {
            get
            {
                return materialDataModel;
            }
            // Write-once: the first assignment subscribes to the material's change events, and any
            // later one throws, so the handler is never attached to two materials.
            set
            {
                if (materialDataModel != null)
                {
                    throw new Exception("Can't change MaterialNode");
                }
                materialDataModel = value;
                MaterialDataModel.PropertyChanged += HandleMaterialNodePropertyChanged;
            }
        }

        /// <summary>Sets the data model for the Texture from which the view-model will be instantiated.</summary>
        public override IInventoryTextureDataModel DataModel
        {
            // Moves the change subscription from the previous texture model to the new one before
            // reading tiling, so events from the old model stop reaching this view-model.
            set
            {
                if (DataModel != null)
                {
                    DataModel.PropertyChanged -= HandleNodePropertyChanged;
                }
                base.DataModel = value;
                DataModel.PropertyChanged += HandleNodePropertyChanged;
                // Example: TileS 4 and TileT 2 give a ratio of 2. With TileT at 0 the float
                // division gives Infinity, or NaN when both are 0, rather than throwing.
                tileAspectRatio = TileS / TileT;
            }
        }
        #endregion

        #region Properties
        public bool IsGenericTexture
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Stored on the material model, not on the texture, so every texture of the material sees
        /// the same value.
        /// </summary>
        public bool BumpAsDisplacement
        {
            get
            {
                return materialDataModel.BumpAsDisplacement;
            }
            set
            {
                changer.ChangeProperty(materialDataModel, () => materialDataModel.BumpAsDisplacement, value);
            }
        }

        public ICommand JumpToTexMapTabCommand
        {
            get
            {
                          
                // Only checks the thread when a dispatcher exists; the command is created on first
                // access and reused afterwards.
                Dispatcher?.VerifyAccess();
                return _jumpToTexMapTabCommand ?? (_jumpToTexMapTabCommand = new RelayCommand(param => JumpToTexMapping()));
            }
    }

    public void JumpToTexMapping()
        {
            Dispatcher?.VerifyAccess();
            // Switches the owning material view's tab; throws if Material has not been set.
            GetBaseMaterialViewModel().CurrentMaterialTabTabItem = MaterialTabTabItem.TextureMapping;
        }

		public MaterialViewModel Material { get; set; }
		public override BaseMaterialViewModel GetBaseMaterialViewModel()
		{
			return Material;
		}

        public string ImagePath
        {
            get
            {
                if (!Dispatcher.CheckAccess())
                {
                    // Calls from another thread are marshalled synchronously to the dispatcher,
                    // which then re-enters this getter on the UI thread.
                    return Dispatcher.Invoke(() => ImagePath);
                }

                return DataModel == null ? string.Empty : DataModel.GetImagePath();
            }
        }

        public string ImageFilename
        {
            get
            {
                Dispatcher?.VerifyAccess();

                // Path.GetFileName can throw ArgumentException on invalid path characters, in
                // which case an empty name is returned.
                var imagePath = ImagePath;
                if (!string.IsNullOrWhiteSpace(imagePath))
                {
                    try
                    {
                        return Path.GetFileName(imagePath);
                    }
                    catch (ArgumentException)
                    {
                        // nothing works, returning empty
                    }
                }
                return string.Empty;
            }
            set
            {
                //This presumably used to trigger a property changed, but it wasn't seeming to work
                //For now, this node property is de facto read only
            }
        }

        public string FullImageFilename
        {
            get
            {
                Dispatcher?.VerifyAccess();

                string imagePath = ImagePath;
                // Unlike ImageFilename, this returns the full path and only when the file
                // currently exists on disk.
                return !string.IsNullOrWhiteSpace(imagePath) && File.Exists(imagePath)
                    ? imagePath
                    : string.Empty;
            }
        }

        public string ResolutionInfo
        {
            get
            {
                ITextureWrapper texture = TextureWrapper;
                if (texture == null)
                {
                    return string.Empty;
                }
                Int2 resolution = texture.Resolution;
                // Example: a 1024 by 512 texture yields "1024 x 512".
                return resolution.X + " x " + resolution.Y;
            }
        }

        public string TextureOperationsPropertyPath
        {
            set
            {
                // Write-once like MaterialDataModel; assigning null or empty at first leaves the
                // path still assignable.
                if (!string.IsNullOrEmpty(textureOperationsPropertyPath))
                {
                    throw new Exception("Can't change TextureOperationsPropertyPath");
                }
                textureOperationsPropertyPath = value;
            }
            get
            {
                return textureOperationsPropertyPath;
            }
        }

        public bool IsTextureEnabled
        {
            get
            {
                return DataModel.Active;
            }
            set
            {
                // Both the texture's Active flag and the material-side EnableTexturing operation
                // are changed inside one composite command scope opened by the changer.
                using(changer.BeginCompositeCommand())
                {
                    changer.ChangeProperty(DataModel, () => DataModel.Active, value);
                    //This toggle what is enabled in the texture operations in the material
                    SetTextureProperty("EnableTexturing", value);
                }
            }
        }

        public virtual bool DisplacementCheckBoxVisibility{get { return false; }}

        public virtual bool IsBumpTexture{get { return false; }}
        public virtual bool CanModulateTexture{get { return true; }}
        public virtual bool CanUseLuminanceAsAlpha { get { return false; } }
        public virtual bool CanUseBrightness { get { return false; } }

        /// <summary>
        /// The base returns null, so ResolutionInfo stays empty unless a subclass supplies a
        /// wrapper.
        /// </summary>
        public virtual ITextureWrapper TextureWrapper { get { return null; } }

        public float Amplification
        {
            get
            {
                return Math.Abs(GetTextureProperty<float>("Amplification"));
            }
            set
            {
                // The sign of the stored value carries the invert flag. Example: with
                // InvertBumpTexture true, setting 3 stores -3, and the getter still shows 3.
                float value2 = (InvertBumpTexture ? -1 : 1) * Math.Abs(value);
                SetTextureFloatProperty("Amplification", value2);
                // Example: setting 12 while the maximum is 10 raises AmplificationMax to 12 so the
                // slider range grows to include the value.
                if (Amplification > AmplificationMax)
                    AmplificationMax = Amplification;
            }
        }

        public float AmplificationMax
        {
            get { return amplificationMax; }
            set
            {
                // Nearly equal values are ignored, so no redundant notification is raised.
                if (MathHelpers.FloatingEqual(value, amplificationMax))
                {
                    return;
                }

                amplificationMax = value;
                RaiseThisPropertyChanged("AmplificationMax");
            }
        }

        public float Rotation
        {
            set
            {
                // The UI works in degrees, while the operations store radians. Example: 90 becomes
                // about 1.5708.
                float value2 = value * (float)Math.PI / 180f;
                SetTextureFloatProperty("Rotation", value2);
            }
            get
            {
                // Converts back to degrees, so 1.5708 stored reads as about 90.
                return GetTextureProperty<float>("Rotation") * 180f / (float)Math.PI;
            }
        }

        public bool InvertBumpTexture
        {
            set
            {
                // Keeps the magnitude and only flips the sign. Example: amplification 2 with
                // invert true stores -2, and invert false stores 2.
                float value2 = (value ? -1 : 1) * Math.Abs(Amplification);
                SetTextureFloatProperty("Amplification", value2);
            }
            get
            {
                return GetTextureProperty<float>("Amplification") < 0;
            }
        }

        public bool TextureModulate
        {
            set
            {
                // The notification is raised after the composite scope has been disposed.
                using(changer.BeginCompositeCommand())
                {
                    SetTextureProperty("EnableTextureModulation", value);
                }
                RaiseThisPropertyChanged("TextureModulate");
            }

            get
            {
                return GetTextureProperty<bool>("EnableTextureModulation");
            }
        }

        public Float3 ColorGain
        {
            set
            {
                SetTextureProperty("ColorGain", value);
            }

            get
            {
                return GetTextureProperty<Float3>("ColorGain");
            }
        }

        public Float3 ColorOffset
        {
            set
            {
                SetTextureProperty("ColorOffset", value);
            }

            get
            {
                return GetTextureProperty<Float3>("ColorOffset");
            }
        }

        public float GammaCorrection
        {
            set
            {
                SetTextureFloatProperty("GammaCorrection", value);
            }
            get
            {
                return GetTextureProperty<float>("GammaCorrection");
            }
        }

        public float TileS
        {
            set
            {
                // While linked, both tilings are written in one operations copy. Example: ratio 2
                // and a new TileS of 6 give TileT 3.
                if (linkTileST)
                {
                    var newOps = (TextureOperations)GetTextureOperations().Clone();
                    newOps.TileS = value;
                    // When tileAspectRatio is Infinity or NaN, TileT becomes 0 or NaN here.
                    newOps.TileT = value / tileAspectRatio;
                    SetTextureOperations(newOps);
                }
                else
                {
                    SetTextureFloatProperty("TileS", value);
                }
            }
            get
            {
                return GetTextureProperty<float>("TileS");
            }
        }

        public float TileT
        {
            set
            {
                if (linkTileST)
                {
                    var newOps = (TextureOperations)GetTextureOperations().Clone();
                    // Example: ratio 2 and a new TileT of 5 give TileS 10, again written as one
                    // operations copy.
                    newOps.TileS = value * tileAspectRatio;
                    newOps.TileT = value;
                    SetTextureOperations(newOps);
                }
                else
                {
                    SetTextureFloatProperty("TileT", value);
                }
            }
            get
            {
                return GetTextureProperty<float>("TileT");
            }
        }

        public float ShiftS
        {
            set
            {
                SetTextureFloatProperty("ShiftS", value);
            }
            get
            {
                return GetTextureProperty<float>("ShiftS");
            }
        }

        public float ShiftT
        {
            set
            {
                SetTextureFloatProperty("ShiftT", value);
            }
            get
            {
                return GetTextureProperty<float>("ShiftT");
            }
        }

        public bool UseLuminanceAsAlpha
        {
            get
            {
                // Stored inverted: luminance-as-alpha is on exactly when transparency from the
                // alpha channel is off.
                return !GetTextureProperty<bool>("EnableTransparencyFromAlpha");

            }
            set
            {
                SetTextureProperty("EnableTransparencyFromAlpha", !value);
                //The thumbnail is notified on transparency change inside the transparency toggle.
                RaisePropertyChanged("Thumbnail");
            }
        }

        public bool RepeatU
        {
            get
            {
                // Any address mode other than Clamp reads as repeating, while the setter only ever
                // writes Wrap or Clamp.
                return !(GetTextureSettingsProperty<TextureAddress>("AddressU") == TextureAddress.Clamp);
            }
            set
            {
                SetTextureSettingsProperty("AddressU", value ? TextureAddress.Wrap : TextureAddress.Clamp);
            }
        }

        public bool RepeatV
        {
            get
            {
                return !(GetTextureSettingsProperty<TextureAddress>("AddressV") == TextureAddress.Clamp);
            }
            set
            {
                SetTextureSettingsProperty("AddressV", value ? TextureAddress.Wrap : TextureAddress.Clamp);
            }
        }

        public bool RepeatW
        {
            get
            {
                return !(GetTextureSettingsProperty<TextureAddress>("AddressW") == TextureAddress.Clamp);
            }
            set
            {
                SetTextureSettingsProperty("AddressW", value ? TextureAddress.Wrap : TextureAddress.Clamp);
            }
        }

        /// <summary>
        /// Linking is on by default, which matches the ratio captured in the DataModel setter.
        /// </summary>
        private bool linkTileST = true;
        public bool LinkTileST
        {
            set
            {
                linkTileST = value;
                RaiseThisPropertyChanged("LinkTileST");
                if(linkTileST)
                {
                    // Re-capturing the ratio on re-link keeps the current proportions, not those
                    // from before linking was turned off.
                    tileAspectRatio = TileS / TileT;
                }
            }
            get
            {
                return linkTileST;
            }
        }

        public bool TreatAsNormalMap
        {
            get
            {
                return DataModel.TextureSettings.DoNormalMapConversion;
            }
            set
            {
                // Copy-on-write: the settings object stored on the model is not mutated; a changed
                // clone replaces it through the changer.
                var textureSettings = (TextureSettings)DataModel.TextureSettings.Clone();
                textureSettings.DoNormalMapConversion = value;
                // An explicit user choice also turns off the automatic normal-map detection.
                textureSettings.DoNormalMapHeuristicCheck = false;
                changer.ChangeProperty(DataModel, () => DataModel.TextureSettings, textureSettings);
            }
        }

        /// <summary>Gets whether the texture file is being watched for changes</summary>
        public bool WatchFileForChanges
        {
            get
            {
                return _watchFileForChanges;
            }
        }

        /// <summary>A command for the textures watch-for-changes button</summary>
        public ICommand WatchFileForChangesCommand
        {
            get
            {
                // Created on first access. It can execute only while the texture has a URI handle
                // whose local file exists.
                return _watchFileForChangesCommand
                    ?? (_watchFileForChangesCommand = new DelegateCommand(WatchFileForChangesHandler, CanWatchFileForChangesHandler));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Copies the shift, tiling and wrapping from other texture
        /// </summary>
        /// <param name="otherTexture"></param>
        public void CopyShiftAndTiling(TextureViewModel otherTexture)
        {
            //Copy shift and tiling
            var newOps = (TextureOperations)GetTextureOperations().Clone();
            // Reads the other texture's view properties, so the values go through its getters and
            // may create default operations on it if it has none.
            newOps.ShiftS = otherTexture.ShiftS;
            newOps.ShiftT = otherTexture.ShiftT;
            newOps.TileS = otherTexture.TileS;
            newOps.TileT = otherTexture.TileT;
            // The other texture's Rotation getter returns degrees, so it is converted back to
            // radians before it is stored.
            newOps.Rotation = otherTexture.Rotation * (float)Math.PI / 180.0f;

            // Writes only when something differs, avoiding an empty change through the changer.
            if (!GetTextureOperations().Equals(newOps))
            {
                SetTextureOperations(newOps);
            }

            //Copy wrapping
            var newSettings = (TextureSettings)DataModel.TextureSettings.Clone();
            // Only Wrap or Clamp are copied, so any other address mode on the source arrives as
            // Wrap.
            newSettings.AddressU = otherTexture.RepeatU ? TextureAddress.Wrap : TextureAddress.Clamp;
            newSettings.AddressV = otherTexture.RepeatV ? TextureAddress.Wrap : TextureAddress.Clamp;
            newSettings.AddressW = otherTexture.RepeatW ? TextureAddress.Wrap : TextureAddress.Clamp;

            // As with the operations, the texture settings are replaced only when they differ.
            if (!DataModel.TextureSettings.Equals(newSettings))
            {
                changer.ChangeProperty(DataModel, () => DataModel.TextureSettings, newSettings);
            }
        }
        #endregion

        #region Differentiated methods
            
        

        /// <summary>
        /// Will inform the Material to remove this node from the collection
        /// </summary>
        public ICommand RemoveTextureCommand
        {
            get
            {
                // Removal is delegated to the virtual Remove, which does nothing unless a subclass
                // overrides it.
                return removeTextureCommand ?? (removeTextureCommand = new RelayCommand(ExecuteRemoveTexture));
            }
        }
        private void ExecuteRemoveTexture(object param)
        {
            Remove();
        }
        private RelayCommand removeTextureCommand;

        /// <summary>
        /// Allows users to load a new image into an existing texture node
        /// </summary>
        public ICommand LoadNewTextureCommand
        {
            get
            {
                return loadNewTextureCommand ?? (loadNewTextureCommand = new RelayCommand(ExecuteLoadNewTextureCommand));
            }
        }
        private void ExecuteLoadNewTextureCommand(object param)
        {
            // A cancelled dialog returns null and nothing is loaded.
            string file = AskUserForImageFile();
            if (file != null)
            {
                Load(file);
            }
        }
        private RelayCommand loadNewTextureCommand;

       

        /// <summary>
        /// Allows users to enable or disable the texture
        /// </summary>
        public ICommand EnableTextureCommand
        {
            get
            {
                return enableTextureCommand ?? (enableTextureCommand = new RelayCommand(ExecuteEnableTextureCommand));
            }
        }
        private void ExecuteEnableTextureCommand(object param)
        {
            // The command parameter must be a string such as "True" or "False"; bool.Parse ignores
            // case and throws on any other text.
            IsTextureEnabled = bool.Parse((string)param);
        }
        private RelayCommand enableTextureCommand;

        /// <summary>
        /// A command for saving the texture to disk
        /// </summary>
        public ICommand SaveTextureCommand
        {
            get
            {
                return saveTextureCommand
                    ?? (saveTextureCommand = new DelegateCommand(ExecuteSaveTextureCommand, CanExecuteSaveTextureCommand));
            }
        }
        private bool CanExecuteSaveTextureCommand()
        {
            // Saving is offered only when the product settings support project saving.
            return productSettings.FeatureSettings.SupportsProjectSave;
        }

        private void ExecuteSaveTextureCommand()
        {
            // Save runs only if the user confirmed a path.
            string savePath = AskUserForSavePath();
            if (savePath != null)
            {
                Save(savePath);
            }
        }
        private DelegateCommand saveTextureCommand;

        /// <summary>
        /// Implemented by differentiated View-Models to define their specific behaviour
        /// </summary>
        public virtual void Remove()
        {
           
        }

        /// <summary>
        /// Implemented by differentiated View-Models to define their specific behaviour
        /// </summary>
        public virtual void Load(string file)
        {

        }

        /// <summary>
        /// Implemented by differentiated View-Models to define their specific behaviour
        /// </summary>
        public virtual void Save(string file){}
        #endregion
        #region Implementations
        /// <summary>
        /// Checks the calling thread only where the view model has a dispatcher.
        /// </summary>
        protected void VerifyAccessWithNullCheck()
        {
            // Lets code run without a dispatcher, where no thread check is possible.
            Dispatcher?.VerifyAccess();
        }

        protected virtual TextureOperations GetTextureOperations()
        {
            // Returns null for a newly created material that has no operations at this path yet.
            return materialDataModel.GetValue<TextureOperations>(textureOperationsPropertyPath);
        }

        protected T GetTextureProperty<T>(string propertyName)
        {
            Dispatcher?.VerifyAccess();
            // This is an unfortunate workaround... The TextureOperations is null when the material is newly created.
            // I wonder if there's a better way but wasn't able to figure one out.
            var textureOperations = GetTextureOperations();
            // A read can therefore write: missing operations are replaced with defaults through
            // the changer before the value is returned.
            if (textureOperations == null)
            {
                textureOperations = new TextureOperations();
                SetTextureOperations(textureOperations);
            }
            return textureOperations.GetValue<T>(propertyName);
        }

        protected virtual void SetTextureOperations(TextureOperations textureOperations)
        {
            changer.ChangeProperty(materialDataModel, textureOperationsPropertyPath, textureOperations);
        }

        protected virtual void SetTextureProperty(string propertyName, object value)
        {
            Dispatcher?.VerifyAccess();
            // Unlike GetTextureProperty, missing operations are not created here; the call returns
            // without changing anything.
            var textureOperations = materialDataModel.GetValue<TextureOperations>(textureOperationsPropertyPath);
            //bail without any error if it's not available
            if (textureOperations == null)
            {
                return;
            }
            // Clones before SetValue, so the object still held by the material model is never
            // mutated in place.
            var newOps = (TextureOperations)textureOperations.Clone();
            newOps.SetValue(propertyName, value);
            SetTextureOperations(newOps);
        }

        protected virtual void SetTextureFloatProperty(string propertyName, float value)
        {
            Dispatcher?.VerifyAccess();
            // Edits within 0.0001 of the current value are dropped. This read also creates default
            // operations when none exist, so the null check below then normally passes.
            if (MathHelpers.IsWithinEpsilon(GetTextureProperty<float>(propertyName), value, 0.0001f))
                return;

            var textureOperations = materialDataModel.GetValue<TextureOperations>(textureOperationsPropertyPath);
            //bail without any error if it's not available
            if (textureOperations == null)
            {
                return;
            }

            var newOps = (TextureOperations)textureOperations.Clone();
            newOps.SetValue(propertyName, value);
            // Avoids writing through the changer when SetValue left the operations equal.
            if (!newOps.Equals(textureOperations))
            {
                SetTextureOperations(newOps);
            }
        }

        private T GetTextureSettingsProperty<T>(string propertyName)
        {
            Dispatcher?.VerifyAccess();
            // Unlike the operations reader, this has no null fallback for missing TextureSettings.
            return DataModel.TextureSettings.GetValue<T>(propertyName);
        }

        private void SetTextureSettingsProperty(string propertyName, object value)
        {
            Dispatcher?.VerifyAccess();
            // Missing settings are skipped without an error.
            if (DataModel.TextureSettings != null)
            {
                var newSettings = DataModel.TextureSettings.Clone() as TextureSettings;
                newSettings.SetValue(propertyName, value);
                changer.ChangeProperty(DataModel, () => DataModel.TextureSettings, newSettings);
            }
            //bail without any error if it's not available
        }
        #endregion
        #region Callbacks
        private void HandleNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events can arrive off the UI thread, so the handler is re-queued asynchronously on
            // the dispatcher and returns; the queued call passes this check.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((PropertyChangedDelegate)HandleNodePropertyChanged, sender, e);
                return;
            }

            Dispatcher?.VerifyAccess();

			// A settings change refreshes the repeat flags and asks the owning material view to
			// sync tiling from this texture, then stops.
			if (e.PropertyName == "TextureSettings")
            {

			    foreach (var property in textureSettingsProperties)
				{
				    RaisePropertyChanged((string)property);
			    }

		        var viewModel = GetBaseMaterialViewModel();
		        if(viewModel != null)
		        {
		            // The owning material view may be null when Material has not been set.
		            viewModel.SyncTextureTiling(this);
		        }

				return;
			}
			
			if (e.PropertyName == "Active")
			{
				RaisePropertyChanged("IsTextureEnabled");
			}
        }

        private void HandleMaterialNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((PropertyChangedDelegate)HandleMaterialNodePropertyChanged, sender, e);
                return;
            }

            Dispatcher?.VerifyAccess();

			// Only a change at this texture's own path re-raises its operation properties; changes
			// to other textures of the same material are ignored here.
			if (e.PropertyName == textureOperationsPropertyPath)
            {
				 
                    foreach (var property in textureOperationsProperties)
                    {

                        RaisePropertyChanged((string)property);
                    }

			var viewModel = GetBaseMaterialViewModel();
		    if(viewModel != null)
		    {
		        viewModel.SyncTextureTiling(this);
		    }
            
				return;
			}

			// need to check this because generic texture doesn't specify a path for its data, so up top won't fire
			if (e.PropertyName == "TextureOperationsList")
			{
				// Applies only when the owner is a generic material view; for other owners this
				// event is ignored.
				if (GetBaseMaterialViewModel() is GenericMaterialViewModel viewModel)
				{
					foreach (var property in textureOperationsProperties)
					{
						RaisePropertyChanged((string)property);
					}

					// only sync from the one we're editing
					if (viewModel.SelectedTexture == this)
					{
						viewModel.SyncTextureTiling(this);
					}
				}
			}
		}

		/// <summary>Determines whether <see cref="WatchFileForChangesCommand"/> can execute based on the type of texture handle associated with this view-model</summary>
		private bool CanWatchFileForChangesHandler()
		{
			// Can watch only textures backed by a URI image handle whose local file exists right
			// now.
			var imageHandle = DataModel?.AssetHandle as UriImageHandle;
			if (imageHandle == null)
			{
				return false;
			}

			var uri = imageHandle.Uri;
			if (uri == null || string.IsNullOrEmpty(uri.LocalPath))
			{
				return false;
			}
			return File.Exists(uri.LocalPath);
		}

		/// <summary>Toggles whether to watch the texture file for changes</summary>
		private void WatchFileForChangesHandler()
		{
			// The flag is flipped first, so the same command both starts and stops watching.
			_watchFileForChanges = !_watchFileForChanges;

			if (!_watchFileForChanges)
			{
				DestroyFileSystemWatcher();
			}
			else
			{
				// When the file cannot be watched, no watcher is created and no notification is
				// raised.
				if (!CanWatchFileForChangesHandler()) return;

				UriImageHandle uriHandle = DataModel?.AssetHandle as UriImageHandle;
				// Any earlier watcher is released first, so at most one is alive at a time.
				if (_fileSystemWatcher != null) DestroyFileSystemWatcher();

				// The directory comes from ImagePath while the filter uses the URI's file name, so
				// the watcher sees only that one file in its folder.
				var directoryName = Path.GetDirectoryName(ImagePath);
				if (string.IsNullOrEmpty(directoryName))
					return;

				var fileName = Path.GetFileName(uriHandle.Uri.LocalPath);
				// Size and LastWrite catch content edits, and FileName catches creation or rename
				// of the watched file.
				_fileSystemWatcher = new FileSystemWatcher(directoryName)
				{
					NotifyFilter = NotifyFilters.FileName | NotifyFilters.Attributes |
							   NotifyFilters.Size | NotifyFilters.LastWrite,
					Filter = fileName
				};

				_fileSystemWatcher.Created += OnFileSystemWatcherFileChanged;
				_fileSystemWatcher.Changed += OnFileSystemWatcherFileChanged;
				_fileSystemWatcher.Renamed += OnFileSystemWatcherFileChanged;

				// Events start only after the handlers are attached.
				_fileSystemWatcher.EnableRaisingEvents = true;
			}

			RaisePropertyChanged("WatchFileForChanges");
		}

		/// <summary>Destroys the file system watcher</summary>
		private void DestroyFileSystemWatcher()
		{
			// Safe to call repeatedly; it does nothing once the watcher is gone.
			if (_fileSystemWatcher == null) return;

			_fileSystemWatcher.Created -= OnFileSystemWatcherFileChanged;
			_fileSystemWatcher.Changed -= OnFileSystemWatcherFileChanged;
			_fileSystemWatcher.Renamed -= OnFileSystemWatcherFileChanged;

			// Handlers are detached before disposal so late events cannot reach this view-model.
			_fileSystemWatcher.Dispose();
			_fileSystemWatcher = null;
		}

		/// <summary>Called when the file being watched has been changed</summary>
		private void OnFileSystemWatcherFileChanged(object sender, FileSystemEventArgs e)
		{
			bool executeReload = false;
			// Content changes and re-creation of the file both lead to a reload; other change
			// types do not.
			if (e.ChangeType == WatcherChangeTypes.Changed ||
				e.ChangeType == WatcherChangeTypes.Created)
			{
				executeReload = true;
			}
			else if (e.ChangeType == WatcherChangeTypes.Renamed) // Should move this logic to the asset iself since it's a dependant of the name in the Manipulation operation file
			{
				// On rename the handle is pointed at the new path and the filter is updated, so
				// the watcher keeps following the renamed file.
				UriImageHandle uriHandle = (DataModel.AssetHandle as UriImageHandle);
				if (uriHandle != null)
				{
					// Changing the URI changes ImagePath, so the file-name properties are
					// re-raised for the UI.
					uriHandle.Uri = new Uri(e.FullPath);
					_fileSystemWatcher.Filter = e.Name;
					RaisePropertyChanged("ImageFilename");
					RaisePropertyChanged("FullImageFilename");

					executeReload = true;
				}
			}

			// Restart the Timer instead of reloading directly, or we
			// get too many events.
			if (executeReload)
			{
				// Editors often write a file in several steps, so each event pushes the one-shot
				// timer back; the reload runs once, a second after the last event.
				lock (_fileWatcherLock)
				{
					if (_fileWatcherTimer == null)
					{
						// Due time 1000 ms and period Timeout.Infinite make the timer fire once.
						_fileWatcherTimer = new Timer(ExecuteReloadTextureImage, null, FileWatcherDelay, Timeout.Infinite);
					}
					else
					{
						// Restarts the countdown of the pending timer instead of queueing a second
						// reload.
						_fileWatcherTimer.Change(FileWatcherDelay, Timeout.Infinite);
					}
				}
			}
		}

		/// <summary>Executes a reload of the texture image</summary>
		private void ExecuteReloadTextureImage(object state)
		{
			FileStream stream = null;
			var canRefreshTextureImage = true;

			// Opening the file for reading checks that the writer has released it. On any failure
			// a new one-shot timer retries a second later and this run ends without reloading.
			try
			{
				// Test if Filew watcher event file is completed (file is not locked by another software modification)
				stream = File.Open(ImagePath, FileMode.Open, FileAccess.Read);
			}
			catch (Exception)
			{
				// This also catches the output file not ready exception
				lock (_fileWatcherLock)
				{
					// Test again in one second
					_fileWatcherTimer = new Timer(ExecuteReloadTextureImage, null, FileWatcherDelay, Timeout.Infinite);
				}

				canRefreshTextureImage = false;
			}
			finally
			{
				if (stream != null)
				{
					stream.Dispose();
				}
			}

			if (!canRefreshTextureImage)
			{
				return;
			}

			// Why? Because this is a CD thread and our log manager currently only supports UI thread requests.
			if (Dispatcher == null) // dispatcher can be null in unirt when we call editMaterialGraphDataModel.GetFactory().CreateAllChildrenSynchronously()
			{
				// Without a dispatcher the refresh command runs directly on this timer thread.
				MaterialCommands.RefreshTextureImageFromDisk.Execute(this, Application.Current.MainWindow);
			}
			else
			{
				var refreshTextureCommandAction = new Action(() =>
																	{
																		MaterialCommands.RefreshTextureImageFromDisk.Execute(this, Application.Current.MainWindow);
																	});
				// Otherwise the refresh is queued on the UI thread, because this callback runs on
				// a thread-pool thread.
				Dispatcher.BeginInvoke(refreshTextureCommandAction);
			}

			lock (_fileWatcherLock)
			{
				// Clears the timer after a successful reload so the next file event creates a
				// fresh one.
				_fileWatcherTimer.Dispose();
				_fileWatcherTimer = null;
			}
		}
        #endregion
		
        #region dialog helpers
        protected string AskUserForImageFile()
        {
            var openTextureFileDialog = fileDialogManager.OpenTextureFileDialog;
            // Shows the shared open dialog owned by the given window; only OK yields a path.
            var userChoice = openTextureFileDialog.ShowDialog(fileDialogManager.Win32Window);
            if (userChoice == System.Windows.Forms.DialogResult.OK)
            {
                // Remembers the chosen folder so the next dialog opens there.
                openTextureFileDialog.InitialDirectory = Path.GetDirectoryName(openTextureFileDialog.FileName);
                return openTextureFileDialog.FileName;
            }
            return null;
        }

        protected string AskUserForSavePath()
        {
            var saveTextureFileDialog = fileDialogManager.SaveTextureFileDialog;
            // Pre-fills the save dialog with the current image's file name, or with an empty name
            // when there is no valid path.
            saveTextureFileDialog.FileName = ImageFilename;
            var userChoice = saveTextureFileDialog.ShowDialog(fileDialogManager.Win32Window);
            if (userChoice == System.Windows.Forms.DialogResult.OK)
            {
                saveTextureFileDialog.InitialDirectory = Path.GetDirectoryName(saveTextureFileDialog.FileName);
                return saveTextureFileDialog.FileName;
            }
            return null;
        }
        #endregion
    }
#pragma warning restore 1591
}
