using Daldarix.Common.Interfaces.Framework;
using System.Collections.Generic;
using System.Windows.Input;

namespace Daldarix.Common.Interfaces.ViewModels
{
    /// <summary>
    /// The toolbar of one viewport, reachable back through ViewportViewModel. Its state falls into
    /// three parts: selection (SelectingModeViewModels and CurrentSelectingMode), object transform
    /// (TransformModes, CurrentTransformMode and IsTransformModeActive) and camera
    /// (CurrentCameraMode and IsCameraModeActive). The commands set these same modes and the render
    /// mode. CurrentSelectingMode is expected to be one of the entries in SelectingModeViewModels,
    /// and CurrentTransformMode one of the entries in TransformModes. The denoiser has separate
    /// flags for visibility and for being enabled, so the toggle can be shown but not clickable.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public interface IToolbarViewModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether the associated control is visible or not.
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// Gets the associated viewport view model.
        /// </summary>
        IViewportViewModel ViewportViewModel { get; }

        /// <summary>
        /// Gets or sets the manipulation mode for the scene object(s).
        /// </summary>
        ManipulateModes ManipulationMode { get; set; }

        /// <summary>
        /// For backend; not used for some time. The name was left over 
        /// from early prototype days when there was a UI setting that
        /// changed the scene object position mode between absolute and 
        /// relative. This is legacy code in the api from that distant time.
        /// </summary>
        bool AbsoluteManipulatePositionMode { get; set; }

        /// <summary>
        /// Gets the collection of view models, one for each <see cref="SelectingModes"/> that previews a selection mode.
        /// </summary>
        IEnumerable<ISelectingModeViewModel> SelectingModeViewModels { get; }

        /// <summary>
        /// Gets or sets the current selecting mode.
        /// </summary>
        ISelectingModeViewModel CurrentSelectingMode { get; set; }

        /// <summary>
        /// The viewport exposes a property with the same name, so keep the two in step.
        /// </summary>
        bool ShowCameraManipulationHint { get; set; }

        /// <summary>
        /// Gets or sets the available transform, or manipulation, modes that are available for the current scene object.
        /// </summary>
        IEnumerable<ManipulateModes> TransformModes { get; }

        /// <summary>
        /// Gets or sets the current manipulate mode.
        /// </summary>
        ManipulateModes CurrentTransformMode { get; set; }

        /// <summary>
        /// This tells whether the transform tools are the active set.
        /// </summary>
        bool IsTransformModeActive { get; set; }

        /// <summary>
        /// The camera mode uses the same ManipulateModes type as object transforms.
        /// </summary>
        ManipulateModes CurrentCameraMode { get; set; }

        /// <summary>
        /// This is the display name for CurrentCameraMode and is read-only.
        /// </summary>
        string CurrentCameraModeName { get; }

        /// <summary>
        /// Whether the camera control panel, with the Aim Camera at, Dof, Zoom preview, Falling Back, 
        /// rotate, orbit, etc. controls is shown.
        /// </summary>
        bool IsCameraModeActive { get; set; }

        /// <summary>
        /// Whether the scene currently has denoising enabled.
        /// </summary>
        bool IsDenoiserEnabled { get; set; }

        /// <summary>
        /// Whether the denoiser toggle button is meant to be shown.
        /// </summary>
        bool DenoiserToggleVisible { get; }

        /// <summary>
        /// Whether the denoiser menu item should be shown. Toggles share the same logic.
        /// </summary>
        bool DenoiserMenuItemVisible { get; }

        /// <summary>
        /// Whether the denoiser toggle may be clicked. It will be disabled e.g. in online
        /// mode.
        /// </summary>
        bool DenoiserToggleEnabled { get; }

        #region Model selecting mode commands

        /// <summary>
        /// Sets the selection mode to highlight the full model.
        /// </summary>
        ICommand ModelSelectionModeCommand { get; }

        /// <summary>
        /// Sets the selection mode to highlight model parts.
        /// </summary>
        ICommand PartSelectionModeCommand { get; }

        /// <summary>
        /// Sets the selection mode to highlight the materials on models.
        /// </summary>
        ICommand MaterialSelectionModeCommand { get; }

        #endregion

        #region Model manipulate mode commands

        /// <summary>
        /// Sets the manipulation mode to move the selected model.
        /// </summary>
        ICommand MoveManipulationModeCommand { get; }

        /// <summary>
        /// Sets the manipulation mode to scale the selected model.
        /// </summary>
        ICommand ScaleManipulationModeCommand { get; }

        #endregion

        #region Camera manipulate mode commands

        /// <summary>
        /// Sets the camera control mode to polar, not currently see to do anything different from rotation.
        /// </summary>
        ICommand PolarCameraModeCommand { get; }

        /// <summary>
        /// Sets the camera control mode to shift, which moves the camera on the baked/callibrated plane.
        /// </summary>
        ICommand ShiftCameraModeCommand { get; }

        /// <summary>
        /// Sets the camera control mode to zoom, which moves the camera forward or backward along the aim.
        /// </summary>
        ICommand ZoomCameraModeCommand { get; }

        /// <summary>
        /// Sets the camera control mode to twist, which rolls the camera around its position.
        /// </summary>
        ICommand TwistCameraModeCommand { get; }

        /// <summary>
        /// Sets the camera control mode to look at, which rotates the camera around its position.
        /// </summary>
        ICommand LookAtCameraModeCommand { get; }
        
        #endregion

        /// <summary>
        /// This command sets the render mode to the Preview, which moves the render mode to Direct on lower resolution and 
        /// cluster disabled. kind of the start of the render process, so allows you to do rough blocking, move the camera around, etc.
        /// </summary>
        ICommand PreviewRenderModeCommand { get; }
        /// <summary>
        /// This command sets the render mode to fast, which is Direct on progressive, full resolution and cluster disabled. 
        /// This sort of stage allows you to speed up a bit, may need to make adjustments on lights, composition, look, etc.
        /// </summary>
        ICommand FastRenderModeCommand { get; }
        /// <summary>
        /// This command sets the render mode to production quality. Raytrace and progressive, full resolution and cluster 
        /// enable (when available)
        /// </summary>
        ICommand AccurateRenderModeCommand { get; }
        /// <summary>
        /// This command sets the rendering mode to cluster, progressive, full resolution and cluster enabled
        /// </summary>
        ICommand ClusterRenderModeCommand { get; }
    }
}
