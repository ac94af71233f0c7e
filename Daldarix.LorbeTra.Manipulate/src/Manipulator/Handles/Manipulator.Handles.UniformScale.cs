/*
 * Draws a yellow box handle that scales the selection uniformly as the mouse is dragged. OnPicked
 * resets the running scale to 1. Each OnMouseMove turns the mouse step into a clamped factor, and
 * DoScaleBy combines it into a cumulative scale, applies optional Shift snapping and a near-zero
 * guard, and passes only the change since the last applied value to ChangePositionBy. While the
 * handle is selected, the main draw pass shows the size of a single edited object (width and
 * height for a decal) or the cumulative scale factor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Drawing;
using System.Globalization;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Base.Maths;
using Matrix34 = Daldarix.Common.Base.Types.Matrix34;

namespace Daldarix.LorbeTra.Manipulate.Manipulator.Handles
{
	public class UniformScaleManipulatorHandle : ManipulatorHandle<ManipulatorHandleDrawingData>
	{
		public UniformScaleManipulatorHandle(IDocumentBaseContext documentContext, IManipulatorDrawingToolkit manipulatorDrawingToolkit, IUserSettings userSettings)
			: base(documentContext, userSettings, manipulatorDrawingToolkit, ManipulateModes.Scale)
		{
			this._documentContext = documentContext;
			this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
			this.DrawingData.DrawableMesh = manipulatorDrawingToolkit.SolidBox;
			this.DrawingData.DrawLineMesh = manipulatorDrawingToolkit.LineBox;
			this.DrawingData.DrawLineColor = manipulatorDrawingToolkit.YellowManipColorOutline;
			this.DrawingData.DrawMeshColor = manipulatorDrawingToolkit.YellowManipColor;
			// A tiny Y offset is set as the mesh recenter value.
			this.DrawingData.RecenterMesh = new Float3(0.0f, 0.00001f, 0.0f);
		}

		private readonly IDocumentBaseContext _documentContext;

		protected override void RepositionHandle()
		{
			Matrix34 edittablePosition = Matrix34.Identity;
			// With absolute axes the box keeps only the handle's translation, so it stays aligned
			// with the world; otherwise it follows the full handle orientation.
			if (this.UseAbsoluteAxis)
			{
				edittablePosition.D = this.Position.D;
			}
			else
			{
				edittablePosition = this.Position;
			}

			this.DrawingData.Matrix = edittablePosition;
		}

		protected override void RecolorHandle()
		{
			// On hover the fill uses the outline color; when disabled, the disabled color
			// overrides both fill and outline.
			this.DrawingData.DrawMeshColor = this.MouseOver ? this.manipulatorDrawingToolkit.YellowManipColorOutline : this.manipulatorDrawingToolkit.YellowManipColor;
			this.DrawingData.DrawLineColor = this.manipulatorDrawingToolkit.YellowManipColorOutline;
			if (!this.Enabled)
			{
				this.DrawingData.DrawMeshColor = this._disabledColor;
				this.DrawingData.DrawLineColor = this._disabledColor;
			}
		}

		protected override void OnPicked(IDrawControl drawControl, Point mousePos)
		{
			this.downPoint = mousePos;
			this.lastPoint = this.downPoint;
			// Both scales start at 1 so the first DoScaleBy measures its change from the unscaled
			// state.
			this.reportedScale = 1f;
			this.scale = 1f;
			(this.textPt, this.textIsLeft) = this.DetermineTextPosition(drawControl);
		}

		public override void OnMouseMove(IDrawControl drawControl, System.Windows.Input.MouseEventArgs eventArgs)
		{
			Point point = this.DetermineMousePos(drawControl);
			if (point == this.lastPoint)
				return;

			// Moving right or up grows the scale. For example, 10 px right and 5 px up gives (10 −
			// (−5)) × 0.002π ≈ 0.094, a factor of about 1.094.
			float xTimer = ((float)((point.X - this.lastPoint.X) - ((point.Y - this.lastPoint.Y)))) * 0.002f * (float)Math.PI;

			// Equal X and Y steps cancel; the method returns without advancing lastPoint, so the
			// next step is measured from the older point.
			if (Math.Abs(xTimer) < float.Epsilon) return;
			// The step is clamped to ±0.5, keeping each factor within 0.5 to 1.5.
			if (xTimer < -0.5f) xTimer = -0.5f;
			if (xTimer > 0.5f) xTimer = 0.5f;
			this.DoScaleBy(xTimer + 1f);

			(this.textPt, this.textIsLeft) = this.DetermineTextPosition(drawControl);

			this.lastPoint = point;
		}

		private void DoScaleBy(float scale)
		{

			float iscale = this.reportedScale;
			// scale holds the raw product of all factors, so small moves still add up while
			// snapping or the zero guard hold back what is shown.
			this.scale *= scale;

			float s = this.scale;

			if ((((ModifierKeys.Shift)
				& System.Windows.Input.Keyboard.Modifiers)) != 0)
			{
				s = MathHelpers.SnapToRepeating(s, 0.25f, 0.25f);
			}

			// A total near zero would collapse the selection, so the scale already applied is
			// kept instead.
			if(Math.Abs(s) < 0.01f)
			{
				s = iscale;
			}

			// Only the ratio to the scale already applied is sent. For example, with reportedScale
			// 1.2 and s 1.32, the delta is 1.1 and reportedScale becomes 1.32.
			float reportedDelta = s / this.reportedScale;

			this.reportedScale *= reportedDelta;
			this.ChangePositionBy(Matrix34.Scale(reportedDelta));
		}


		public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext, ObjectManipulator owner)
		{
			base.OnDraw(pass, deviceAdapterContext, owner);
			if (this.Selected && (pass.DrawingPassType == 0))
			{
				string str = float.NaN.ToString("n3", CultureInfo.InvariantCulture);

				// This indexes EdittingData[0] when the count is exactly 1.
				if ((owner != null) && (owner.EdittingData.Count == 1))
				{
					// A single decal shows its width and height measured in the current view.
					if (owner.EdittingData[0] is DecalDataModel)
					{
						float width = (float)((owner.EdittingData[0] as DecalDataModel).DetermineDecalWidth(this.CurrentViewContext));
						float height = (float)((owner.EdittingData[0] as DecalDataModel).DetermineDecalHeight(this.CurrentViewContext));
						Float2 v2 = new Float2()
						{
							X = width,
							Y = height,
						};

						// in this case its a decal

						str = v2.ToString();
					}
					else
					{
						Float3 scale, rotationEulerDegrees, translation;
						// Other single objects show a value taken from decomposing the edited
						// center transform.
						Matrix34.Decompose(owner.GetEdittableCenterTransform(), out translation, out scale, out rotationEulerDegrees);

						str = scale.ToString();
					}
				}
				else
				{
					// Several objects (or none) show the cumulative factor.
					str = this.reportedScale.ToString("n3", CultureInfo.InvariantCulture);
				}

				IViewBaseContext ctx =
					(IViewBaseContext)_documentContext.FindAllDescendentsInclusive<IViewBaseContext>().FirstOrDefault();
				TextOverlayHelper_Manipulator.SetText(str,
					this.textPt, this.textIsLeft,
					manipulatorDrawingToolkit.BrightYellowColor.ToColor4(),
					ctx);
			}
		}

		/// <summary>
		/// downPoint is the press position; lastPoint is the reference for the next mouse step.
		/// </summary>
		private System.Windows.Point downPoint, lastPoint;
		/// <summary>
		/// scale is the raw cumulative factor; reportedScale is the factor actually applied to the
		/// selection.
		/// </summary>
		private float scale, reportedScale;
		private readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;
		/// <summary>
		/// Screen position of the text overlay and which side of the handle it sits on, refreshed
		/// on pick and on each move.
		/// </summary>
		private Point textPt;
		private bool textIsLeft;
	}
}
