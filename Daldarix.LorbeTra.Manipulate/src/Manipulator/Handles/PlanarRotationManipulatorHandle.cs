/*
 * Provides a ring-shaped rotation handle that turns the manipulated position about one axis as the
 * mouse drags. On pick, it projects the clicked point's tangent onto the screen, giving a 2D
 * motion axis. Each mouse move takes the drag's component along that axis, turns it into radians
 * and applies only the change since the last applied amount. Holding Shift snaps the total to
 * 15-degree steps. Before each draw, the ring's drawing matrix is rebuilt from the rotation axis
 * and the camera, so the ring stays oriented to the current view.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.LorbeTra.Drawing.Interfaces;
using ManipulateModes = Daldarix.Common.Interfaces.Framework.ManipulateModes;

namespace Daldarix.LorbeTra.Manipulate.Manipulator.Handles
{
	public class PlanarRotationManipulatorHandle<TData> : ManipulatorHandle<TData>, IDisposable
		where TData : ManipulatorHandleDrawingData
	{
		/// <summary>
		/// Supplies the torus meshes and per-axis colours used for drawing.
		/// </summary>
		protected readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;
		protected Point downPoint;
		/// <summary>
		/// Last mouse position a rotation was taken from; only advanced when a move produces
		/// rotation.
		/// </summary>
		protected Point lastPoint;
		protected Point cornerPoint;
		protected bool cornerPointIsLeft;
		/// <summary>
		/// Unsnapped radians dragged since the last pick.
		/// </summary>
		protected float rotated;
		/// <summary>
		/// Radians actually applied since the last pick; differs from rotated while Shift snapping
		/// holds the output on a step.
		/// </summary>
		protected float reportedRotated;

		public Float3 CurrentRotationalAxis
		{
			get
			{
				// Without UseAbsoluteAxis the axis is taken through the 3x3 part of Position, so
				// it turns with the object.
				if (UseAbsoluteAxis) return RelativeRotationalAxis;

				return Position.Transform3x3(RelativeRotationalAxis);
			}
		}

		public Float3 AbsoluteRotationalAxis
		{
			get
			{
				return Position.Transform3x3(relativeRotationalAxis);
			}
		}

		public Float3 RelativeRotationalAxis
		{
			get
			{
				// In camera-plane mode the ring rotates about the view direction, ignoring the
				// stored axis.
				if (UseCameraPlane)
				{
					return GetCameraViewDirection();
				}
				return relativeRotationalAxis;
			}
			set
			{
				// The axis is stored normalized, so RecolorHandle's exact comparisons only match
				// unit axes such as Float3.XAxis.
				relativeRotationalAxis = value.Normalize();
				RepositionHandle();
				RecolorHandle();
			}
		}

		public bool RotateByAbsoluteAxis
		{
			get { return rotateByAbsoluteAxis; }
			set
			{
				rotateByAbsoluteAxis = value;
			}
		}

		protected Float3 relativeRotationalAxis = Float3.YAxis;
		private bool rotateByAbsoluteAxis = true;
		protected Float2 screenMotionAxis = Float2.XAxis;
		private bool _useCameraPlane;
		protected bool _disposedValue;

		public PlanarRotationManipulatorHandle(IDocumentBaseContext documentContext, IManipulatorDrawingToolkit manipulatorDrawingToolkit, IUserSettings userSettings)
			: base(documentContext, userSettings, manipulatorDrawingToolkit, ManipulateModes.Rotate)
		{
			this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
			DrawingData.DrawSolidMesh = manipulatorDrawingToolkit.HalfTorus;
		}

		public bool UseCameraPlane
		{
			get { return _useCameraPlane; }
			set
			{
				_useCameraPlane = value;

				// A full ring is shown in camera-plane mode, a half ring otherwise.
				DrawingData.DrawSolidMesh = _useCameraPlane ? manipulatorDrawingToolkit.FullTorus : manipulatorDrawingToolkit.HalfTorus;
			}
		}

		public void SetFullArc()
		{
			DrawingData.DrawSolidMesh = manipulatorDrawingToolkit.FullTorus;
		}

		protected override void RepositionHandle()
		{
			if (AnimationCurrents != null && AnimationCurrents.CurrentCamera != null)
			{
				Float3 cameraViewDirection;

				if (AnimationCurrents.CurrentCamera.CameraType != CameraTypes.Ortho)
				{
					// For a perspective camera the view direction runs from the handle to the
					// camera position; orthographic cameras use the shared view direction instead.
					cameraViewDirection = (AnimationCurrents.CurrentCamera.GetWorldMatrix().d - Position.d).Normalize();
				}
				else
				{
					cameraViewDirection = GetCameraViewDirection().Normalize();
				}

				Float3 yAxis = CurrentRotationalAxis;
				// The frame keeps the rotation axis as Y and takes Z from its cross product with
				// the view direction; X completes the frame.
				Float3 zAxis = Float3.Cross(yAxis, cameraViewDirection).Normalize();
				// When the axis is parallel to the view direction the cross product has zero
				// length, so the camera's A axis is used for Z instead.
				if (zAxis.Magnitude() == 0.0f)
					zAxis = AnimationCurrents.CurrentCamera.Position.A;

				Float3 xAxis = Float3.Cross(zAxis, yAxis);

				var torusMatrix = new Matrix34(zAxis, yAxis, xAxis, Position.D);

				Float3 camCenterScale;
				Float3 axisCenterScale;
				Float3 c2;
				Matrix34.Decompose(DrawingData.Matrix, out camCenterScale, out axisCenterScale, out c2);

				Float3 axCenterScale;
				Float3 trX;
				Float3 z1;
				Matrix34.Decompose(torusMatrix, out axCenterScale, out trX, out z1);

				// Takes the first and third decomposed parts from the new frame and keeps the
				// second part of the existing drawing matrix.
				Matrix34 mtx = Matrix34.Compose(axCenterScale, axisCenterScale, z1);

				DrawingData.Matrix = mtx;
			}
		}

		protected override void RecolorHandle()
		{
			// Equality is exact, so an axis only slightly off a principal axis falls to the white
			// colours.
			if (RelativeRotationalAxis == Float3.XAxis || RelativeRotationalAxis == Float3.NegXAxis)
			{
				// Selected drives the outline mesh colour and MouseOver the solid mesh colour,
				// independently.
				DrawingData.DrawMeshColor = Selected ? manipulatorDrawingToolkit.XManipColorOutline : manipulatorDrawingToolkit.XManipColor;
				DrawingData.DrawSolidMeshColor = MouseOver ? manipulatorDrawingToolkit.XManipColorOutline : manipulatorDrawingToolkit.XManipColor;
			}
			else if (RelativeRotationalAxis == Float3.YAxis || RelativeRotationalAxis == Float3.NegYAxis)
			{
				DrawingData.DrawMeshColor = Selected ? manipulatorDrawingToolkit.YManipColorOutline : manipulatorDrawingToolkit.YManipColor;
				DrawingData.DrawSolidMeshColor = MouseOver ? manipulatorDrawingToolkit.YManipColorOutline : manipulatorDrawingToolkit.YManipColor;
			}
			else if (RelativeRotationalAxis == Float3.ZAxis || RelativeRotationalAxis == Float3.NegZAxis)
			{
				DrawingData.DrawMeshColor = Selected ? manipulatorDrawingToolkit.ZManipColorOutline : manipulatorDrawingToolkit.ZManipColor;
				DrawingData.DrawSolidMeshColor = MouseOver ? manipulatorDrawingToolkit.ZManipColorOutline : manipulatorDrawingToolkit.ZManipColor;
			}
			else
			{
				DrawingData.DrawMeshColor = Selected ? manipulatorDrawingToolkit.BrightWhiteColor : manipulatorDrawingToolkit.DullWhiteColor;
				DrawingData.DrawSolidMeshColor = MouseOver ? manipulatorDrawingToolkit.BrightWhiteColor : manipulatorDrawingToolkit.DullWhiteColor;
			}

			// The disabled colour overrides whatever the axis branch set.
			if (!Enabled)
			{
				DrawingData.DrawMeshColor = _disabledColor;
				DrawingData.DrawSolidMeshColor = _disabledColor;
			}
		}

		protected override void OnPicked(IDrawControl drawControl, Point mousePos)
		{
			downPoint = mousePos;
			lastPoint = downPoint;

			Frustum frustum = CameraHelpers.GenerateFrustum(AnimationCurrents.CurrentCamera, drawControl.PixelBounds.Size);
			Point drawMousePos = ScreenHelpers.ScreenSpaceToDeviceSpace(downPoint, drawControl.PixelBounds).ToPoint();
			Ray mouseRay = frustum.CalculateRay(drawMousePos.ToFloat2());

			// The ray is cut against the plane through the handle centre perpendicular to the
			// rotation axis.
			Plane torusPlane = Plane.FromNormalAndPoint(CurrentRotationalAxis.Normalize(), Position.d);

			Float3 intPoint = Float3.Origin;
			torusPlane.CalcRayIntersection(mouseRay, out intPoint);

			var testMtx = Matrix34.Translation(Position.d);
			testMtx.b = CurrentRotationalAxis.Normalize();
			// The direction to the hit point has its component along the axis removed, so c lies
			// in the ring's plane; it is not renormalized afterwards.
			testMtx.c = (intPoint - Position.d).Normalize();
			testMtx.c = testMtx.c - testMtx.b * Float3.Dot(testMtx.b, testMtx.c);

			testMtx.a = Float3.Cross(testMtx.c, testMtx.b);
			testMtx.a = testMtx.a.Normalize();

			const float testSize = 0.6f;

			// Two points at ±0.6 along the tangent a, offset 0.6 along c, straddle the clicked
			// spot on the ring; their projection gives the on-screen tangent direction.
			Float3 leftPoint = testMtx.Transform(new Float3(-testSize, 0.0f, testSize));
			Float3 rightPoint = testMtx.Transform(new Float3(testSize, 0.0f, testSize));

			Float3 pointA = frustum.Project(leftPoint);
			Float3 pointB = frustum.Project(rightPoint);

			// X and Y differences are taken in opposite orders; the result is a unit vector, so
			// only drag direction and length matter later.
			screenMotionAxis = new Float2(pointA.X - pointB.X, pointB.Y - pointA.Y).Normalize();
			// Totals restart at every pick, so snapping is relative to the orientation at pick
			// time.
			rotated = 0.0f;
			reportedRotated = 0.0f;

			var ptOrigin = frustum.Project(Position.d);

			Float2 scrnOrigin = ScreenHelpers.DeviceSpaceToScreenSpace(ptOrigin, drawControl.Bounds);
			// Sits 10% of the control's pixel width and height right of and below the projected
			// handle centre.
			cornerPoint = new Point((int)(scrnOrigin.X + (drawControl.PixelWidth * 0.1f)), (int)(scrnOrigin.Y + (drawControl.PixelHeight * 0.1f)));
		}

		public override void OnMouseMove(IDrawControl drawControl, MouseEventArgs eventArgs)
		{
			Point mousePos = DetermineMousePos(drawControl);

			if (mousePos == lastPoint) return;

			Vector mouseDelta = mousePos - lastPoint;

			// Signed drag length along the ring's screen tangent; drags perpendicular to it give
			// zero.
			float dotP = Float2.Dot(screenMotionAxis, mouseDelta.ToFloat2());

			// 0.002π radians per pixel: a 100-pixel drag along the tangent turns 0.2π, or 36
			// degrees.
			float radsRotated = dotP * 0.002f * (float)Math.PI;

			// Returning before updating lastPoint lets small or perpendicular moves add up until
			// they produce rotation.
			if (radsRotated == 0.0f) return;

			DoRotationBy(radsRotated);

			lastPoint = mousePos;
		}

		private void DoRotationBy(float rotation)
		{
			rotated += rotation;

			float snappingStep = rotated;

			if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
			{
				snappingStep = rotated.SnapToRepeating(15.0f * MathConstants.Pi / 180.0f, 7.5f * MathConstants.Pi / 180.0f);
			}


			// Applies only the difference: if the snapped total moves from 15 to 30 degrees, 15
			// degrees is applied, and further moves that stay on 30 apply 0.
			float toRotate = snappingStep - reportedRotated;

			reportedRotated += toRotate;

			// rotateByAbsoluteAxis picks CurrentRotationalAxis, which may be transformed by
			// Position, over the untransformed relative axis.
			if (rotateByAbsoluteAxis)
			{
				ChangePositionBy(Matrix34.Rotation(toRotate, CurrentRotationalAxis));
			}
			else
			{
				ChangePositionBy(Matrix34.Rotation(toRotate, RelativeRotationalAxis));
			}
		}

		public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext, ObjectManipulator owner)
		{
			// Rebuilt every draw so the ring follows camera moves made without any handle property
			// changing.
			RepositionHandle();

			base.OnDraw(pass, deviceAdapterContext, owner);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only records disposal; no resources are released here.
			if (!_disposedValue)
			{
				_disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
