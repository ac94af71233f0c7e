/*
 * Initializes SimpleCameraController from a polar camera around a focus away from the origin, then
 * checks that it reports a distance of 5 and that the camera it publishes has the same d.x, d.y
 * and d.z, to three decimals.
 */
using System.Windows;
using Daldarix.Cloud.Common.Viewer;
using Daldarix.Common.Base.Types;
using Xunit;

namespace Daldarix.Tests.Cloud
{
	public class SimpleCameraControllerTests
	{
		[Fact]
		public void CameraAroundAFocusAwayFromTheOriginStaysWhereItWas()
		{
			var focus = new Float3(2f, 1f, -3f);
			Matrix34 camera = Matrix34.PolarCamera(focus, 5f, 0.4f, 0.3f, 0f);
			var controller = new SimpleCameraController();
			Matrix34 updated = Matrix34.Identity;
			controller.CameraUpdated += (sender, e) => updated = e.WorldMatrix;

			controller.Initialize(camera, focus, new Size(100, 100), 0.5);
			controller.UpdateCamera();

			Assert.Equal(5.0, controller.Distance, 3);
			Assert.Equal(camera.d.x, updated.d.x, 3);
			Assert.Equal(camera.d.y, updated.d.y, 3);
			Assert.Equal(camera.d.z, updated.d.z, 3);
		}
	}
}
