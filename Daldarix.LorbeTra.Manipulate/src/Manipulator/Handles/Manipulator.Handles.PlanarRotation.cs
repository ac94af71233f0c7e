/*
 * Draws and labels a rotation handle for spinning the selection about one axis; the rotation
 * itself comes from the generic base class. When the handle is picked, OnPicked builds a frame at
 * the handle center from the clicked point, places a tangent marker there, and projects it to the
 * screen to get the direction the mouse must move to rotate. While the handle is selected, the
 * main pass draws the marker and a yellow text overlay. The overlay shows the Euler angles of a
 * single edited object, an aim or incline angle for cameras and lights, or the accumulated
 * rotation when several objects are edited.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Base.Maths;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Lights;
using Matrix34 = Daldarix.Common.Base.Types.Matrix34;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Currents;
using System;
using System.Windows.Media;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces;
using Daldarix.Common.DataModel.Manage;

namespace Daldarix.LorbeTra.Manipulate.Manipulator.Handles
{
	public class PlanarRotationManipulatorHandle : PlanarRotationManipulatorHandle<ManipulatorHandleDrawingData>
	{
		/// <summary>
		/// Marker showing the tangent of the rotation at the picked point; its matrix is set in
		/// OnPicked, and it is disposed with the handle.
		/// </summary>
		protected ManipulatorHandleDrawingData tangentDrawingData = null;

		public PlanarRotationManipulatorHandle(IDocumentBaseContext documentContext, IManipulatorDrawingToolkit manipulatorDrawingToolkit, IUserSettings userSettings)
			: base(documentContext, manipulatorDrawingToolkit, userSettings)
		{
			this._documentContext = documentContext;
			// The drawing data is built with this handle as its constructor argument; it keeps a
			// constant size on screen.
			this.tangentDrawingData = ((Activator.CreateInstance(typeof(ManipulatorHandleDrawingData), new object[]{ this })) as ManipulatorHandleDrawingData);

			this.tangentDrawingData.DrawSolidMesh = null;
			this.tangentDrawingData.UseConstantScreenSize = true;
		}

		private readonly IDocumentBaseContext _documentContext;

		protected void DrawText(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext, ObjectManipulator owner)
		{
			// The NaN text is what appears when neither branch below replaces it.
			string str = float.NaN.ToString("n3", CultureInfo.InvariantCulture);

			// Count <= 1 lets a lone edited object (or none) show its own angles; several objects
			// fall back to the accumulated rotation.
			if ((owner != null) && (owner.EdittingData.Count <= 1))
			{
				Float3 scale, rotationEulerDegrees, translation;
				// The out values come back in the order scale, translation, rotation; the angles
				// are then converted from radians to degrees for display.
				Matrix34.Decompose(owner.GetEdittableCenterTransform(), out scale, out translation, out rotationEulerDegrees);
				float val = ManipulatorHandle.GetAxisValue(rotationEulerDegrees, relativeRotationalAxis);

				var degVal = MathHelpers.RadiansToDegrees(val);

				// hacky...
				rotationEulerDegrees.X = MathHelpers.RadiansToDegrees(rotationEulerDegrees.X);
				rotationEulerDegrees.Y = MathHelpers.RadiansToDegrees(rotationEulerDegrees.Y);
				rotationEulerDegrees.Z = MathHelpers.RadiansToDegrees(rotationEulerDegrees.Z);

				str = rotationEulerDegrees.ToString();

				IBaseDataModel mod = owner.GetFirstEditingDataDataModel();

				if (mod is IAimableDataModel)
				{
					// Aimable models show the axis angle with its sign flipped, as one number
					// rather than a vector.
					degVal *= -1;

					str = degVal.ToString("n3", CultureInfo.InvariantCulture);
					// For an axis that is not along X, Y or Z, cameras and lights show their
					// incline angle, rebuilt from the first edited model.
					if (!Float3.IsAlongXYZ(RelativeRotationalAxis))
					{
						if (mod is ICameraDataModel)
						{
							str = MathHelpers.RadiansToDegrees(this.GetCameraManipulationData(owner).Incline).ToString("n3", CultureInfo.InvariantCulture);
						}
						else if (mod is ILightDataModel)
						{
							str = MathHelpers.RadiansToDegrees(this.GetLightManipulationData(owner).Incline).ToString("n3", CultureInfo.InvariantCulture);
						}
					}
				}
				else if (mod is IDecalDataModel)
				{
					// Decals are labeled from the handle's own Position instead of the edited
					// center transform.
					Matrix34.Decompose(this.Position, out scale, out translation, out rotationEulerDegrees);

					// hacky...
					rotationEulerDegrees.X = MathHelpers.RadiansToDegrees(rotationEulerDegrees.X);
					rotationEulerDegrees.Y = MathHelpers.RadiansToDegrees(rotationEulerDegrees.Y);
					rotationEulerDegrees.Z = MathHelpers.RadiansToDegrees(rotationEulerDegrees.Z);

					str = rotationEulerDegrees.ToString();
				}

			}
			else
			{
				str = this.reportedRotated.ToString("n3", CultureInfo.InvariantCulture);
			}

			// The text goes to the first view context found under the document context.
			IViewBaseContext ctx = (IViewBaseContext)_documentContext.FindAllDescendentsInclusive<IViewBaseContext>().FirstOrDefault();
			TextOverlayHelper_Manipulator.SetText(str, this.cornerPoint, this.cornerPointIsLeft, this.manipulatorDrawingToolkit.BrightYellowColor.ToColor4(), ctx);
		}

		public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext, ObjectManipulator owner)
		{
			// Recoloring first lets the tangent marker take this frame's mesh color before
			// anything is drawn.
			this.RecolorHandle();

			base.OnDraw(pass, deviceAdapterContext, owner);
			// The marker and text appear only while the handle is held and only in pass type 0.
			if (this.Selected && (pass.DrawingPassType == 0))
			{
				if (this.tangentDrawingData != null)
				{
					this.tangentDrawingData.Draw(pass);
				}
				this.DrawText(pass, deviceAdapterContext, owner);

			}
		}

		/// <summary>
		/// The tangent marker is released only on an explicit dispose; _disposedValue makes
		/// repeated calls do nothing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					if (tangentDrawingData != null)
					{
						tangentDrawingData.Dispose();
					}
				}

				_disposedValue = true;
			}
		}

		protected override void RecolorHandle()
		{
			base.RecolorHandle();

			if (tangentDrawingData != null)
			{
				// The marker copies the handle's current mesh color, including any hover or
				// disabled tint.
				tangentDrawingData.DrawSolidMeshColor = DrawingData.DrawMeshColor;
			}
		}

		protected override void OnPicked(IDrawControl drawControl, Point mousePos)
		{
			// The press point starts both the drag origin and the last-seen point, so the first
			// move is measured from the click.
			this.downPoint = mousePos;
			this.lastPoint = this.downPoint;
			Frustum frustum = ((IWriteableCurrents)this.AnimationCurrents).CurrentCamera.GenerateFrustum(drawControl.PixelBounds.Size);
			Point deviceSpace = ScreenHelpers.ScreenSpaceToDeviceSpace(this.downPoint, drawControl.PixelBounds).ToPoint();
			Ray ray = frustum.CalculateRay(deviceSpace.ToFloat2());
			// The mouse ray hits the plane through the handle center whose normal is the rotation
			// axis.
			Plane plane = Plane.FromNormalAndPoint(this.CurrentRotationalAxis.Normalize(), this.Position.D);
			Float3 hitPt = Float3.Origin;
			plane.CalcRayIntersection(ray, out hitPt);

			// Frame axes: B is the rotation axis, C points from the center toward the hit point
			// with any component along B removed, and A = C × B is the tangent at that point.
			Matrix34 ball = Matrix34.Translation(this.Position.D);
			(ball.B) = this.CurrentRotationalAxis.Normalize();
			(ball.C) = (hitPt - this.Position.D).Normalize();

			(ball.C) = (ball.C) - (ball.B) * Float3.Dot(ball.B, ball.C);
			(ball.A) = (Float3.Cross(ball.C, ball.B)).Normalize();

			if (this.tangentDrawingData != null)
			{
				this.tangentDrawingData.Matrix = ball;
			}

			// The two points lie 0.6 units to either side along the tangent A and 0.6 units out
			// along C, so they sit near the picked spot.
			Float3 p1 = ball.Transform(new Float3(-0.6f, 0.0f, 0.6f));
			Float3 p2 = ball.Transform(new Float3(0.6f, 0.0f, 0.6f));

			Float3 p3 = frustum.Project(p1);
			Float3 p4 = frustum.Project(p2);

			// The projected tangent, with Y flipped to screen direction, becomes the unit screen
			// axis that mouse motion is measured along.
			this.screenMotionAxis = new Float2((p3.X - p4.X), (p4.Y - p3.Y)).Normalize();

			// Each drag starts from zero rotation.
			this.rotated = 0f;
			this.reportedRotated = 0f;

			(this.cornerPoint, this.cornerPointIsLeft) = this.DetermineTextPosition(drawControl);
		}

		public override void OnMouseMove(IDrawControl drawControl, MouseEventArgs eventArgs)
		{
			// The base class applies the rotation; the text corner is then recomputed so the label
			// follows the mouse.
			base.OnMouseMove(drawControl, eventArgs);

			(this.cornerPoint, this.cornerPointIsLeft) = this.DetermineTextPosition(drawControl);
		}

		private CameraManipulationData GetCameraManipulationData(ObjectManipulator owner)
		{
			// A new snapshot is built from the first edited model on every call, so it shows the
			// current incline.
			CameraManipulationData cameraManipulationData = new CameraManipulationData();
			cameraManipulationData.FromCameraData(owner.GetFirstEditingDataDataModel() as CameraDataModel);
			return cameraManipulationData;
		}

		private LightManipulationData GetLightManipulationData(ObjectManipulator owner)
		{
			LightManipulationData lightManipulationData = new LightManipulationData();
			lightManipulationData.FromLightData(owner.GetFirstEditingDataDataModel() as LightDataModel);
			return lightManipulationData;
		}
	}
}
