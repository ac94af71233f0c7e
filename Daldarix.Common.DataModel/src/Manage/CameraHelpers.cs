using System;
using System.Windows;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.TransformHierarchy;

namespace Daldarix.Common.DataModel.Manage
{
	public static class CameraHelpers
	{
		/// <summary>
		/// Camera position to use if a better estimate is not known
		/// </summary>
		public static readonly Float3 DefaultPosition = new Float3(-12.0f, 4.0f, -12.0f);

		/// <summary>
		/// Camera focus to use if a better estimate is not known
		/// </summary>
		public static readonly Float3 DefaultFocus = new Float3(0, 1, 0);

		/// <summary>
		/// Vertical field of view to use if a better estimate is not known
		/// </summary>
		public static readonly float DefaultPerspectiveVFieldOfView = (float) (15 * Math.PI / 180d);

		/// <summary>
		/// Aperture radius to use if a better estimate is not known
		/// </summary>
		public static readonly float DefaultApertureRadius = 0.004375f;

		/// <summary>
		/// Ortho height to use if a better estimate is not known
		/// </summary>
		public static readonly float DefaultOrthoHeight = 1f;

		/// <summary>
		/// Distance from focus point to camera position assuming the default position and focus
		/// </summary>
		public static readonly float DefaultDistance;

		/// <summary>
		/// Roll (twist) of the default camera (around the Z axis)
		/// </summary>
		public static readonly float DefaultRoll;

		/// <summary>
		/// Pitch (incline) of the default camera around the X axis
		/// </summary>
		public static readonly float DefaultPitch;

		/// <summary>
		/// Yaw (azimuth) of the default camera around the Y axis
		/// </summary>
		public static readonly float DefaultYaw;

		/// <summary>
		/// The default roll, pitch, yaw and distance come from the same LookAt matrix that
		/// ResetToDefaults applies. Changing DefaultPosition or DefaultFocus updates them all
		/// together.
		/// </summary>
		static CameraHelpers()
		{
			Matrix34.Decompose(Matrix34.LookAt(DefaultPosition, DefaultFocus), out Float3 translation, out Float3 _, out DefaultRoll, out DefaultPitch, out DefaultYaw);
			// This is the length of the decomposed translation of the default look-at matrix.
			DefaultDistance = translation.Magnitude();
		}

		/// <summary>
		/// Convert a perspective vertical field of view angle in radians into a focal length in mm assumign a full
		/// 35mm frame
		/// </summary>
		/// <param name="fov">The vertical field of view angle in radians</param>
		/// <returns>The corresponding focal length assuming a full 35mm frame</returns>
		public static float CalculateFocalLengthFromPerspectiveFov(float fov)
		{
			const float defaultHeightInMeters = 0.024f;
			// Example: the default 15 degree field of view gives tan(7.5 degrees) = 0.13165, so
			// 0.024 / 0.2633 = 0.0911.
			return defaultHeightInMeters / (2 * (float)Math.Tan(fov * 0.5f));
		}

		/// <summary>
		/// Convert a focal length in mm assuming a 35mm frame to a vertical field of view angle in radians
		/// </summary>
		/// <param name="focallength">The focal length assuming a full 35mm frame</param>
		/// <returns>The corresponding vertical field of view angle in radians</returns>
		public static float CalculatePerspectiveVFovFromFocalLength(float focallength)
		{
			const float defaultHeightInMeters = 0.024f;
			// This is the inverse of CalculateFocalLengthFromPerspectiveFov and uses the same
			// 0.024 frame height. Example: 0.0911 gives atan(0.13165) = 7.5 degrees, doubled to 15
			// degrees. A focal length of zero divides to infinity and yields pi.
			return 2.0f * (float) Math.Atan(defaultHeightInMeters / (2 * focallength));
		}

		/// <summary>
		/// Generate a frustum for a camera given a viewport
		/// </summary>
		/// <param name="camera">The camera for which to generate a frustum</param>
		/// <param name="viewportSize">The viewport size</param>
		/// <returns>A frustum that matches the specified camera parameters</returns>
		public static Frustum GenerateFrustum(this ICameraDataModel camera, Size viewportSize)
		{
			// A viewport height of zero makes the float aspect ratio infinite or NaN. The near and
			// far planes are fixed at 0.001 and 1000000 for every viewport-based frustum.
			return GenerateFrustum(camera, (float) viewportSize.Width / (float) viewportSize.Height, 0.001f, 1000000);
		}

		/// <summary>
		/// Generate a frustum for the camera given a viewport
		/// </summary>
		/// <param name="camera">The camera for which to generate a frustum</param>
		/// <param name="aspectRatio">The aspectRatio of the viewport which is the width / height of the window</param>
		/// <param name="nearPlane">The near plane distance to be used in the Frustum.</param>
		/// <param name="farPlane">The far plane distance to be used in the Frustum.</param>
		/// <returns>A frustum that matches the specified camera parameters</returns>
		public static Frustum GenerateFrustum(ICameraDataModel camera, float aspectRatio, float nearPlane, float farPlane)
		{
			// The view matrix is the inverse of the camera world matrix, so it maps world space
			// into camera space. The projection fields are copied from the camera unchanged.
			return new Frustum
			{
				AspectRatio = aspectRatio,
				ViewMatrix = camera.GetWorldMatrix().Invert(),
				CameraType = camera.CameraType,
				NearPlane = nearPlane,
				FarPlane = farPlane,
				PerspectiveVFov = camera.PerspectiveVFieldOfView,
				OrthoHeight = camera.OrthoHeight,
				ProjectionOffset = camera.ProjectionOffset,
				ProjectionSkew = camera.ProjectionSkew,
				ShiftCenter = camera.ShiftCenter,
				ShiftCrop = camera.ShiftCrop,
			};
		}

		/// <summary>
		/// Restore a camera to it's default position, layout and settings
		/// </summary>
		/// <param name="camera">The camera data model to modify.</param>
		public static void ResetToDefaults(CameraDataModel camera)
		{
			camera.CameraType = CameraTypes.Perspective;
			camera.ApertureRadius = DefaultApertureRadius;
			camera.PerspectiveVFieldOfView = DefaultPerspectiveVFieldOfView;
			camera.OrthoHeight = DefaultOrthoHeight;
			// The aim is applied last, after the projection settings, through the same LookAt used
			// to derive the default angles.
			LookAt(camera, DefaultPosition, DefaultFocus);
		}

		/// <summary>
		/// Set the transform so the aimable looks from the eye point to the lookAtPoint and at the focus distance of
		/// the lookAtPoint.
		/// </summary>
		/// <param name="aimable">The aimable data model to modify.</param>
		/// <param name="eyePoint">The location of the eye (camera).</param>
		/// <param name="lookAtPoint">A point in space to which the camera will point.</param>
		public static void LookAt(CameraDataModel aimable, Float3 eyePoint, Float3 lookAtPoint)
		{
			// Target holds only a translation to the look-at point. Position holds the full
			// orientation that faces that point.
			aimable.Target = Matrix34.Translation(lookAtPoint);
			aimable.Position = Matrix34.LookAt(eyePoint, lookAtPoint);
		}

		/// <summary>
		/// Set the light to illuminate from the eye point aimed at the lookAtPoint
		/// </summary>
		/// <param name="light">The light data model to modify.</param>
		/// <param name="eyePoint">The location of the eye (light).</param>
		/// <param name="lookAtPoint">A point in space to which the light will point.</param>
		public static void LookAt(LightDataModel light, Float3 eyePoint, Float3 lookAtPoint)
		{
			light.Target = Matrix34.Translation(lookAtPoint);
			light.Position = Matrix34.LookAt(eyePoint, lookAtPoint);
		}

		/// <summary>
		/// Set the transform so the aimable looks from the eye point to the lookAtPoint and at the focus distance of
		/// the lookAtPoint.
		/// </summary>
		/// <param name="aimable">The aimable data model to modify.</param>
		/// <param name="eyePoint">The location of the eye (camera).</param>
		/// <param name="lookAtPoint">A point in space to which the camera will point.</param>
		/// <param name="changer">The change interface through which to modify the aimable</param>
		public static void LookAt(IAimableDataModel aimable, Float3 eyePoint, Float3 lookAtPoint, IChanger changer)
		{
			// Both properties go through the changer, so the edit is recorded there rather than
			// written straight to the data model.
			changer.ChangeProperty(aimable, "Target", Matrix34.Translation(lookAtPoint));
			changer.ChangeProperty(aimable, "Position", Matrix34.LookAt(eyePoint, lookAtPoint));
		}

		/// <summary>
		/// Modify the camera transform to lie on a sphere around the lookAtPoint defined by the azimuth and incline angles,
		/// the distance from the lookAtPoint and the default camera roll.
		/// The camera is pointed at the lookAtPoint.
		/// </summary>
		/// <param name="camera">The camera data model to modify.</param>
		/// <param name="distance">Distance from the lookAtPoint.</param>
		/// <param name="azimuth">Angle around the Y axis.</param>
		/// <param name="incline">Angle around the X axis.</param>
		/// <param name="twist">The angle that defines the roll of the camera (angle around camera z axis)</param>
		/// <param name="lookAtPoint">A point in space around which to position the camera.</param>
		public static void Polar(CameraDataModel camera, float distance, float azimuth, float incline, float twist, Float3 lookAtPoint)
		{
			// The resulting transform places the camera on the sphere of the given radius around
			// lookAtPoint, facing it.
			var newTransform = Matrix34.PolarCamera(lookAtPoint, distance, azimuth, incline, twist);
			camera.Position = newTransform;
			camera.Target = Matrix34.Translation(lookAtPoint);
			// Set ortho height equal to where the diameter of the perspective view of the subject.
			camera.OrthoHeight = distance * (float)Math.Sin(camera.PerspectiveVFieldOfView / 2) * 1f;
		}

		/// <summary>
		/// Modify the camera transform to lie on a sphere around the lookAtPoint defined by the azimuth and incline angles,
		/// the distance from the lookAtPoint and the default camera roll.
		/// The camera is pointed at the lookAtPoint and the change is called through the change interface.
		/// </summary>
		/// <param name="camera">The camera data model to modify.</param>
		/// <param name="distance">Distance from the lookAtPoint.</param>
		/// <param name="azimuth">Angle around the Y axis.</param>
		/// <param name="incline">Angle around the X axis.</param>
		/// <param name="twist">The angle that defines the roll of the camera (angle around camera z axis)</param>
		/// <param name="lookAtPoint">A point in space around which to position the camera.</param>
		/// <param name="changer">The change interface through which to modify the camera</param>
		public static void Polar(ICameraDataModel camera, float distance, float azimuth, float incline, float twist, Float3 lookAtPoint, IChanger changer)
		{
			var newTransform = Matrix34.PolarCamera(lookAtPoint, distance, azimuth, incline, twist);
			changer.ChangeProperty(camera, "Position", newTransform);
			changer.ChangeProperty(camera, "Target", Matrix34.Translation(lookAtPoint));
			// Set ortho height equal to where the diameter of the perspective view of the subject.
			changer.ChangeProperty(camera, "OrthoHeight", distance * (float)Math.Sin(camera.PerspectiveVFieldOfView / 2) * 1f);
		}

		/// <summary>
		/// Get camera spherical coordinates for orthographic camera views
		/// </summary>
		/// <param name="orthoViewAngle">Orthographic view angle</param>
		/// <returns>Aimable temporary position data containing the spherical angles for azimuth, incline, twist</returns>
		public static CameraTemporaryPositionData GetCameraOrthographicAngleData(OrthographicViewAngle orthoViewAngle)
		{
			// Set the view ortho angle
			var cameraAngleData = new CameraTemporaryPositionData();
			// An enum value not listed here leaves the angles at their defaults from the
			// constructor. Left and Right are pi/2 and 3*pi/2, a half turn apart, just as Front
			// and Back are.
			switch (orthoViewAngle)
			{
				case OrthographicViewAngle.Front:
					cameraAngleData.Azimuth = 0f;
					cameraAngleData.Incline = 0f;
					cameraAngleData.Twist = 0f;
					break;
				case OrthographicViewAngle.Back:
					cameraAngleData.Azimuth = (float)Math.PI;
					cameraAngleData.Incline = 0f;
					cameraAngleData.Twist = 0f;
					break;
				case OrthographicViewAngle.Top:
					cameraAngleData.Azimuth = 0f;
					cameraAngleData.Incline = (float) Math.PI / 2;
					cameraAngleData.Twist = 0f;
					break;
				case OrthographicViewAngle.Bottom:
					cameraAngleData.Azimuth = 0f;
					cameraAngleData.Incline = -(float) Math.PI / 2;
					cameraAngleData.Twist = 0f;
					break;
				case OrthographicViewAngle.Left:
					cameraAngleData.Azimuth = (float) Math.PI / 2;
					cameraAngleData.Incline = 0f;
					cameraAngleData.Twist = 0f;
					break;
				case OrthographicViewAngle.Right:
					cameraAngleData.Azimuth = (float) Math.PI * 3 / 2;
					cameraAngleData.Incline = 0f;
					cameraAngleData.Twist = 0f;
					break;
			}
			return cameraAngleData;
		}

		/// <summary>
		/// Get camera spherical coordinates for isometric camera views
		/// </summary>
		/// <param name="isoViewAngle">Isometric view angle</param>
		/// <returns>Aimable temporary position data containing the spherical angles for azimuth, incline, twist</returns>
		public static CameraTemporaryPositionData GetCameraIsometricAngleData(IsometricViewAngle isoViewAngle)
		{
			// Set the view iso angle
			var cameraAngleData = new CameraTemporaryPositionData();
			// An enum value not listed here leaves the angles at their defaults from the
			// constructor.
			switch (isoViewAngle)
			{
				case IsometricViewAngle.SouthWest:
					cameraAngleData.Azimuth = (float) -(3 * Math.PI / 4);
					// atan(1/sqrt(2)) is about 35.26 degrees, the elevation at which the three
					// axes are foreshortened equally in an isometric view. All four corners share
					// it and differ only in azimuth, in steps of pi/2.
					cameraAngleData.Incline = (float) Math.Atan(1 / Math.Sqrt(2));
					cameraAngleData.Twist = 0f;
					break;
				case IsometricViewAngle.SouthEast:
					cameraAngleData.Azimuth = (float) -(Math.PI / 4);
					cameraAngleData.Incline = (float) Math.Atan(1 / Math.Sqrt(2));
					cameraAngleData.Twist = 0f;
					break;
				case IsometricViewAngle.NorthEast:
					cameraAngleData.Azimuth = (float) Math.PI / 4;
					cameraAngleData.Incline = (float) Math.Atan(1 / Math.Sqrt(2));
					cameraAngleData.Twist = 0f;
					break;
				case IsometricViewAngle.NorthWest:
					cameraAngleData.Azimuth = (float) 3 * (float) Math.PI / 4;
					cameraAngleData.Incline = (float) Math.Atan(1 / Math.Sqrt(2));
					cameraAngleData.Twist = 0f;
					break;
			}
			return cameraAngleData;
		}

		/// <summary>
		/// Within 0.01 radians of pi/2 the angle is pushed a further 0.01 away from pi/2, on the
		/// side it already lies on. Exactly pi/2 has a delta of 0, so it goes down: 1.5708 becomes
		/// 1.5608, and pi/2 - 0.005 becomes pi/2 - 0.015. Angles further away are returned
		/// unchanged.
		/// </summary>
		public static float KosherizeAngle(float angle)
		{
			var delta = angle - (float)Math.PI / 2;
			if (Math.Abs(delta) > 0.01f)
				return angle;
			// A delta of exactly zero takes this branch, so pi/2 always moves to the lower side.
			if (delta <= 0f)
				return angle - 0.01f;
			return angle + 0.01f;
		}
	}
}
