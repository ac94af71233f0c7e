/*
 * Drags a scale handle that stretches the edited object along one axis. OnPicked resets the
 * running scale to 1 and places the readout text. Each OnMouseMove projects the handle axis onto
 * the screen and snaps the cursor onto that projected line. It then casts a world ray through the
 * snapped point and compares where this ray and the previous one meet the axis line, which gives a
 * ratio for this move. DoScaleBy multiplies that ratio into the running scale, applies Shift
 * snapping and a near-zero guard, and sends only the incremental per-axis scale through
 * ChangePositionBy. OnDraw shows a scale readout while the handle is selected.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Microsoft.Practices.ObjectBuilder;

using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;

using Daldarix.ObjectPanarchy.Panarchy;

using Daldarix.Presentation.BasicControls.Helpers;

using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;

using IUserSettings = Daldarix.Common.Interfaces.System.IUserSettings;

namespace Daldarix.LorbeTra.Manipulate.Manipulator.Handles
{
    public class AxialScaleManipulatorHandle : ManipulatorHandle<ManipulatorHandleDrawingData>
    {
        private readonly IDocumentBaseContext _documentContext;
        private readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;

        /// <summary>
        /// Cursor pixel at pick time; lastPoint starts equal to it, so a move event that stays on
        /// that pixel is ignored.
        /// </summary>
        private Point downPoint;
        /// <summary>
        /// Last pixel handled by OnMouseMove; an event at the same pixel returns early without
        /// rescaling.
        /// </summary>
        private Point lastPoint;
        /// <summary>
        /// World ray cast on the previous handled move; null right after a pick, so the first move
        /// only records a ray and applies no scale.
        /// </summary>
        private Ray lastRay;
        /// <summary>
        /// Running product of per-move ratios since the pick, kept before snapping and the
        /// near-zero guard.
        /// </summary>
        private float scale;
        /// <summary>
        /// Scale actually applied since the pick; DoScaleBy takes each increment against this, and
        /// it is the readout when several items are edited.
        /// </summary>
        private float reportedScale;
        /// <summary>
        /// Readout anchor and side; OnPicked sets a 15-pixel offset, and each handled move replaces
        /// it with DetermineTextPosition's result.
        /// </summary>
        private Point textPt;
        private bool textIsLeft;

        /// <summary>
        /// In absolute mode the stored axis is used as is; otherwise it is rotated by Position's
        /// 3x3 part and renormalized, because that part may also carry scale.
        /// </summary>
        public Float3 TransformAxis
        {
            get
            {
                return UseAbsoluteAxis
                           ? Axis
                           : Position.Transform3x3(_axis).Normalize();
            }
        }

        public Float3 Axis
        {
            get
            {
                return _axis;
            }
            set
            {
                // Normalizing keeps the Atan2 angle in RepositionHandle valid, and lets an input
                // such as (0,2,0) still match the exact Y comparison in RecolorHandle.
                _axis = value.Normalize();
                this.RepositionHandle();
                this.RecolorHandle();
            }
        }

        private Float3 _axis = Float3.YAxis;

        /// <summary>
        /// Per-axis factors last sent by DoScaleBy; components stay 1 on local axes the drag does
        /// not touch.
        /// </summary>
        protected Float3 scaledDiff = Float3.One;

        public AxialScaleManipulatorHandle(IDocumentBaseContext documentContext,
                                           IManipulatorDrawingToolkit manipulatorDrawingToolkit,
                                           IUserSettings userSettings)
            : base(documentContext,
                   userSettings,
                   manipulatorDrawingToolkit,
                   ManipulateModes.Scale)
        {
            _documentContext = documentContext;
            this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
            // The box is the grab target. RecenterMesh is 0.6 along local Y, the direction that
            // RepositionHandle turns onto the axis.
            this.DrawingData.DrawableMesh = manipulatorDrawingToolkit.SolidBox;
            this.DrawingData.DrawLineMesh = manipulatorDrawingToolkit.LineBox;
            this.DrawingData.DrawSolidMesh = manipulatorDrawingToolkit.LineYAxis;
            this.DrawingData.RecenterMesh = new Float3(0, 0.6f, 0);
        }

        #region Public Methods

        /// <summary>
        /// Removes the Y-axis line mesh set in the constructor; neither RepositionHandle nor
        /// RecolorHandle puts it back.
        /// </summary>
        public void HideLine()
        {
            this.DrawingData.DrawSolidMesh = null;
        }


        /// <summary>
        /// Builds a rotation that turns local +Y onto Axis, places it at Position's translation and
        /// keeps the scale that DrawingData.Matrix already had.
        /// </summary>
        protected override void RepositionHandle()
        {
            var v1 = Float3.Origin;
            float angle;
            Float3 cross = Float3.Cross(Float3.YAxis, this.Axis);
            // For unit vectors, |Y x Axis| = sin(angle) and Axis.Y = cos(angle), so Atan2 gives
            // angles up to 180 degrees. The threshold catches near-parallel axes, where the cross
            // product is too small to normalize.
            if (cross.Magnitude2() > 0.0001f)
            {
                // Example: Axis (1,0,0) gives Y x Axis = (0,0,-1), magnitude 1 and Axis.Y 0, so
                // the angle is 90 degrees about -Z.
                angle = (float)Math.Atan2(cross.Magnitude(), this.Axis.Y);
                v1 = cross.Normalize();
            }
            else
            {
                // Parallel case: +Y needs no rotation, while -Y needs a half turn, and X serves as
                // the turn axis because the cross product has no usable direction.
                if (this.Axis.Y > 0)
                {
                    angle = 0;
                }
                else
                {
                    angle = (float)Math.PI;
                    v1 = Float3.XAxis;
                }
            }

            Matrix34 m = Matrix34.Identity;
            if (angle > 0.0f)
            {
                m = Matrix34.Rotation(angle, v1);
            }

            // In local mode the object's orientation is applied after the axis rotation; D is then
            // overwritten so the handle sits exactly at Position's origin.
            if (!this.UseAbsoluteAxis)
            {
                m *= this.Position;
            }
            m.D = this.Position.D;

            Float3 scale;
            Float3 unused1;
            Float3 unused2;

            // pull out the scale from current matrix
            Matrix34.Decompose(this.DrawingData.Matrix, out unused1, out scale, out unused2);

            Float3 trans;
            Float3 unused3;
            Float3 unused4;
            // Decompose's outputs are position, scale and rotation, as in OnDraw, so unused4 is
            // m's rotation; Compose below uses it with the old scale and discards m's own scale.
            Matrix34.Decompose(m, out trans, out unused3, out unused4);

            // now recreate our Matrix using rotation info from the incoming
            //  value, and the scale we already had...
            var newMatrix = Matrix34.Compose(trans, scale, unused4);

            this.DrawingData.Matrix = newMatrix;
        }

        /// <summary>
        /// Picks the X, Y or Z palette when Axis equals a world axis in either sign, and white
        /// otherwise; while hovered the mesh takes the outline color. The comparisons are exact, so
        /// an axis slightly off a world axis gets white.
        /// </summary>
        protected override void RecolorHandle()
        {
            if (this._axis == Float3.XAxis
                || this._axis == Float3.NegXAxis)
            {
                this.DrawingData.DrawMeshColor = this.MouseOver
                    ? this.manipulatorDrawingToolkit.XManipColorOutline
                    : this.manipulatorDrawingToolkit.XManipColor;
                this.DrawingData.DrawLineColor = this.manipulatorDrawingToolkit.XManipColorOutline;
            }
            else if (this._axis == Float3.YAxis
                     || this._axis == Float3.NegYAxis)
            {
                this.DrawingData.DrawMeshColor = this.MouseOver
                    ? this.manipulatorDrawingToolkit.YManipColorOutline
                    : this.manipulatorDrawingToolkit.YManipColor;
                this.DrawingData.DrawLineColor = this.manipulatorDrawingToolkit.YManipColorOutline;
            }
            else if (this._axis == Float3.ZAxis
                     || this._axis == Float3.NegZAxis)
            {
                this.DrawingData.DrawMeshColor = this.MouseOver
                    ? this.manipulatorDrawingToolkit.ZManipColorOutline
                    : this.manipulatorDrawingToolkit.ZManipColor;
                this.DrawingData.DrawLineColor = this.manipulatorDrawingToolkit.ZManipColorOutline;
            }
            else
            {
                this.DrawingData.DrawMeshColor = this.MouseOver
                    ? this.manipulatorDrawingToolkit.BrightWhiteColor
                    : this.manipulatorDrawingToolkit.DullWhiteColor;
                this.DrawingData.DrawLineColor = this.manipulatorDrawingToolkit.BrightWhiteColor;
            }

            // Disabled overrides both colors whatever the axis or hover state.
            if (!base.Enabled)
            {
                this.DrawingData.DrawMeshColor = base._disabledColor;
                this.DrawingData.DrawLineColor = base._disabledColor;
            }

            // we use the same mesh for solid & wireframe passes; so we need to match  line color...
            this.DrawingData.DrawSolidMeshColor = this.DrawingData.DrawLineColor;
        }

        /// <summary>
        /// Starts a drag. Both scale accumulators go back to 1 and lastRay is cleared, so the first
        /// OnMouseMove only captures a reference ray.
        /// </summary>
        protected override void OnPicked(IDrawControl drawControl, Point cursorPos)
        {
            this.downPoint = cursorPos;
            this.lastPoint = this.downPoint;
            this.lastRay = null;
            this.reportedScale = 1;
            this.scale = 1;

            Frustum cameraFrustum = CameraHelpers.GenerateFrustum(this.AnimationCurrents.CurrentCamera, drawControl.PixelBounds.Size);
            Float3 positionInDeviceSpace = cameraFrustum.Project(this.Position.d);
            Float2 positionOnScreen = ScreenHelpers.DeviceSpaceToScreenSpace(positionInDeviceSpace, drawControl.Bounds);

            // Initial readout spot is 15 pixels right of and below the handle origin on screen,
            // until the first handled move moves it.
            this.textPt = new Point((int)positionOnScreen.X + 15, (int)positionOnScreen.Y + 15);
        }

        public override void OnMouseMove(IDrawControl drawControl, MouseEventArgs eventArgs)
        {
            Point newPoint = this.DetermineMousePos(drawControl);
            if (newPoint == this.lastPoint)
            {
                return;
            }

            ICameraDataModel cam = this.AnimationCurrents.CurrentCamera;
            Frustum frustum = CameraHelpers.GenerateFrustum(cam, drawControl.PixelBounds.Size);

            // The origin and a point one unit along the axis are projected, so their device-space
            // difference with z dropped gives the on-screen axis direction.
            var abc = new Float2(frustum.Project(this.Position.d));
            var abc2 = new Float2(frustum.Project(this.Position.d + this.TransformAxis));

            var cameraScreenRay = new Ray { Start = new Float3(abc, 0) };
            cameraScreenRay.Direction = new Float3(abc2.X - abc.X,
                                                   abc2.Y - abc.Y,
                                                   0).Normalize();
            Float2 mousePoint = ScreenHelpers.ScreenSpaceToDeviceSpace(newPoint,
                                                                       drawControl.PixelBounds);
            // Snapping the cursor to the nearest point on the projected axis line ignores motion
            // across the axis; the world ray is then cast through the snapped point.
            Float3 v3 = cameraScreenRay.CalcClosestPointUnbounded(new Float3(mousePoint,
                                                                             0));
            Ray castRay = frustum.CalculateRay(new Float2(v3));

            // First handled move after a pick: there is no earlier ray to compare against yet, so
            // it stores the ray and stops. lastPoint is left unchanged.
            if (this.lastRay == null)
            {
                this.lastRay = castRay;
                return;
            }

            // getting a little crazy, but basically the mouse moved along the screen-projected axis...
            //  trace 2 world-space rays along the selection axis from the prior and current mouse positions
            var axisRay = new Ray();
            axisRay.Start = this.Position.d;
            axisRay.Direction = this.TransformAxis;
            this.lastRay.CalcRayIntersection(axisRay, out var lastPoint);
            castRay.CalcRayIntersection(axisRay, out var currPoint);
            // calculate the positional changes along the axis for the current & previous points
            Float3 vDiffT = currPoint - this.Position.d;
            float diffT = vDiffT.Dot(this.TransformAxis);
            Float3 vDiffL = lastPoint - this.Position.d;
            float diffL = vDiffL.Dot(this.TransformAxis);
            // divide one by the other to get how much we should change by
            float ratio = diffT / diffL;

            // coupe the mouse pos with the scale
            float factor = ratio;

            // remeber our prev cast ray for next time...
            this.lastRay = castRay;

            this.DoScaleBy(factor);

            // The readout side is recomputed each move so the text follows the handle across the
            // screen center.
            ValueTuple<Point, bool> textPosition = this.DetermineTextPosition(drawControl);
            textPt = textPosition.Item1;
            textIsLeft = textPosition.Item2;

            this.lastPoint = newPoint;
        }

        /// <summary>
        /// Multiplies the step into the running scale, then forms the target: when Shift is held it
        /// is passed through SnapToRepeating with 0.25 arguments, and a target within 0.01 of zero
        /// is replaced by the previous reported scale. Only the change from reportedScale is sent.
        /// </summary>
        private void DoScaleBy(float scale)
        {
            float previousScale = this.reportedScale;

            this.scale *= scale;
            float newScale = this.scale;
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                newScale = MathHelpers.SnapToRepeating(newScale, 0.25f, 0.25f);
            }

            float validatedScale = newScale;
            if (Math.Abs(validatedScale) < 0.01f)
            {
                validatedScale = previousScale;
            }

            // Increment against what was actually applied. Example: reportedScale 1.2 and target
            // 1.5 give appliedScale 1.25, and reportedScale becomes 1.5.
            float appliedScale = validatedScale / this.reportedScale;
            this.reportedScale *= appliedScale;

            // notice that when we do the actual geometry scale, we only want to scale
            //  in the direction of our scale axis... so we have to remove the scale that has
            //  already been applied in that direction...
            Matrix34 rotationScale = new Matrix34(this.Position.A, this.Position.B, this.Position.C, Float3.Origin);
            // The inverse of Position's rotation and scale part maps the world axis into the
            // object's local frame. Absolute components make a negative axis scale the same local
            // axis.
            Matrix34 inverseT = rotationScale.Invert();
            Float3 axis = inverseT.Transform(this.TransformAxis).Normalize();
            axis = new Float3(Math.Abs(axis.X), Math.Abs(axis.Y), Math.Abs(axis.Z));
            // Each component becomes 1 + |axis| times (applied - 1). Example: local axis (0,1,0)
            // and applied 1.25 give (1, 1.25, 1).
            this.scaledDiff = (axis) * (appliedScale - 1) + new Float3(1f, 1f, 1f);

            var diff = Matrix34.Scale(this.scaledDiff);

            // The generic base repositions the handle, then raises ManipulatorPositionChanged with
            // this incremental matrix.
            this.ChangePositionBy(diff);
        }

        public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext, ObjectManipulator owner)
        {
            base.OnDraw(pass, deviceAdapterContext, owner);

            // The readout is drawn only for a selected handle and only in the world pass.
            if (this.Selected && 
                pass.DrawingPassType == DrawingPassTypes.World)
            {
                string textString = float.NaN.ToString("n3", CultureInfo.InvariantCulture);


                // With at most one edited item, the text shows the item's own size: decal width
                // and height, or otherwise the scale part of the editable center transform. With
                // several items it shows the accumulated drag scale to three decimals.
                if (owner != null && owner.EdittingData.Count <= 1)
                {
                    var currDataModel = owner.GetFirstEditingDataDataModel();

                    if (currDataModel is IDecalDataModel)
                    {
                        float width = (float)(owner.EdittingData[0] as IDecalDataModel).DetermineDecalWidth(this.CurrentViewContext);
                        float height = (float)(owner.EdittingData[0] as IDecalDataModel).DetermineDecalHeight(this.CurrentViewContext);

                        Float2 f2 = new Float2() { X = width, Y = height };
                        textString = f2.ToString();
                    }
                    else if (currDataModel is IInventoryPartDataModel)
                    {
                        Matrix34 matrix = owner.GetEdittableCenterTransform();

                        Matrix34.Decompose(matrix, out var pos, out var scale, out var rot);
                        textString = scale.ToString();
                    }
                    else
                    {
                        Matrix34 matrix = owner.GetEdittableCenterTransform();

                        Matrix34.Decompose(matrix, out var pos, out var scale, out var rot);
                        textString = scale.ToString();
                    }
                }
                else
                {
                    textString = this.reportedScale.ToString("n3", CultureInfo.InvariantCulture);
                }

                // The overlay goes to the first view context found under the document context.
                var viewContext = this._documentContext.FindAllDescendentsInclusive<IViewBaseContext>().FirstOrDefault();

                TextOverlayHelper_Manipulator.SetText(textString,
                                                      textPt,
                                                      textIsLeft,
                                                      manipulatorDrawingToolkit.BrightYellowColor.ToColor4(),
                                                      viewContext);
            }
        }

        #endregion
    }
}
