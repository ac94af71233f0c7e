/*
 * Checks view model rules that need no window: the rendering method view model refusing a method
 * and taking another, and the toolbar's camera toggle choosing a mode after part splitting.
 */
using System.Collections.Generic;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Moq;
using Xunit;

namespace Daldarix.Tests.ApplicationLayer
{
	/// <summary>
	/// The window-free logic of the main application's view models.
	/// </summary>
	public class ViewModelTests
	{
		[Fact]
		public void RenderingMethod_AForbiddenInteractiveRequestFallsBackToIrayAndRefreshesTheModeLabel()
		{
			// Mocked feature settings report every feature as false, so the interactive method is
			// not allowed.
			var method = new RenderingMethodModeViewModel(Mock.Of<IUserSettings>(), Mock.Of<IFeatureSettings>()) { RenderingMethodMode = RenderingMethodEnum.Raster };
			var raised = new List<string>();
			method.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

			method.RenderingMethodMode = RenderingMethodEnum.Fast;

			// The request is replaced with Accurate, and a label change is raised.
			Assert.Equal(RenderingMethodEnum.Accurate, method.RenderingMethodMode);
			Assert.Contains(nameof(RenderingMethodModeViewModel.RenderModeString), raised);
		}

		[Fact]
		public void Toolbar_AfterPartSplittingTheCameraToggleTurnsTheLastCameraModeOn()
		{
			var modes = new ManipulateMode();
			var toolbar = new ToolbarViewModel(modes, Mock.Of<IManipulatePositionMode>(), Mock.Of<ISelectingMode>(), Mock.Of<IViewportViewModel>(),
				Mock.Of<IUserSettings>(), Mock.Of<IComposerProductSettings>(), null);

			toolbar.PartSplittingModeCommand.Execute(null);
			// Part splitting runs first, so turning the camera on must select the last camera
			// mode, here polar camera.
			toolbar.IsCameraModeActive = true;

			Assert.Equal(ManipulateModes.PolarCamera, modes.CurrentMode);
		}
	}
}
