/*
 * Keeps one sub-viewport's animation currents in step with the main viewport while it is the
 * current one, and tells bindings when its camera aspect ratio or currents change. Selecting it
 * through the command snapshots its currents and raises SelectedSubViewportChanged with its index.
 * Changes flow both ways: UpdateSubViewportCurrents pushes values to the main viewport, and
 * main-viewport changes are copied back. The isInternalChange flag marks these copies so the
 * change handlers ignore the echo instead of copying values back and forth.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Presentation.BasicControls;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
	[Obfuscation(Exclude = true)]
	public class SubViewportViewModel : BaseViewModel
    {
		private readonly IAnimationCurrents subViewportAnimationCurrents;
		/// <summary>
		/// Fixed 200 by 200 limit exposed through MaximumQuadOrthoResolution and never changed
		/// here.
		/// </summary>
		private readonly Size maximumQuadOrthoResolution = new Size(200.0, 200.0);
		private IAnimationCurrents mainViewportCurrents;
		private int viewportIndex;
		/// <summary>
		/// Set while this class copies currents itself, so both change handlers skip their work for
		/// those writes.
		/// </summary>
		private bool isInternalChange;
		private bool isCurrent;
		/// <summary>
		/// The camera whose PropertyChanged is subscribed, kept so the handler can be detached when
		/// the camera is replaced.
		/// </summary>
		private ICameraDataModel tempCurrentCamera;
		private ParameterizedDelegateCommand selectSubViewport;

      public bool BlockSwitching { get; set; }

		public double AspectRatio
		{
			get
			{
				if (subViewportAnimationCurrents.CurrentCamera == null)
				{
					return 1.0;
				}
				// Width over height of the camera's aspect ratio, so 16 and 9 give about 1.78.
				// Without a camera the ratio is 1.
				return subViewportAnimationCurrents.CurrentCamera.AspectRatio.X / subViewportAnimationCurrents.CurrentCamera.AspectRatio.Y;
			}
		}

		public Size MaximumQuadOrthoResolution => maximumQuadOrthoResolution;

		public IAnimationCurrents MainViewportCurrents
		{
			get
			{
				return mainViewportCurrents;
			}
			set
			{
				// Detaching from the old main currents before the swap stops its events from
				// reaching this view model.
				if (mainViewportCurrents != null)
				{
					mainViewportCurrents.CurrentsChanged -= OnMainViewportCurrentsChanged;
				}
				mainViewportCurrents = value;
				if (mainViewportCurrents != null)
				{
					mainViewportCurrents.CurrentsChanged += OnMainViewportCurrentsChanged;
				}
			}
		}

		public IAnimationCurrents SubViewportCurrents => subViewportAnimationCurrents;

		public int ViewportIndex
		{
			get
			{
				return viewportIndex;
			}
			set
			{
				if (viewportIndex != value)
				{
					viewportIndex = value;
					RaiseThisPropertyChanged("ViewportIndex");
				}
			}
		}

		public bool IsCurrent
		{
			get
			{
				return isCurrent;
			}
			set
			{
				// There is no equality check, so every set raises IsCurrent, even with the same
				// value.
				isCurrent = value;
				RaiseThisPropertyChanged("IsCurrent");
			}
		}

		public ICommand SelectSubViewport
		{
			get
			{
				if (selectSubViewport == null)
				{
					selectSubViewport = new ParameterizedDelegateCommand(HandleSelectSubViewport);
				}
				return selectSubViewport;
			}
		}

		public event Action<SubViewportViewModel, SelectedSubViewportChangedEventArgs> SelectedSubViewportChanged;

		public SubViewportViewModel(IAnimationCurrents animationCurrents)
		{
			subViewportAnimationCurrents = animationCurrents;
			animationCurrents.CurrentsChanged += OnCurrentsChanged;
			tempCurrentCamera = animationCurrents.CurrentCamera;
			if (tempCurrentCamera != null)
			{
				tempCurrentCamera.PropertyChanged += OnCurrentCameraPropertyChanged;
			}
         BlockSwitching = false;
		}

		public void UpdateSubViewportCurrents(SimpleCurrents newCurrents, bool includeCamera)
		{
			subViewportAnimationCurrents.CurrentModelSet = newCurrents.CurrentModelSet;
			subViewportAnimationCurrents.CurrentBackground = newCurrents.CurrentBackground;
			subViewportAnimationCurrents.CurrentBackgroundPlate = newCurrents.CurrentBackgroundPlate;
			if (includeCamera)
			{
				subViewportAnimationCurrents.CurrentCamera = newCurrents.CurrentCamera;
			}
			if (isCurrent)
			{
				// Guards the copy to the main viewport so its CurrentsChanged handler does not
				// copy the values straight back. This block expects MainViewportCurrents to be set
				// whenever IsCurrent is true.
				isInternalChange = true;
				mainViewportCurrents.CurrentModelSet = newCurrents.CurrentModelSet;
				mainViewportCurrents.CurrentBackground = newCurrents.CurrentBackground;
				mainViewportCurrents.CurrentBackgroundPlate = newCurrents.CurrentBackgroundPlate;
				if (includeCamera)
				{
					mainViewportCurrents.CurrentCamera = newCurrents.CurrentCamera;
				}
				isInternalChange = false;
			}
			RaisePropertyChanged("SubViewportCurrents");
		}

		private void HandleSelectSubViewport(object param)
		{
         if (BlockSwitching)
         {
            return;
         }

		   // A parameter that is not a ViewportViewType leaves v at its zero value. A click in
		   // Single view does nothing.
		   ViewportViewType v = 0;
         if (param != null && param is ViewportViewType)
			{
                v = (ViewportViewType)param;
			}
         if (v == ViewportViewType.Single)
         {
            return;
         }

         // Snapshots the currents so listeners get the values as they were at the moment of
         // selection.
         SimpleCurrents newCurrents = new SimpleCurrents(subViewportAnimationCurrents);
         this.SelectedSubViewportChanged?.Invoke(this, new SelectedSubViewportChangedEventArgs(ViewportIndex, newCurrents));
		}

		private void OnCurrentsChanged(object sender, EventArgs e)
		{
			if (!isInternalChange)
			{
				// Moves the aspect-ratio subscription to the new camera, so a replaced camera no
				// longer raises AspectRatio here.
				if (tempCurrentCamera != null)
				{
					tempCurrentCamera.PropertyChanged -= OnCurrentCameraPropertyChanged;
				}
				tempCurrentCamera = subViewportAnimationCurrents.CurrentCamera;
				if (tempCurrentCamera != null)
				{
					tempCurrentCamera.PropertyChanged += OnCurrentCameraPropertyChanged;
				}
				RaisePropertyChanged("AspectRatio");
				RaisePropertyChanged("SubViewportCurrents");
			}
		}

		private void OnCurrentCameraPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "AspectRatio")
			{
				RaisePropertyChanged("AspectRatio");
			}
		}

		private void OnMainViewportCurrentsChanged(object sender, EventArgs e)
		{
			if (!isInternalChange && subViewportAnimationCurrents != null && mainViewportCurrents != null)
			{
				// Only the current sub-viewport mirrors the main viewport. The others still
				// refresh their notifications below.
				if (isCurrent)
				{
					isInternalChange = true;
					subViewportAnimationCurrents.CurrentBackground = mainViewportCurrents.CurrentBackground;
					subViewportAnimationCurrents.CurrentBackgroundPlate = mainViewportCurrents.CurrentBackgroundPlate;
					subViewportAnimationCurrents.CurrentModelSet = mainViewportCurrents.CurrentModelSet;
					subViewportAnimationCurrents.CurrentCamera = mainViewportCurrents.CurrentCamera;
					isInternalChange = false;
				}
				// Runs after the flag is cleared, so the notifications and camera subscription are
				// refreshed once for all the copied values rather than once per assignment.
				OnCurrentsChanged(sender, e);
			}
		}
    }
}
