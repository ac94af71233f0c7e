/*
 * Backs a rendering toolbar: it holds the state the toolbar binds to for selection mode, transform
 * and camera manipulation modes, rendering method, capture mode, the denoiser and camera
 * post-processing presets. Most properties forward to injected mode services and user settings
 * rather than keeping copies, and event handlers carry changes made elsewhere back into this view
 * model. Rendering method and raster blending are mapped both ways: SetViewportFromRenderingMethod
 * pushes them to the viewport, and SetRenderingMethodsFromViewport reads them back when the
 * viewport reports EnableRaytracer or RenderMethod changes. The last transform and camera modes
 * are remembered separately from the live manipulation mode, so toolbar toggles can turn them off
 * and on again. Commands are created lazily and call a small set of mode-change methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media;
using Daldarix.Common.AppFramework.Modes;
using CaptureMode = Daldarix.Common.AppFramework.Modes.CaptureMode;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.ColorControls;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.UI;
using Daldarix.UI.Commands;
using Daldarix.UI.Properties;
using Daldarix.Common.Base.Types;
using Colors = System.Windows.Media.Colors;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public partial class ToolbarViewModel : BaseViewModel, IToolbarViewModel, IDisposable
    {
        #region Fields

        /// <summary>
        /// Dependencies passed to the constructor; the manipulate, selecting and viewport objects
        /// are the single source of truth for their modes, and the getters below read them live.
        /// </summary>
        private readonly IManipulateMode manipulateMode;
        private readonly IManipulatePositionMode manipulatePositionMode;
        private readonly ISelectingMode selectingMode;
        private readonly IUserSettings userSettings;
        private readonly IComposerProductSettings productSettings;
        private readonly IViewportViewModel viewportViewModel;
        private readonly IAnimationSelections animationSelections;

        /// <summary>
        /// Values can be null: SelectingModeViewModels filters them out, and
        /// UpdateCurrentSelectingMode passes a missing key on as a null current mode.
        /// </summary>
        private Dictionary<SelectingModes, ISelectingModeViewModel> selectingModes;
        private IEnumerable<ManipulateModes> transformModes;

        /// <summary>
        /// Last selecting-mode view model assigned through CurrentSelectingMode; may be null when
        /// no entry exists for the service's current mode.
        /// </summary>
        private ISelectingModeViewModel currentSelectingMode;

        /// <summary>
        /// When true, Fast and Accurate set the viewport's EnableRaytracer to null instead of true;
        /// Raster and Cluster ignore it.
        /// </summary>
        private bool enableRasterBlending;

        /// <summary>
        /// Remembered transform and camera modes; they keep their value while the live manipulation
        /// mode is something else, so IsTransformModeActive and IsCameraModeActive can reactivate
        /// them.
        /// </summary>
        private ManipulateModes currentTransformMode = ManipulateModes.Move;
        private ManipulateModes currentCameraMode = ManipulateModes.PolarCamera;

        /// <summary>
        /// Restored from the persisted int setting; the CurrentCaptureMode setter writes it back
        /// and saves.
        /// </summary>
        private CaptureMode currentCaptureMode = (CaptureMode)Settings.Default.CaptureMode;

        private IEnumerable<IrtRenderingModeEnum> irtRenderingModeList;

        /// <summary>
        /// Starts true so the toolbar is shown until something sets Visible to false.
        /// </summary>
        private bool visible = true;

        /// <summary>
        /// Lets Dispose run its unsubscription once; later calls return immediately.
        /// </summary>
        private bool _disposed;

        #endregion

        #region Properties

        /// <summary>
        /// Computed on every read from the viewport's context, with nothing cached, from the data
        /// model type and a localized base name.
        /// </summary>
        public string NewCameraName
        {
            get { return viewportViewModel.Context.Get<IObjectNameManager>().CreateName(typeof(CameraDataModel), Daldarix.LocalizationResources.CommonResources.CommonResource.C_Camera); }
        }

        public string NewConfigurationName
        {
            get { return viewportViewModel.Context.Get<IObjectNameManager>().CreateName(typeof(ConfigurationDataModel), Daldarix.LocalizationResources.CommonResources.CommonResource.C_Configuration); }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                // Skips the notification when the value is unchanged, so bindings are not
                // refreshed needlessly.
                if (visible ==  value)
                    return;

                visible = value;
                RaiseThisPropertyChanged("Visible");
            }
        }

        #region RenderingMethodMode

        /// <summary>
        /// Owns the actual rendering method; RenderingMethodMode below only proxies it, and its
        /// change events drive the viewport through RenderingMethodViewModel_PropertyChanged.
        /// </summary>
        public RenderingMethodModeViewModel RenderingMethodViewModel { get; private set; }


        /// <summary>
        /// No notification is raised here; the inner view model's own change event is what makes
        /// SetViewportFromRenderingMethod run.
        /// </summary>
        public RenderingMethodEnum RenderingMethodMode
        {
            get { return RenderingMethodViewModel.RenderingMethodMode; }
            set { RenderingMethodViewModel.RenderingMethodMode = value; }
        }

        /// <summary>
        /// There is no equality check: every assignment re-applies the current rendering method to
        /// the viewport. Bindings are told of changes in ViewportViewModelPropertyChanged.
        /// </summary>
        public bool EnableRasterBlending
        {
            get { return enableRasterBlending; }
            set
            {
                enableRasterBlending = value;
                SetViewportFromRenderingMethod();
            }
        }

        #endregion

        #region IRT Rendering Mode

        /// <summary>
        /// Stored in user settings as a bool: true reads as Continuous, false as Intermittent.
        /// </summary>
        public IrtRenderingModeEnum IrtRenderingMode
        {
            get { return userSettings.IRTInteractiveMode ? IrtRenderingModeEnum.Continuous : IrtRenderingModeEnum.Intermittent; }
            set
            {
                if (IrtRenderingMode == value)
                    return;

                // Any value other than Continuous is written as false.
                userSettings.IRTInteractiveMode = value == IrtRenderingModeEnum.Continuous;
                RaisePropertyChanged("IrtRenderingMode");
            }
        }

        public IEnumerable<IrtRenderingModeEnum> IrtRenderingModeList
        {
            get { return irtRenderingModeList; }
        }

        #endregion

        #region ViewportViewModel

        public IViewportViewModel ViewportViewModel
        {
            get { return viewportViewModel; }
        }

        /// <summary>
        /// Returns null when the viewport is not the concrete ViewportViewModel type instead of
        /// throwing.
        /// </summary>
        public TurntablePresentationViewModel TurntablePresentationViewModel
        {
            get { return ViewportViewModel as ViewportViewModel == null ? null : (ViewportViewModel as ViewportViewModel).TurntablePresentationViewModel; }
        }

        #endregion

        #region Manipulate Mode

        /// <summary>
        /// Writes go straight to the manipulate service; dependent flags are refreshed when its
        /// ModeChanged event reaches ManipulationModeChanged.
        /// </summary>
        public ManipulateModes ManipulationMode
        {
            get { return manipulateMode.CurrentMode; }
            set { manipulateMode.CurrentMode = value; }
        }

        public bool AbsoluteManipulatePositionMode
        {
            get { return manipulatePositionMode.AbsoluteMode; }
            set { manipulatePositionMode.AbsoluteMode = value; }
        }

#endregion

        #region SelectionMode

        /// <summary>
        /// Re-evaluated on each read, skipping null dictionary entries.
        /// </summary>
        public IEnumerable<ISelectingModeViewModel> SelectingModeViewModels
        {
            get { return selectingModes.Values.Where(x => x != null); }
        }

        public ISelectingModeViewModel CurrentSelectingMode
        {
            get { return currentSelectingMode; }
            set
            {
                // Null is accepted and stored, leaving the service's mode unchanged.
                currentSelectingMode = value;
                // The inequality check breaks the loop: the service's ModeChanged leads back
                // through SelectingModeChanged and UpdateCurrentSelectingMode to this setter,
                // which then finds the modes equal and stops.
                if (currentSelectingMode != null && selectingMode.CurrentMode != currentSelectingMode.Mode)
                {
                    selectingMode.CurrentMode = currentSelectingMode.Mode;
                }
                RaiseThisPropertyChanged("CurrentSelectingMode");
            }
        }

#endregion

        public bool ShowCameraManipulationHint
        {
            get { return userSettings.ShowCameraManipulationHint; }
            set
            {
                if (userSettings.ShowCameraManipulationHint == value)
                    return;

                // Unlike IsDenoiserEnabled, this setter does not call userSettings.Save().
                userSettings.ShowCameraManipulationHint = value;
                RaiseThisPropertyChanged("ShowCameraManipulationHint");
            }
        }

        #region TransformModes

        public IEnumerable<ManipulateModes> TransformModes
        {
            get { return transformModes; }
        }

        /// <summary>
        /// Setting this both updates the remembered transform mode and activates it on the
        /// manipulate service. The service's resulting ModeChanged leads to
        /// UpdateCurrentTransformMode assigning the same value, which the equality check then
        /// ignores.
        /// </summary>
        public ManipulateModes CurrentTransformMode
        {
            get { return currentTransformMode; }
            set
            {
                if (currentTransformMode == value)
                    return;

                currentTransformMode = value;
                RaiseThisPropertyChanged("CurrentTransformMode");
                // The dependent name and active flag are derived from this value, so they are
                // refreshed together with it.
                RaisePropertyChanged("CurrentTransformModeName");
                RaisePropertyChanged("IsTransformModeActive");

                if (manipulateMode.CurrentMode != currentTransformMode)
                {
                    manipulateMode.CurrentMode = currentTransformMode;
                }
            }
        }


        /// <summary>
        /// The getter reads the live manipulation mode, so it is false while a camera mode is
        /// active even though currentTransformMode is still remembered. The setter ignores its
        /// value and toggles: with ManipulationMode = Scale and currentTransformMode = Scale it
        /// sets None; with ManipulationMode = PolarCamera it sets Scale.
        /// </summary>
        public bool IsTransformModeActive
        {
            get { return ManipulationMode == ManipulateModes.Move || ManipulationMode == ManipulateModes.Scale || ManipulationMode == ManipulateModes.Pivot; }
            set { ChangeManipulationModeTo(currentTransformMode); }
        }

        /// <summary>
        /// Returns null for any mode other than Move, Scale or Pivot; the setters above only store
        /// those three.
        /// </summary>
        public string CurrentTransformModeName
        {
            get
            {
                string modeName = null;

                switch(CurrentTransformMode)
                {
                    case ManipulateModes.Move:
                        modeName = Daldarix.LocalizationResources.CommonResources.CommonResource.C_Move;
                        break;
                    case ManipulateModes.Scale:
                        modeName = Daldarix.LocalizationResources.CommonResources.CommonResource.C_Scale;
                        break;
                    case ManipulateModes.Pivot:
                        modeName = Daldarix.LocalizationResources.CommonResources.CommonResource.C_Pivot;
                        break;
                }

                return modeName;
            }
        }

        #endregion

        #region CameraModes

        /// <summary>
        /// Same pattern as CurrentTransformMode: remember the camera mode, notify, then activate it
        /// on the manipulate service if it differs.
        /// </summary>
        public ManipulateModes CurrentCameraMode
        {
            get { return currentCameraMode; }
            set
            {
                if (currentCameraMode == value)
                    return;

                currentCameraMode = value;
                RaiseThisPropertyChanged("CurrentCameraMode");
                RaisePropertyChanged("CurrentCameraModeName");

                if (manipulateMode.CurrentMode != currentCameraMode)
                {
                    manipulateMode.CurrentMode = currentCameraMode;
                }
            }
        }

        /// <summary>
        /// Returns null for any value other than the five camera modes.
        /// </summary>
        public string CurrentCameraModeName
        {
            get
            {
                string modeName = null;

                switch(currentCameraMode)
                {
                    case ManipulateModes.PolarCamera:
                        modeName = Daldarix.LocalizationResources.CommonResources.CommonResource.C_Rotate;
                        break;
                    case ManipulateModes.ZoomCamera:
                        modeName = Daldarix.LocalizationResources.CommonResources.CommonResource.C_Zoom;
                        break;
                    case ManipulateModes.ShiftCamera:
                        modeName = Daldarix.LocalizationResources.CommonResources.CommonResource.C_Pan;
                        break;
                    case ManipulateModes.TwistCamera:
                        modeName = Daldarix.LocalizationResources.CommonResources.CommonResource.C_Twist;
                        break;
                    case ManipulateModes.LookAtCamera:
                        modeName = Daldarix.LocalizationResources.CommonResources.CommonResource.C_Look_At;
                        break;
                }

                return modeName;
            }
        }

        /// <summary>
        /// Checks the same five camera modes. None and PartSplitting count as neither camera nor
        /// transform, so both flags are false for them.
        /// </summary>
        public bool IsCameraModeActive
        {
            get
            {
                return ManipulationMode == ManipulateModes.PolarCamera || ManipulationMode == ManipulateModes.ZoomCamera || ManipulationMode == ManipulateModes.ShiftCamera
                       || ManipulationMode == ManipulateModes.TwistCamera || ManipulationMode == ManipulateModes.LookAtCamera;
            }
            // Toggles like IsTransformModeActive, using the remembered camera mode.
            set { ChangeManipulationModeTo(currentCameraMode); }
        }

        #endregion

        #region CaptureModes

        public CaptureMode CurrentCaptureMode
        {
            get { return currentCaptureMode; }
            set
            {
                if (currentCaptureMode == value)
                    return;

                // Turntable and SunStudy are rejected without a change or notification when the
                // product's feature settings do not support them.
                if (!productSettings.FeatureSettings.SupportsTurntables && value == CaptureMode.Turntable)
                    return;

                if (!productSettings.FeatureSettings.SupportsSkyFeatures && value == CaptureMode.SunStudy)
                    return;

                currentCaptureMode = value;

                // Persisted and saved at once, so the choice survives a restart through the field
                // initializer above.
                Settings.Default.CaptureMode = (int)currentCaptureMode;
                Settings.Default.Save();

                RaiseThisPropertyChanged("CurrentCaptureMode");
            }
        }

        public IComposerProductSettings ProductSettings
        {
            get { return productSettings; }
        }

#endregion

        /// <summary>
        /// Requires the concrete ViewportViewModel type; the direct cast throws otherwise, unlike
        /// TurntablePresentationViewModel.
        /// </summary>
        public bool IsEasyModeActive => ((ViewportViewModel)ViewportViewModel).IsEasyModeActive;

        #region Denoiser

        public bool IsDenoiserEnabled
        {
            get { return userSettings.DenoiserEnabled; }
            // No equality check: each assignment saves the user settings and notifies.
            set
            {
                userSettings.DenoiserEnabled = value;
                userSettings.Save();

                RaiseThisPropertyChanged(nameof(IsDenoiserEnabled));
            }
        }

        public bool DenoiserToggleVisible
        {
            // The toggle needs both an initialized denoiser and the show-button setting; the menu
            // item below needs only initialization.
            get { return userSettings.DenoiserInitialized && userSettings.DenoiserShowButton; }
        }

        public bool DenoiserMenuItemVisible
        {
            get { return userSettings.DenoiserInitialized; }
        }

        /// <summary>
        /// True when the denoiser is initialized, the method is not Raster, and not all of
        /// interactive mode on, Fast and ProRender hold together. Example: Fast with interactive
        /// mode on and ProRender gives false for the third clause, so the toggle is disabled;
        /// switching to Accurate enables it.
        /// </summary>
        public bool DenoiserToggleEnabled
        {
            get
            {
                return userSettings.DenoiserInitialized &&
                       RenderingMethodMode != RenderingMethodEnum.Raster &&
                       (!userSettings.IRTInteractiveMode || RenderingMethodMode != RenderingMethodEnum.Fast ||
                        !(userSettings.RenderEngine == RenderEngine.ProRender));
            }
        }

        #endregion

#endregion

        #region Constructors

        /// <summary>
        /// Stores all dependencies before subscribing and calling Initialize(), so a settings
        /// change raised during setup finds the fields already assigned.
        /// </summary>
        public ToolbarViewModel(IManipulateMode manipulateMode,
                                IManipulatePositionMode manipulatePositionMode,
                                ISelectingMode selectingMode,
                                IViewportViewModel viewportViewModel,
                                IUserSettings userSettings,
                                IComposerProductSettings productSettings,
                                IAnimationSelections animationSelections)
        {
            this.manipulateMode = manipulateMode;
            this.animationSelections = animationSelections;
            this.userSettings = userSettings;
            this.manipulatePositionMode = manipulatePositionMode;
            this.viewportViewModel = viewportViewModel;
            this.selectingMode = selectingMode;
            this.productSettings = productSettings;

            this.userSettings.PropertyChanged += UserSettingsOnPropertyChanged;

            Initialize();
        }

        /// <summary>
        /// Only InteractivityAccelerationMode affects blending: Blended sets EnableRasterBlending
        /// to true, any other mode to false, and each assignment re-applies the viewport settings.
        /// </summary>
        private void UserSettingsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(userSettings.InteractivityAccelerationMode))
            {
                EnableRasterBlending = userSettings.InteractivityAccelerationMode == InteractivityAccelerationModes.Blended;
            }

            // The three denoiser flags are refreshed for every settings change, because they
            // depend on several settings and the property name is not checked here.
            RaisePropertyChanged(nameof(DenoiserToggleVisible));
            RaisePropertyChanged(nameof(DenoiserMenuItemVisible));
            RaisePropertyChanged(nameof(DenoiserToggleEnabled));
        }

        private void RenderingMethodViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the RenderingMethodMode property of the inner view model is acted on; other
            // property changes are ignored.
            if (e.PropertyName == "RenderingMethodMode")
                SetViewportFromRenderingMethod();
        }

        /// <summary>
        /// Pushes the toolbar's rendering method to the viewport. Raster only turns the raytracer
        /// off and leaves RenderMethod as it was. Fast and Accurate set RenderMethod first, then
        /// EnableRaytracer to null when blending, otherwise true. Cluster forces true whatever the
        /// blending flag. Example: Accurate with blending on gives RenderMethod = Accurate and
        /// EnableRaytracer = null.
        /// </summary>
        private void SetViewportFromRenderingMethod()
        {
            switch (RenderingMethodViewModel.RenderingMethodMode)
            {
                case RenderingMethodEnum.Raster:
                    viewportViewModel.EnableRaytracer = false;
                    break;
                case RenderingMethodEnum.Fast:
                    viewportViewModel.RenderMethod = RenderingMethodViewModel.RenderingMethodMode;
                    // The cast gives the conditional a bool? type, so null can be assigned.
                    viewportViewModel.EnableRaytracer = enableRasterBlending ? null as bool? : true;
                    break;
                case RenderingMethodEnum.Accurate:
                    viewportViewModel.RenderMethod = RenderingMethodViewModel.RenderingMethodMode;
                    viewportViewModel.EnableRaytracer = enableRasterBlending ? null as bool? : true;
                    break;
                case RenderingMethodEnum.Cluster:
                    viewportViewModel.RenderMethod = RenderingMethodViewModel.RenderingMethodMode;
                    viewportViewModel.EnableRaytracer = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Inverse of SetViewportFromRenderingMethod, reading the viewport's DisplayMethod. Each
        /// assignment here can write back to the viewport: setting RenderingMethodMode reaches
        /// RenderingMethodViewModel_PropertyChanged, and setting EnableRasterBlending calls
        /// SetViewportFromRenderingMethod directly.
        /// </summary>
        private void SetRenderingMethodsFromViewport()
        {
            switch (viewportViewModel.DisplayMethod)
            {
                case DisplayMethodEnum.Raster:
                    // Raster leaves the blending flag untouched.
                    RenderingMethodViewModel.RenderingMethodMode = RenderingMethodEnum.Raster;
                    break;
                case DisplayMethodEnum.Hybrid:
                    // In hybrid display any render method other than Accurate is shown as Fast, so
                    // a Cluster method here becomes Fast.
                    RenderingMethodViewModel.RenderingMethodMode = viewportViewModel.RenderMethod == RenderingMethodEnum.Accurate
                                                                       ? RenderingMethodEnum.Accurate
                                                                       : RenderingMethodEnum.Fast;
                    EnableRasterBlending = true;
                    break;
                case DisplayMethodEnum.Render:
                    // A Raster render method while rendering maps to Accurate; Fast, Accurate and
                    // Cluster pass through. Example: DisplayMethod Render with RenderMethod Raster
                    // gives Accurate and blending off.
                    RenderingMethodViewModel.RenderingMethodMode = viewportViewModel.RenderMethod == RenderingMethodEnum.Raster
                                                                       ? RenderingMethodEnum.Accurate
                                                                       : viewportViewModel.RenderMethod;
                    EnableRasterBlending = false;
                    break;
            }
        }

#endregion

        #region ICommand Members

        #region SelectionModes

        /// <summary>
        /// Every command below is created on first access and cached in its field, so bindings
        /// share one instance. The selection commands ignore their parameter and call
        /// ChangeSelectionModeTo.
        /// </summary>
        ICommand modelSelectionModeCommand;
        public ICommand ModelSelectionModeCommand
        {
            get
            {
                if (modelSelectionModeCommand == null)
                {
                    modelSelectionModeCommand = new RelayCommand(param =>
                                     { ChangeSelectionModeTo(SelectingModes.Model); });
                }
                return modelSelectionModeCommand;
            }
        }

        ICommand partSelectionModeCommand;
        public ICommand PartSelectionModeCommand
        {
            get
            {
                if (partSelectionModeCommand == null)
                {
                    partSelectionModeCommand = new RelayCommand(param =>
                                     { ChangeSelectionModeTo(SelectingModes.Part); });
                }
                return partSelectionModeCommand;
            }
        }

        ICommand partGroupSelectionModeCommand;
        public ICommand PartGroupSelectionModeCommand
        {
            get
            {
                if (partGroupSelectionModeCommand == null)
                {
                    partGroupSelectionModeCommand = new RelayCommand(param =>
                                     { ChangeSelectionModeTo(SelectingModes.PartGroup); });
                }
                return partGroupSelectionModeCommand;
            }
        }

        ICommand materialSelectionModeCommand;
        public ICommand MaterialSelectionModeCommand
        {
            get
            {
                if (materialSelectionModeCommand == null)
                {
                    materialSelectionModeCommand = new RelayCommand(param =>
                                     { ChangeSelectionModeTo(SelectingModes.Material); });
                }
                return materialSelectionModeCommand;
            }
        }
#endregion

        #region TransformModes

        /// <summary>
        /// Transform commands toggle through ChangeManipulationModeTo: invoking the command for the
        /// active mode switches manipulation to None.
        /// </summary>
        ICommand moveManipulationModeCommand;
        public ICommand MoveManipulationModeCommand
        {
            get
            {
                if (moveManipulationModeCommand == null)
                {
                    moveManipulationModeCommand = new RelayCommand(param =>
                                     { ChangeManipulationModeTo(ManipulateModes.Move); });
                }
                return moveManipulationModeCommand;
            }
        }

        ICommand scaleManipulationModeCommand;
        public ICommand ScaleManipulationModeCommand
        {
            get
            {
                if (scaleManipulationModeCommand == null)
                {
                    scaleManipulationModeCommand = new RelayCommand(param =>
                                     { ChangeManipulationModeTo(ManipulateModes.Scale); });
                }
                return scaleManipulationModeCommand;
            }
        }

        ICommand pivotManipulationModeCommand;
        public ICommand PivotManipulationModeCommand
        {
            get
            {
                if (pivotManipulationModeCommand == null)
                {
                    pivotManipulationModeCommand = new RelayCommand(param =>
                                     { ChangeManipulationModeTo(ManipulateModes.Pivot); });

                }
                return pivotManipulationModeCommand;
            }
        }

#endregion

        #region CameraModes

        /// <summary>
        /// Camera commands toggle in the same way as the transform commands.
        /// </summary>
        ICommand polarCameraModeCommand;
        public ICommand PolarCameraModeCommand
        {
            get
            {
                if (polarCameraModeCommand == null)
                {
                    polarCameraModeCommand = new RelayCommand(param =>
                                     { ChangeManipulationModeTo(ManipulateModes.PolarCamera); });
                }
                return polarCameraModeCommand;
            }
        }

        ICommand shiftCameraModeCommand;
        public ICommand ShiftCameraModeCommand
        {
            get
            {
                if (shiftCameraModeCommand == null)
                {
                    shiftCameraModeCommand = new RelayCommand(param =>
                                     { ChangeManipulationModeTo(ManipulateModes.ShiftCamera); });
                }
                return shiftCameraModeCommand;
            }
        }

        ICommand zoomCameraModeCommand;
        public ICommand ZoomCameraModeCommand
        {
            get
            {
                if (zoomCameraModeCommand == null)
                {
                    zoomCameraModeCommand = new RelayCommand(param =>
                                     { ChangeManipulationModeTo(ManipulateModes.ZoomCamera); });
                }
                return zoomCameraModeCommand;
            }
        }

        ICommand twistCameraModeCommand;
        public ICommand TwistCameraModeCommand
        {
            get
            {
                if (twistCameraModeCommand == null)
                {
                    twistCameraModeCommand = new RelayCommand(param =>
                                     { ChangeManipulationModeTo(ManipulateModes.TwistCamera); });
                }
                return twistCameraModeCommand;
            }
        }

        ICommand lookAtCameraModeCommand;
        public ICommand LookAtCameraModeCommand
        {
            get
            {
                if (lookAtCameraModeCommand == null)
                {
                    lookAtCameraModeCommand = new RelayCommand(param =>
                                     { ChangeManipulationModeTo(ManipulateModes.LookAtCamera); });
                }
                return lookAtCameraModeCommand;
            }
        }

#endregion

        /// <summary>
        /// PartSplitting has no remembered mode, so UpdateCurrentTransformMode and
        /// UpdateCurrentCameraMode leave their values alone when it is activated.
        /// </summary>
        ICommand partSplittingModeCommand;
        public ICommand PartSplittingModeCommand
        {
            get
            {
                if (partSplittingModeCommand == null)
                {
                    partSplittingModeCommand = new RelayCommand(param =>
                    { ChangeManipulationModeTo(ManipulateModes.PartSplitting); });
                }
                return partSplittingModeCommand;
            }
        }

        #region Render Modes

        /// <summary>
        /// Unlike the other commands, this one forwards its parameter, which SelectCaptureMode
        /// reads as the capture mode.
        /// </summary>
        ICommand selectRenderModeCommand;
        public ICommand SelectRenderModeCommand
        {
            get
            {
                if (selectRenderModeCommand == null)
                {
                    selectRenderModeCommand = new RelayCommand(SelectCaptureMode);
                }
                return selectRenderModeCommand;
            }
        }

        ICommand previewRenderModeCommand;
        public ICommand PreviewRenderModeCommand
        {
            get
            {
                if (previewRenderModeCommand == null)
                {
                    // The preview command maps to the Raster rendering method.
                    previewRenderModeCommand = new RelayCommand(param =>
                    { ChangeRenderModeTo(RenderingMethodEnum.Raster); });
                }
                return previewRenderModeCommand;
            }
        }

        ICommand fastRenderModeCommand;
        public ICommand FastRenderModeCommand
        {
            get
            {
                if (fastRenderModeCommand == null)
                {
                    fastRenderModeCommand = new RelayCommand(param =>
                    { ChangeRenderModeTo(RenderingMethodEnum.Fast); });
                }
                return fastRenderModeCommand;
            }
        }

        ICommand accurateRenderModeCommand;
        public ICommand AccurateRenderModeCommand
        {
            get
            {
                if (accurateRenderModeCommand == null)
                {
                    accurateRenderModeCommand = new RelayCommand(param =>
                    { ChangeRenderModeTo(RenderingMethodEnum.Accurate); });
                }
                return accurateRenderModeCommand;
            }
        }
        
        ICommand clusterRenderModeCommand;
        public ICommand ClusterRenderModeCommand
        {
            get
            {
                if (clusterRenderModeCommand == null)
                {
                    clusterRenderModeCommand = new RelayCommand(param =>
                    { ChangeRenderModeTo(RenderingMethodEnum.Cluster); });
                }
                return clusterRenderModeCommand;
            }
        }

        #endregion

#endregion //ICommand Members

        private void ChangeRenderModeTo(RenderingMethodEnum renderMode)
        {
            // Skips a redundant assignment, which would otherwise go through the inner view model
            // and re-apply the viewport settings.
            if (RenderingMethodMode == renderMode)
                return;

            RenderingMethodMode = renderMode;
        }

        
        /// <summary>
        /// Toggle semantics: choosing the mode that is already active turns manipulation off.
        /// Example: with ManipulationMode = Move, asking for Move sets None; asking for Scale sets
        /// Scale.
        /// </summary>
        private void ChangeManipulationModeTo(ManipulateModes mode)
        {
            if (ManipulationMode == mode)
                ManipulationMode = ManipulateModes.None;
            else
                ManipulationMode = mode;
        }

        /// <summary>
        /// Changes the selecting mode and converts the current selection to the new granularity.
        /// The previous mode must be read before the service is updated because the Part and
        /// Material branches depend on it. With no animation selections only the mode changes.
        /// </summary>
        public void ChangeSelectionModeTo(SelectingModes mode)
        {
            if (mode == selectingMode.CurrentMode)
                return;

            SelectingModes previousMode = selectingMode.CurrentMode;

            selectingMode.CurrentMode = mode;

            if (animationSelections == null)
                return;

            switch (mode)
            {
                case SelectingModes.Model:
                    // Model mode lifts each selected part to its model, keeps models, lights and
                    // cameras, and expands selected patterns into their models; any other object
                    // type is dropped.
                    IEnumerable<IBaseDataModel> partParents = from curSelected in animationSelections
                                                              where curSelected is IPartInstanceDataModel
                                                              select ((IPartInstanceDataModel)curSelected).Model;

                    IEnumerable<IBaseDataModel> modelObjects = from curSelected in animationSelections
                                                               where (curSelected is Common.DataModel.DataModels.IModelInstanceDataModel) || (curSelected is ILightDataModel) || (curSelected is ICameraDataModel)
                                                               select curSelected;

                    IEnumerable<IPatternedModelInstanceDm> patternModels = from curSelected in animationSelections
                                                                           where (curSelected is IPatternInstanceDm)
                                                                           from model in ((IPatternInstanceDm)curSelected).Models
                                                                           select model;

                    // Union and Distinct collapse duplicates, for example two parts of the same
                    // model yield that model once.
                    animationSelections.SetSelection(partParents.Union(modelObjects).Union(patternModels).Distinct());

                    break;
                case SelectingModes.Part:
                case SelectingModes.Material:
                    // Coming from Model mode, the selection narrows to one part instead of
                    // expanding every model.
                    if (previousMode == SelectingModes.Model)
                    {
                        // Takes the first selected model instance, and if it has parts, selects
                        // its first part. A model with no parts leaves the selection unchanged
                        // because of the break.
                        IBaseDataModel selectedObj = animationSelections.Where(curSelected => curSelected is IModelInstanceDataModel).FirstOrDefault();
                        if (selectedObj is IModelInstanceDataModel)
	                    {
		                    IPartInstanceDataModel firstPartInModel = (selectedObj as IModelInstanceDataModel).Parts.FirstOrDefault();
                            if (firstPartInModel != null)
                            {
                                animationSelections.SetSelection(firstPartInModel);
                            }
                            break;
	                    }

                        // Without a model instance, the first selected pattern supplies its first
                        // part that has an InventoryPart; with no pattern or no such part the
                        // selection stays as it was.
                        IPatternInstanceDm selectedPattern = animationSelections.Where(curSelected => curSelected is IPatternInstanceDm).FirstOrDefault() as IPatternInstanceDm;
                        if (selectedPattern == null)
                            break;

                        IPartInstanceDataModel firstInventoryPartInPattern = selectedPattern.Models.SelectMany(model => model.Parts, (model, part) => new { model, part })
                                                                                                  .Where(a => a.part.InventoryPart != null)
                                                                                                  .Select(a => a.part)
                                                                                                  .FirstOrDefault();
                        if (firstInventoryPartInPattern == null)
                            break;

                        animationSelections.SetSelection(firstInventoryPartInPattern);
                        break;
                    }

                    // From other modes, each selected model expands to its parts that have an
                    // InventoryPart.
                    IEnumerable<IBaseDataModel> pickedParents = from curSelected in animationSelections
                                                                where curSelected is IModelInstanceDataModel
                                                                from modelPart in ((IModelInstanceDataModel)curSelected).Parts
                                                                where modelPart.InventoryPart != null
                                                                select modelPart;

                    // Selected parts without an InventoryPart act as groups and are replaced by
                    // their child joints.
                    IEnumerable<IBaseDataModel> groupChildParts = from curSelected in animationSelections
                                                                  where curSelected is IPartInstanceDataModel && ((IPartInstanceDataModel)curSelected).InventoryPart == null
                                                                  from childPart in ((IPartInstanceDataModel)curSelected).GetChildJoints()
                                                                  select childPart;

                    // Selected parts that have an InventoryPart are kept as they are.
                    IEnumerable<IBaseDataModel> childParts = from curSelected in animationSelections
                                                             where curSelected is IPartInstanceDataModel && ((IPartInstanceDataModel)curSelected).InventoryPart != null
                                                             select curSelected;

                    // Patterns expand to the inventory parts of each of their models. Lights,
                    // cameras and other kinds match none of these four queries and leave the
                    // selection.
                    IEnumerable<IPartInstanceDataModel> patternParts = from curSelected in animationSelections
                                                                       where curSelected is IPatternInstanceDm
                                                                       from model in ((IPatternInstanceDm)curSelected).Models
                                                                       from part in ((IModelInstanceDataModel)model).Parts
                                                                       where part.InventoryPart != null
                                                                       select part;
                    
                    animationSelections.SetSelection(pickedParents.Union(groupChildParts).Union(childParts).Union(patternParts).Distinct());

                    break;
                case SelectingModes.PartGroup:
                    // PartGroup mode keeps top-level parts and replaces a child part with its
                    // direct parent, one level up only. Example: two sibling parts under one group
                    // become that group, once after Distinct.
                    IEnumerable<IBaseDataModel> parentParts = from curSelected in animationSelections
                                                              where curSelected is IPartInstanceDataModel && ((IPartInstanceDataModel)curSelected).Parent == null
                                                              select curSelected;
                    IEnumerable<IBaseDataModel> childParents = from curSelected in animationSelections
                                                               where curSelected is IPartInstanceDataModel && ((IPartInstanceDataModel)curSelected).Parent != null
                                                               select ((IPartInstanceDataModel)curSelected).Parent;

                    // Selected models and the models inside selected patterns are replaced by
                    // their root joints.
                    IEnumerable<IBaseDataModel> rootObjects = from curSelected in animationSelections
                                                              where curSelected is IModelInstanceDataModel
                                                              from rootPart in ((IModelInstanceDataModel)curSelected).GetRootJoints()
                                                              select rootPart;

                    IEnumerable<IPartInstanceDataModel> rootPatternParts = from curSelected in animationSelections
                                                                           where curSelected is IPatternInstanceDm
                                                                           from model in ((IPatternInstanceDm)curSelected).Models
                                                                           from rootPart in ExtensionMethods.GetRootJoints(model)
                                                                           select rootPart;

                    animationSelections.SetSelection(parentParts.Union(childParents).Union(rootObjects).Union(rootPatternParts).Distinct());

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A mode with no dictionary entry makes the current selecting mode null. The setter
        /// already raises the notification, so it is raised twice here.
        /// </summary>
        public void UpdateCurrentSelectingMode()
        {
            ISelectingModeViewModel newSelectingMode;
            selectingModes.TryGetValue(selectingMode.CurrentMode, out newSelectingMode);

            CurrentSelectingMode = newSelectingMode;
            RaisePropertyChanged("CurrentSelectingMode");
        }

        /// <summary>
        /// Only the three transform modes update the remembered value; camera modes, None and
        /// PartSplitting leave it as it was so the transform toggle can restore it.
        /// </summary>
        private void UpdateCurrentTransformMode()
        {
            switch (manipulateMode.CurrentMode)
            {
                case ManipulateModes.Move:
                    CurrentTransformMode = ManipulateModes.Move;
                    return;
                case ManipulateModes.Scale:
                    CurrentTransformMode = ManipulateModes.Scale;
                    return;
                case ManipulateModes.Pivot:
                    CurrentTransformMode = ManipulateModes.Pivot;
                    return;
            }
        }

        /// <summary>
        /// Same rule for camera modes: other manipulation modes keep the last camera mode.
        /// </summary>
        private void UpdateCurrentCameraMode()
        {
            switch (manipulateMode.CurrentMode)
            {
                case ManipulateModes.PolarCamera:
                    CurrentCameraMode = ManipulateModes.PolarCamera;
                    return;
                case ManipulateModes.ZoomCamera:
                    CurrentCameraMode = ManipulateModes.ZoomCamera;
                    return;
                case ManipulateModes.ShiftCamera:
                    CurrentCameraMode = ManipulateModes.ShiftCamera;
                    return;
                case ManipulateModes.TwistCamera:
                    CurrentCameraMode = ManipulateModes.TwistCamera;
                    return;
                case ManipulateModes.LookAtCamera:
                    CurrentCameraMode = ManipulateModes.LookAtCamera;
                    return;
            }
        }

        /// <summary>
        /// Runs when the manipulate service changes mode, from this class or elsewhere. It
        /// refreshes both active flags, then records the new mode as the remembered transform or
        /// camera mode.
        /// </summary>
        private void ManipulationModeChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("IsTransformModeActive");
            RaisePropertyChanged("IsCameraModeActive");

            UpdateCurrentTransformMode();
            UpdateCurrentCameraMode();
        }

        private void ManipulatePositionModePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("AbsoluteManipulatePositionMode");
        }

        /// <summary>
        /// Keeps CurrentSelectingMode in step when the selecting mode is changed outside this view
        /// model.
        /// </summary>
        private void SelectingModeChanged(object sender, EventArgs e)
        {
            UpdateCurrentSelectingMode();
        }

        private void ViewportViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two viewport properties affect the toolbar's rendering state. Bindings
            // are notified after the sync so they read the updated values.
            if (e.PropertyName == "EnableRaytracer" || e.PropertyName == "RenderMethod")
            {
                SetRenderingMethodsFromViewport();
                RaisePropertyChanged("RenderingMethodMode");
                RaisePropertyChanged("EnableRasterBlending");
            }
        }

        /// <summary>
        /// Accepts either a CaptureMode value or anything whose ToString() is an enum member name,
        /// such as a string command parameter. Null is ignored. Enum.Parse is case-sensitive here
        /// and throws ArgumentException for a name that is not defined.
        /// </summary>
        private void SelectCaptureMode(Object args)
        {
            if (args == null)
                return;

            if (args is CaptureMode)
                CurrentCaptureMode = (CaptureMode)args;
            else
            {
                String enumName = args.ToString();
                CurrentCaptureMode = (CaptureMode)Enum.Parse(typeof(CaptureMode), enumName);
            }

            // The render command runs whether or not the setter accepted the new mode, as long as
            // it can execute.
            if (MainCommands.Render.CanExecute(null, null))
                MainCommands.Render.Execute(null, null);
        }

        #region IDisposable Members

        /// <summary>
        /// Standard dispose pattern; suppressing finalization is harmless whether or not a
        /// finalizer is declared.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches the mode, position, selecting and viewport handlers. The viewport handler is
        /// removed only when the viewport derives from BaseViewModel. The flag is set even when
        /// disposing is false.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                manipulateMode.ModeChanged -= ManipulationModeChanged;
                manipulatePositionMode.PropertyChanged -= ManipulatePositionModePropertyChanged;
                selectingMode.ModeChanged -= SelectingModeChanged;
                if (viewportViewModel != null && viewportViewModel is BaseViewModel)
                    ((BaseViewModel)viewportViewModel).PropertyChanged -= ViewportViewModelPropertyChanged;
            }

            _disposed = true;
        }
#endregion

        /// <summary>
        /// Only turns post-processing off; the camera keeps the values of the last applied preset.
        /// </summary>
        public void DeactivateCameraPost()
        {
            ((ViewportViewModel)this.ViewportViewModel).Document.CurrentCamera.EnablePostprocessing = false;
        }

        /// <summary>
        /// Enables post-processing on the current camera, then applies a named preset. The match is
        /// exact and case-sensitive; an unknown name or null matches no case, leaving
        /// post-processing on with the camera's existing values.
        /// </summary>
        public void ActivateCameraPost(String type)
        {
            CameraViewModel curCamera = ((ViewportViewModel)this.ViewportViewModel).Document.CurrentCamera;
            curCamera.EnablePostprocessing = true;

            switch (type)
            {
                // Each of the six presets sets the same eight camera properties, so switching
                // presets overwrites every value the previous one set.
                case "Boost":
                    curCamera.Vignette = 0f;
                    curCamera.CrushBlacks = 0.07f;
                    curCamera.BurnHighlights = 1.35f;
                    curCamera.Saturation = 1.25f;
                    curCamera.Cm2Factor = 2.15f;
                    curCamera.OutputBrightness = 1f;
                    curCamera.WhitePoint = Colors.White;
                    curCamera.GammaCorrection = 2f;
                    break;
                case "BandW":
                    curCamera.Vignette = 0f;
                    curCamera.CrushBlacks = 0.2f;
                    curCamera.BurnHighlights = 1.1f;
                    curCamera.Saturation = 0f;
                    curCamera.Cm2Factor = 2f;
                    curCamera.OutputBrightness = 1f;
                    curCamera.GammaCorrection = 2f;
                    curCamera.WhitePoint = Colors.White;
                    break;
                case "Sepia":
                    curCamera.Vignette = 5f;
                    curCamera.CrushBlacks = 0.5f;
                    curCamera.BurnHighlights = 0.25f;
                    curCamera.Saturation = 0.35f;
                    curCamera.Cm2Factor = 2.5f;
                    curCamera.OutputBrightness = 1f;
                    curCamera.GammaCorrection = 2f;
                    // Sepia, Antique and Sunset build a tinted WhitePoint from HSV components;
                    // Boost, BandW and Fade use plain white.
                    curCamera.WhitePoint = ColorUtilities.HsvToRgb(h: 11, s: 0.9, v: 1);
                    break;
                case "Antique":
                    curCamera.Vignette = 20f;
                    curCamera.CrushBlacks = 0f;
                    curCamera.BurnHighlights = 0.3f;
                    curCamera.Saturation = 0.5f;
                    curCamera.Cm2Factor = 3f;
                    curCamera.OutputBrightness = 1f;
                    curCamera.GammaCorrection = 1.8f;
                    curCamera.WhitePoint = ColorUtilities.HsvToRgb(h: 50, s: 0.8, v: 1);
                    break;
                case "Sunset":
                    curCamera.Vignette = 0f;
                    curCamera.CrushBlacks = 0.07f;
                    curCamera.BurnHighlights = 1.5f;
                    curCamera.Saturation = 1.25f;
                    curCamera.Cm2Factor = 2.2f;
                    curCamera.OutputBrightness = 1f;
                    curCamera.GammaCorrection = 1.75f;
                    curCamera.WhitePoint = ColorUtilities.HsvToRgb(h: 28.5, s: 0.65, v: 1);
                    break;
                case "Fade":
                    curCamera.Vignette = 5f;
                    curCamera.CrushBlacks = 0.16f;
                    curCamera.BurnHighlights = 1.5f;
                    curCamera.Saturation = 0.4f;
                    curCamera.Cm2Factor = 2.65f;
                    curCamera.OutputBrightness = 1f;
                    curCamera.GammaCorrection = 2f;
                    curCamera.WhitePoint = Colors.White;
                    break;
            }
        }
    }
}
