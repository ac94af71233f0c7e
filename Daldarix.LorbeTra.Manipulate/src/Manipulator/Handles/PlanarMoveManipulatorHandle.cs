/*
 * A drag handle that moves edited objects within a plane, drawn as a small square or, in
 * camera-plane mode, as a small centred mesh. On each mouse move it casts rays through the
 * previous and current cursor positions, intersects both with a plane through the handle's
 * position, and works from the world-space difference. In the normal mode that difference is
 * projected onto two in-plane axes and accumulated in plane coordinates, optionally snapped while
 * Shift is held, and only the part not yet applied is turned back into a world translation for
 * ChangePositionBy. In camera-plane mode the world difference is passed on directly. OnPicked must
 * run before a drag, because it resets the accumulators and the cursor anchor that OnMouseMove
 * relies on.
 */
using Daldarix.Common.Base;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Daldarix.LorbeTra.Manipulate.Manipulator.Handles
{
    /// <summary>
    /// A move manipulator that only moves along a specified plane.
    /// </summary>
    public class PlanarMoveManipulatorHandle : ManipulatorHandle<ManipulatorHandleDrawingData>
    {
        /// <summary>
        /// Used only in OnDraw, to find the view context that shows the text overlay.
        /// </summary>
        private readonly IDocumentBaseContext _documentContext;
        private readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;
        private Float3 planeNormal = Float3.YAxis;
        /// <summary>
        /// Raw drag accumulated in plane coordinates since the pick; reportedMovement below is the
        /// part already applied, so snapping never loses sub-step motion.
        /// </summary>
        private Float2 movement = new Float2(0, 0);
        private Float2 reportedMovement = new Float2(0, 0);
        private Point downPoint;
        /// <summary>
        /// Each move is measured from this point, not from downPoint, so every ray pair gives an
        /// incremental delta.
        /// </summary>
        private Point lastPoint;
        private bool useCameraPlane = false;


        /// <summary>
        /// Normal to the plane handle will move along
        /// </summary>
        public Float3 PlaneNormal
        {
            // In camera-plane mode the stored planeNormal is kept but ignored here, so every
            // caller of PlaneNormal follows the camera.
            get { return !useCameraPlane ? planeNormal : GetCameraViewDirection(); }
            set
            {
                // Normalizing lets the exact axis comparisons in RecolorHandle and GetTangentVecs
                // match; a set value of (0,2,0) becomes (0,1,0) and gets the Y colors.
                planeNormal = value.Normalize();

                RepositionHandle();
                RecolorHandle();
            }
        }

        /// <summary>
        /// Rotational axis for rotation handle or moveable part placement handle.
        /// Normal to the plane handle.
        /// </summary>
        public Float3 CurrentRotationalAxis
        {
            // Unlike PlaneNormal, this reads the stored normal even in camera-plane mode, and the
            // transformed result is not renormalized.
            get { return UseAbsoluteAxis ? planeNormal : Position.Transform3x3(planeNormal); }
        }

        /// <summary>
        /// Plane normal, transformed by the handle position unless absolute axes are used.
        /// </summary>
        public Float3 TransformPlaneNormal
        {
            // Position may scale, so the transformed normal is renormalized before OnMouseMove
            // builds the intersection plane from it.
            get { return (UseAbsoluteAxis ? PlaneNormal : Position.Transform3x3(PlaneNormal).Normalize()); }
        }

        public bool UseCameraPlane
        {
            get { return useCameraPlane; }
            set
            {
                // Skipping an unchanged value avoids resetting the mesh placement; the handle is
                // not repositioned here.
                if (useCameraPlane == value) return;

                useCameraPlane = value;
                if (useCameraPlane)//camera
                {
                    // Camera mode centres a smaller mesh on the handle; the other branch restores
                    // the offset and scale the constructor sets.
                    DrawingData.RecenterMesh = new Float3(0, 0, 0);
                    DrawingData.RescaleMesh = new Float3(0.05f, 0.05f, 0.05f);
                }
                else//normal
                {
                    DrawingData.RecenterMesh = new Float3(0.2f, 0, 0.2f);
                    DrawingData.RescaleMesh = new Float3(0.1f, 0.1f, 0.1f);
                }
            }
        }

        public PlanarMoveManipulatorHandle(IDocumentBaseContext documentContext, IManipulatorDrawingToolkit manipulatorDrawingToolkit, IUserSettings userSettings)
            : base(documentContext, userSettings, manipulatorDrawingToolkit, ManipulateModes.Move)
        {
            _documentContext = documentContext;
            this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
            // The starting offset and scale match the non-camera branch of UseCameraPlane, since
            // the camera plane starts off.
            DrawingData.DrawableMesh = manipulatorDrawingToolkit.UnitPlane;
            DrawingData.DrawLineMesh = manipulatorDrawingToolkit.UnitPlaneOutline;

            DrawingData.RecenterMesh = new Float3(0.2f, 0, 0.2f);
            DrawingData.RescaleMesh = new Float3(0.1f, 0.1f, 0.1f);
        }

        /// <summary>
        /// Once set, RecolorHandle paints this mesh yellow while the handle is enabled.
        /// </summary>
        public void UseSolidSphere()
        {
            DrawingData.DrawSolidMesh = manipulatorDrawingToolkit.SolidSphere;
        }

        protected override void RepositionHandle()
        {
            // Stays at the origin only when no rotation is applied, because the matrix below is
            // built only when angle is positive.
            Float3 step = Float3.Origin;
            float angle;

            // The handle mesh is modelled lying in the Y plane, so it is rotated about Y cross
            // normal to face the normal. The cross product's length is the sine of the angle and
            // the normal's Y component its cosine, so Atan2 covers 0 to 180 degrees; a normal of
            // (0,-0.6,0.8) gets about 127 degrees.
            Float3 straightVec = Float3.Cross(Float3.YAxis, PlaneNormal);

            // A squared length of 0.0001 is a sine below 0.01, about 0.57 degrees; such normals
            // are treated as along Y, and the sign of Y chooses no turn or a half turn about X.
            if (straightVec.Magnitude2() > 0.0001f)
            {
                angle = (float)Math.Atan2(straightVec.Magnitude(), PlaneNormal.Y);
                step = straightVec.Normalize();
            }
            else if (PlaneNormal.Y > 0)
            {
                angle = 0;
            }
            else
            {
                angle = (float)Math.PI;
                step = Float3.XAxis;
            }


            Matrix34 matrix = Matrix34.Identity;

            // Atan2 with a non-negative first argument gives 0 to pi, so this skips only the
            // already-aligned case.
            if (angle > 0)
            {
                matrix = Matrix34.Rotation(-angle, step);
            }

            // With absolute axes only the translation of Position is kept, so the handle ignores
            // the object's rotation and scale.
            if (UseAbsoluteAxis)
            {
                matrix.D = Position.D;
            }
            else
            {
                matrix = matrix * this.Position;
            }


            DrawingData.Matrix = matrix;
        }

        protected override void RecolorHandle()
        {
            // Exact equality: any other normal, including one from the camera, gets white; the
            // normal's sign does not change the color.
            if (PlaneNormal == Float3.XAxis || PlaneNormal == Float3.NegXAxis)
            {
                DrawingData.DrawMeshColor = MouseOver ? manipulatorDrawingToolkit.XManipColorOutline : manipulatorDrawingToolkit.XManipColor;
                DrawingData.DrawLineColor = manipulatorDrawingToolkit.XManipColorOutline;
            }
            else if (PlaneNormal == Float3.YAxis || PlaneNormal == Float3.NegYAxis)
            {
                DrawingData.DrawMeshColor = MouseOver ? manipulatorDrawingToolkit.YManipColorOutline : manipulatorDrawingToolkit.YManipColor;
                DrawingData.DrawLineColor = manipulatorDrawingToolkit.YManipColorOutline;
            }
            else if (PlaneNormal == Float3.ZAxis || PlaneNormal == Float3.NegZAxis)
            {
                DrawingData.DrawMeshColor = MouseOver ? manipulatorDrawingToolkit.ZManipColorOutline : manipulatorDrawingToolkit.ZManipColor;
                DrawingData.DrawLineColor = manipulatorDrawingToolkit.ZManipColorOutline;
            }
            else
            {
                DrawingData.DrawMeshColor = MouseOver ? manipulatorDrawingToolkit.BrightWhiteColor : manipulatorDrawingToolkit.DullWhiteColor;
                DrawingData.DrawLineColor = manipulatorDrawingToolkit.BrightWhiteColor;
            }

            // Present only after UseSolidSphere.
            if (DrawingData.DrawSolidMesh != null)
            {
                DrawingData.DrawSolidMeshColor = Enabled ? manipulatorDrawingToolkit.YellowManipColor : _disabledColor;
            }

            // Runs last so the disabled color overrides every choice made above.
            if (!Enabled)
            {
                DrawingData.DrawMeshColor = _disabledColor;
                DrawingData.DrawLineColor = _disabledColor;
            }
        }

        protected override void OnPicked(IDrawControl drawControl, Point screenPos)
        {
            // Both accumulators restart at zero, so snapping and the displayed offset count from
            // the pick point.
            downPoint = screenPos;
            lastPoint = downPoint;
            reportedMovement = new Float2(0, 0);
            movement = new Float2(0, 0);
            (textPt, textIsLeft) = DetermineTextPosition(drawControl);
        }

        /// <summary>
        /// Overlay anchor, computed on pick and after each move, and read by OnDraw.
        /// </summary>
        Point textPt;
        bool textIsLeft;

        public override void OnMouseMove(IDrawControl drawControl, MouseEventArgs eventArgs)
        {
            Point newScreenPos = DetermineMousePos(drawControl);

            // An unchanged cursor gives identical rays and no motion.
            if (newScreenPos == lastPoint)
            {
                return;
            }

            // Both rays come from the same frustum, so their plane hits differ only by the cursor
            // movement.
            Frustum frustum = CameraHelpers.GenerateFrustum(AnimationCurrents.CurrentCamera, drawControl.PixelBounds.Size);
            Ray oldRay = frustum.CalculateRay(ScreenHelpers.ScreenSpaceToDeviceSpace(lastPoint, drawControl.PixelBounds));
            Ray newRay = frustum.CalculateRay(ScreenHelpers.ScreenSpaceToDeviceSpace(newScreenPos, drawControl.PixelBounds));

            Float3 oldPoint, newPoint;
            Plane p = Plane.FromNormalAndPoint(TransformPlaneNormal, Position.d);

            p.CalcRayIntersection(oldRay, out oldPoint);
            p.CalcRayIntersection(newRay, out newPoint);

            Float3 pointDiff = newPoint - oldPoint;

            // This return comes before lastPoint is updated, so the next move is measured from the
            // older point.
            if (pointDiff == Float3.Origin)
            {
                // If the two points are the same, this drag event is useless
                return;
            }


            if (!useCameraPlane)
            {

                // The component along the normal is dropped; with an absolute Y normal, a world
                // delta of (1,5,2) becomes (1,2).
                Float2 delta = PlaneDeltaFromWorldDelta(pointDiff);

                DoMotion(delta);
            }
            else
            {
                // Camera-plane motion bypasses the accumulators, so Shift snapping does not apply.
                ChangePositionBy(Matrix34.Translation(pointDiff));
            }



            (textPt, textIsLeft) = DetermineTextPosition(drawControl, frustum);
            // Updated only after the move is applied, so each event's delta starts where the last
            // applied one ended.
            lastPoint = newScreenPos;
        }


        private void DoMotion(Float2 toMove)
        {
            movement += toMove;

            Float2 realMovement = movement;
            // Snapping applies to the total since the pick, not to this step, so the object lands
            // on snapped offsets from where the drag started.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 && !useCameraPlane)
            {
                //snap to grid
                realMovement.X = MathHelpers.SnapToRepeating(realMovement.X, 0.5f, 0.5f);
                realMovement.Y = MathHelpers.SnapToRepeating(realMovement.Y, 0.5f, 0.5f);
            }

            // Without snapping, totals of (0.1,0) and then (0.3,0) apply 0.1 and then 0.2; while a
            // snapped total stays put, the difference is zero and nothing moves.
            Float2 changePos = realMovement - reportedMovement;
            reportedMovement += changePos;

            Float3 deltaVec = WorldDeltaFromPlaneDelta(changePos);

            ChangePositionBy(Matrix34.Translation(deltaVec));
        }

        public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext, ObjectManipulator owner)
        {
            // Recoloring on every draw keeps the mouse-over and enabled state current without
            // event hooks.
            RecolorHandle();
            base.OnDraw(pass, deviceAdapterContext, owner);

            if (Selected && pass.DrawingPassType == DrawingPassTypes.World)
            {
                // Shown as NaN when no branch below supplies a value.
                string toDisplay = float.NaN.ToString("n3", CultureInfo.InvariantCulture);
                // With an owner and at most one edited item, an absolute position is shown; with
                // no owner or several items, the drag offset is shown instead.
                if (owner != null && owner.EdittingData.Count <= 1)
                {

                    // For an aimable model with a tagged focal point handle, the aim target's
                    // position is shown instead of the object's.
                    if (owner.GetFirstEditingDataDataModel() is IAimableDataModel && (owner as FocalObjectManipulator)?.CurrentFocalPointHandle.Tag != null)
                    {
                        toDisplay = ((IWorldAimableDataModel)owner.GetFirstEditingDataDataModel() as AimableDataModel).GetAimTargetMatrix().D.ToString();
                    }
                    else if (owner.GetFirstEditingDataDataModel() is IInventoryPartDataModel)
                    {
                        if (owner is TextureCoordinateMappingManipulator)
                        {
                            // Texture mapping uses the decomposed position rather than the raw
                            // translation column.
                            Matrix34.Decompose(owner.GetEdittableCenterTransform(), out Float3 pos, out Float3 rotation, out Float3 scale);
                            toDisplay = pos.ToString();
                        }
                        else
                        {
                            toDisplay = owner.GetEdittableCenterTransform().D.ToString();
                        }
                    }
                    else
                    {
                        toDisplay = owner.GetEdittableCenterTransform().D.ToString();// Useful to see the center.
                    }
                }
                else
                {
                    toDisplay = reportedMovement.ToString();
                }

                // Takes the first view context under the document; the text is drawn in bright
                // yellow at the anchor set during picking or dragging.
                IViewBaseContext viewContext = _documentContext.FindAllDescendentsInclusive<IViewBaseContext>().FirstOrDefault();
                TextOverlayHelper_Manipulator.SetText(toDisplay, textPt, textIsLeft, manipulatorDrawingToolkit.BrightYellowColor.ToColor4(), viewContext);
            }
        }
        /// <summary>
        /// Dot products with the in-plane axes give plane coordinates; WorldDeltaFromPlaneDelta
        /// rebuilds a world vector from them with the same axes.
        /// </summary>
        private Float2 PlaneDeltaFromWorldDelta(Float3 delta)
        {
            GetTangentVecs(out Float3 tan, out Float3 bin);
            Float2 plane = new Float2(Float3.Dot(delta, tan), Float3.Dot(delta, bin));
            return plane;
        }
        private Float3 WorldDeltaFromPlaneDelta(Float2 planeDelta)
        {
            GetTangentVecs(out Float3 tan, out Float3 bin);
            return tan * planeDelta.X + bin * planeDelta.Y;
        }

        private void GetTangentVecs(out Float3 tangentVec, out Float3 binormalVec)
        {
            // Only the positive axes have fixed pairs; negative axes and other normals take the
            // general branch.
            if (PlaneNormal == Float3.YAxis)
            {
                tangentVec = Float3.XAxis;
                binormalVec = Float3.ZAxis;
            }
            else if (PlaneNormal == Float3.ZAxis)
            {
                tangentVec = Float3.XAxis;
                binormalVec = Float3.YAxis;
            }
            else if (PlaneNormal == Float3.XAxis)
            {
                tangentVec = Float3.YAxis;
                binormalVec = Float3.ZAxis;
            }
            else
            {
                Float3 perp = Float3.FindPerpendicular(PlaneNormal).Normalize();
                // Crossing the perpendicular with the normal gives a second in-plane axis at right
                // angles to the first.
                Float3 bin = Float3.Cross(perp, PlaneNormal).Normalize();
                tangentVec = perp;
                binormalVec = bin;
            }
            // These axes follow the same Position transform as TransformPlaneNormal, so projection
            // happens in the plane that was intersected; they are not renormalized.
            if (!UseAbsoluteAxis)
            {
                tangentVec = Position.Transform3x3(tangentVec);
                binormalVec = Position.Transform3x3(binormalVec);
            }
        }

    }
}
