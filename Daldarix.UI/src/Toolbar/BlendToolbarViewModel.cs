/*
 * Toolbar state, held as auto-properties behind IToolbarViewModel, with one constructor that fills
 * the model through InitializeDesignData. Collections, the viewport model, the camera mode name
 * and every command have private setters, so only code inside this class can assign them. Outside
 * callers change only the current selections and the boolean flags. No property here computes its
 * value from another, so related values such as a mode and its name must be kept consistent by
 * whoever sets them.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.UI.Toolbar
{
	[Obfuscation(Exclude = true)]
	public partial class BlendToolbarViewModel : IToolbarViewModel
	{
		#region Properties

		public bool Visible { get; set; }

		/// <summary>
		/// The private setter means the viewport model can be assigned only from inside this class,
		/// which this constructor does through InitializeDesignData.
		/// </summary>
		public IViewportViewModel ViewportViewModel { get; private set; }

		public ManipulateModes ManipulationMode { get; set; }
		public bool AbsoluteManipulatePositionMode { get; set; }

		/// <summary>
		/// The set of offered modes is fixed from inside the class, while CurrentSelectingMode
		/// below accepts any value without checking that it belongs to this set.
		/// </summary>
		public IEnumerable<ISelectingModeViewModel> SelectingModeViewModels { get; private set; }
		public ISelectingModeViewModel CurrentSelectingMode { get; set; }
		public bool ShowCameraManipulationHint { get; set; }
		public IEnumerable<ManipulateModes> TransformModes { get; private set; }
		/// <summary>
		/// ManipulationMode, CurrentTransformMode and CurrentCameraMode share the ManipulateModes
		/// type but are stored separately, so setting one leaves the others unchanged.
		/// </summary>
		public ManipulateModes CurrentTransformMode { get; set; }
		public bool IsTransformModeActive { get; set; }

		public ManipulateModes CurrentCameraMode { get; set; }
		/// <summary>
		/// Setting CurrentCameraMode does not update this name, and callers outside the class
		/// cannot set it.
		/// </summary>
		public string CurrentCameraModeName { get; private set; }
		public bool IsCameraModeActive { get; set; }

		public IEnumerable<CaptureMode> CaptureModes { get; private set; }
		public CaptureMode CurrentCaptureMode { get; set; }

		/// <summary>
		/// The four denoiser flags are independent, so hiding or disabling the toggle does not
		/// change IsDenoiserEnabled.
		/// </summary>
		public bool IsDenoiserEnabled { get; set; }
		public bool DenoiserToggleVisible { get; set; }
		public bool DenoiserMenuItemVisible { get; set; }
		public bool DenoiserToggleEnabled { get; set; }

		#endregion Properties

		#region Commands

		/// <summary>
		/// Views can bind to and run these commands, but only this class can replace them.
		/// </summary>
		public System.Windows.Input.ICommand ModelSelectionModeCommand { get; private set; }
		public System.Windows.Input.ICommand PartSelectionModeCommand { get; private set; }
		public System.Windows.Input.ICommand MaterialSelectionModeCommand { get; private set; }
		public System.Windows.Input.ICommand MoveManipulationModeCommand { get; private set; }
		public System.Windows.Input.ICommand ScaleManipulationModeCommand { get; private set; }
		public System.Windows.Input.ICommand PolarCameraModeCommand { get; private set; }
		public System.Windows.Input.ICommand ShiftCameraModeCommand { get; private set; }
		public System.Windows.Input.ICommand ZoomCameraModeCommand { get; private set; }
		public System.Windows.Input.ICommand TwistCameraModeCommand { get; private set; }
		public System.Windows.Input.ICommand LookAtCameraModeCommand { get; private set; }
		public System.Windows.Input.ICommand AddNewCameraCommand { get; private set; }
		public System.Windows.Input.ICommand PreviewRenderModeCommand { get; private set; }
		public System.Windows.Input.ICommand FastRenderModeCommand { get; private set; }
		public System.Windows.Input.ICommand AccurateRenderModeCommand { get; private set; }
		public System.Windows.Input.ICommand ClusterRenderModeCommand { get; private set; }

		#endregion Commands

		#region Constructors

		/// <summary>
		/// A public parameterless constructor lets XAML create this model, and it always starts
		/// with the data set up by InitializeDesignData.
		/// </summary>
		public BlendToolbarViewModel()
		{
			InitializeDesignData();
		}

		#endregion Constructors
	}
}
