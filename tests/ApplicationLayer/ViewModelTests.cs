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
		public void Toolbar_AfterPartSplittingTheCameraToggleTurnsTheLastCameraModeOn()
		{
			var modes = new ManipulateMode();
			var toolbar = new ToolbarViewModel(modes, Mock.Of<IManipulatePositionMode>(), Mock.Of<ISelectingMode>(), Mock.Of<IViewportViewModel>(),
				Mock.Of<IUserSettings>(), Mock.Of<IComposerProductSettings>(), null);

			toolbar.PartSplittingModeCommand.Execute(null);
			toolbar.IsCameraModeActive = true;

			Assert.Equal(ManipulateModes.PolarCamera, modes.CurrentMode);
		}
	}
}
