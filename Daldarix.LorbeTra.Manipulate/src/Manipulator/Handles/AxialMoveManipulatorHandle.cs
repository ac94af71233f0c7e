/*
 * Drags the edited object along a single axis. The handle is drawn as an arrow turned to that
 * axis. OnPicked zeroes the drag totals, and each later OnMouseMove measures how far the mouse
 * moved along the axis on a plane that faces the camera. DoMotion adds that distance to a running
 * total and applies Shift step-snapping and Control snap points. It then passes only the change
 * since the last applied value to ChangePositionBy. While the handle is selected, OnDraw shows a
 * value as overlay text and, while Control is held, draws the snap points as spheres.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Interfaces.Draw;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;

namespace Daldarix.LorbeTra.Manipulate.Manipulator.Handles
{
   public class AxialMoveManipulatorHandle : ManipulatorHandle<ManipulatorHandleDrawingData>
   {
      #region Private types
      /// <summary>
      /// A snap target held as a signed offset along TransformAxis, in the same units as movement,
      /// together with the threshold passed with it to MathHelpers.SnapToSingle.
      /// </summary>
      private struct SnapPoint
      {
         public readonly float Value;
         public readonly float Threshold;

         public SnapPoint(float value, float threshold)
         {
            Value = value;
            Threshold = threshold;
         }
      }

      #endregion
      #region Private fields

      private readonly IDocumentBaseContext _documentContext;
      private readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;
      /// <summary>
      /// Kept normalized by the Axis setter and read as a local direction unless UseAbsoluteAxis is
      /// set.
      /// </summary>
      private Float3 axis = Float3.YAxis;

      private Point downPoint;
      private Point lastPoint;
      /// <summary>
      /// Raw sum of the drag distances since OnPicked, before any snapping.
      /// </summary>
      private float movement;
      /// <summary>
      /// The snapped total already sent through ChangePositionBy; DoMotion subtracts it to get the
      /// next delta.
      /// </summary>
      private float reportedMovement;
      private Point textPt;
      private bool textIsLeft;
      /// <summary>
      /// Null means no snap points, so Control-snapping and the snap spheres are both skipped.
      /// </summary>
      private List<SnapPoint> snapPoints;
      /// <summary>
      /// Rebuilt by each RecolorHandle call so the snap spheres follow the handle's current colour.
      /// </summary>
      private ColorMaterial snapMaterial;
      #endregion

      #region Public properties

      public Float3 Axis
      {
         get { return axis; }
         set
         {
            // Normalizing first lets drag distances, found by dot products with the axis, come out
            // in world units. Repositioning and recolouring then keep the drawn arrow in step with
            // the new direction.
            axis = value.Normalize();
            RepositionHandle();
            RecolorHandle();
         }
      }

      public Float3 TransformAxis
      {
         // The 3x3 part of Position rotates the local axis. Normalizing afterwards keeps any scale
         // in Position out of the drag distances.
         get { return UseAbsoluteAxis ? axis : Position.Transform3x3(axis).Normalize(); }
      }

      public override bool Enabled
      {
         get => base.Enabled;
         set
         {
            // Reads the field before the base setter runs, so the line type changes only on a real
            // change of state.
            if (enabled != value)
            {
               base.Enabled = value;
               DrawingData.ProceduralLineType = enabled ? ProceduralLineType.CylinderAndCone : ProceduralLineType.None;
            }
         }
      }

      #endregion

      public AxialMoveManipulatorHandle(IDocumentBaseContext documentContext, IManipulatorDrawingToolkit manipulatorDrawingToolkit,
         IUserSettings userSettings)
         : base(documentContext, userSettings, manipulatorDrawingToolkit,Common.Interfaces.Framework.ManipulateModes.Move)
      {
         _documentContext = documentContext;
         this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
         // The cone is the arrow head and the line is its shaft; HideArrowHead clears only the
         // cone.
         DrawingData.DrawableMesh = manipulatorDrawingToolkit.MoveArrowCone;
         DrawingData.DrawSolidMesh = manipulatorDrawingToolkit.MoveArrowLine;
         DrawingData.GenerateAutomaticLines = true;
         DrawingData.ProceduralLineType = ProceduralLineType.CylinderAndCone;
      }

      public void HideArrowHead()
      {
         DrawingData.DrawableMesh = null;
      }

      public void ClearSnapPoints()
      {
         snapPoints = null;
      }

      public void AddSnapPoint(float pt, float threshold)
      {
         if (snapPoints == null)
         {
            snapPoints = new List<SnapPoint>();
         }

         snapPoints.Add(new SnapPoint(pt, threshold));
      }

      public void AddSnapPoint(Float3 pt, float threshold)
      {
         // Stores the signed distance of a world point along the axis, measured from the handle
         // origin. For example, origin (0,0,0), axis Y and point (3,5,0) give 5.
         AddSnapPoint(TransformAxis.Dot(pt - Position.D), threshold);
      }

      public void AddSnapPlane(Plane plane, float threshold)
      {
         // A ray only meets planes ahead of it, so casting in both directions picks up a plane on
         // either side of the handle. The first hit gives a positive offset and the second a
         // negative one.
         Ray ray = new Ray(Position.D, TransformAxis);
         if (plane.CalcRayIntersection(ray, out var isectPt))
         {
            AddSnapPoint(isectPt, threshold);
         }

         ray = new Ray(Position.D, -TransformAxis);
         if (plane.CalcRayIntersection(ray, out isectPt))
         {
            AddSnapPoint(isectPt, threshold);
         }
      }

      public void AddSnapBox(OrientedBox obb)
      {
         // Every plane of the box shares one threshold: 30% of the box's extent along the axis.
         float threshold = obb.CalculateAxialRadius(TransformAxis) * .3f;
         foreach (Plane p in obb.GetPlanes())
         {
            AddSnapPlane(p, threshold);
         }
      }

      public void AddSnapBoxCenterPlanes(OrientedBox obb)
      {
         float threshold = obb.CalculateAxialRadius(TransformAxis) * .3f;
         foreach (Plane p in obb.GetCenterAxialPlanes())
         {
            AddSnapPlane(p, threshold);
         }
      }

      protected override void RepositionHandle()
      {
         Float3 rot = Float3.Origin;
         float rad;
         // The arrow is rotated from +Y onto TransformAxis about their cross product.
         Float3 cross = Float3.Cross(Float3.YAxis, TransformAxis);
         float dot = Float3.Dot(Float3.YAxis, TransformAxis);
         // A squared cross length at or below .0001 means the sine is at most .01, so the axis
         // counts as parallel to Y. It then gets either no rotation or a half turn about X. For
         // example, TransformAxis X gives a cross of -Z and a dot of 0, so the arrow turns by pi/2
         // about -Z.
         if (cross.Magnitude2() > .0001f)
         {
            rot = cross.Normalize();
            rad = (float)Math.Acos(dot);
         }
         else if (TransformAxis.Y > 0)
         {
            rad = 0;
         }
         else
         {
            rad = (float)Math.PI;
            rot = Float3.XAxis;
         }

         Matrix34 mtx = Matrix34.Identity;
         if (rad > 0)
         {
            mtx = Matrix34.Rotation(rad, rot);
         }

         // Only the translation is taken from Position, placing the arrow at the handle origin.
         mtx.d = Position.d;

         DrawingData.Matrix = mtx;
      }

      protected override void RecolorHandle()
      {
         // Compares the local axis with exact unit vectors, so only an exactly axis-aligned
         // direction (either sign) gets its X, Y or Z colour; any other direction falls through to
         // white.
         if (axis == Float3.XAxis || axis == Float3.NegXAxis)
         {
            DrawingData.DrawMeshColor =
               DrawingData.DrawSolidMeshColor = MouseOver
                  ? manipulatorDrawingToolkit.XManipColorOutline
                  : manipulatorDrawingToolkit.XManipColor;
         }
         else if (axis == Float3.YAxis || axis == Float3.NegYAxis)
         {
            DrawingData.DrawMeshColor =
               DrawingData.DrawSolidMeshColor = MouseOver
                  ? manipulatorDrawingToolkit.YManipColorOutline
                  : manipulatorDrawingToolkit.YManipColor;
         }
         else if (axis == Float3.ZAxis || axis == Float3.NegZAxis)
         {
            DrawingData.DrawMeshColor =
               DrawingData.DrawSolidMeshColor = MouseOver
                  ? manipulatorDrawingToolkit.ZManipColorOutline
                  : manipulatorDrawingToolkit.ZManipColor;
         }
         else // fallback
         {
            DrawingData.DrawMeshColor =
               DrawingData.DrawSolidMeshColor = MouseOver
                  ? manipulatorDrawingToolkit.BrightWhiteColor
                  : manipulatorDrawingToolkit.DullWhiteColor;
         }

         // Disabled overrides whichever axis colour was chosen above.
         if (!Enabled)
         {
            DrawingData.DrawMeshColor =
               DrawingData.DrawSolidMeshColor = _disabledColor;
         }
         
         Color4F snapColor = DrawingData.DrawMeshColor;
         // The snap spheres use the mesh colour at 30% alpha.
         snapColor.A = .3f;
         snapMaterial = new ColorMaterial { Color = snapColor };
      }

      protected override void OnPicked(IDrawControl drawControl, Point mousePos)
      {
         // Every drag starts from zero, so later deltas measure only this drag.
         downPoint = mousePos;
         lastPoint = downPoint;
         reportedMovement = 0;
         movement = 0;
         (textPt, textIsLeft) = DetermineTextPosition(drawControl);
      }

      public override void OnMouseMove(IDrawControl drawControl, MouseEventArgs eventArgs)
      {
         Point curMousePos = DetermineMousePos(drawControl);
         // Moves are measured from lastPoint to the current point, one step at a time, not from
         // downPoint.
         if (curMousePos == lastPoint)
         {
            return;
         }

         // Get the rays
         Frustum frustum = CameraHelpers.GenerateFrustum(AnimationCurrents.CurrentCamera, drawControl.PixelBounds.Size);
         Ray mouseDown = frustum.CalculateRay(ScreenHelpers.ScreenSpaceToDeviceSpace(lastPoint, drawControl.PixelBounds));
         Ray mouse = frustum.CalculateRay(ScreenHelpers.ScreenSpaceToDeviceSpace(curMousePos, drawControl.PixelBounds));
 
         // Construct the drag plane. It needs to contain Axis and face the camera as much as possible, so we take
         // the camera's z and remove the Axis component from it before normalizing it.
         Float3 normal = frustum.CameraMatrix.c;
         // Removes the part of the camera's z column that lies along the axis, leaving a plane
         // normal at right angles to the axis. For example, camera z (0,0,1) and axis (0,1,0)
         // leave (0,0,1) unchanged.
         normal -= TransformAxis * normal.Dot(TransformAxis);

         Plane p = Plane.FromNormalAndPoint(normal.Normalize(), Position.D);

         // Calculate intersections
         p.CalcRayIntersection(mouseDown, out var dragDown);
         p.CalcRayIntersection(mouse, out var drag);

         // Calculate the distance along the axis
         Float3 movDir = drag - dragDown;
         float dragMove = movDir.Dot(TransformAxis);
         // Returning here leaves lastPoint unchanged, so the next event measures from the older
         // point.
         if (dragMove == 0.0f)
         {
            return;
         }

         DoMotion(dragMove);

         (textPt, textIsLeft) = DetermineTextPosition(drawControl, frustum);

         // Only after a non-zero move does lastPoint advance, which keeps the measured steps
         // chained end to end.
         mouseDown = mouse;
         lastPoint = curMousePos;
      }

      private void DoMotion(float toMove)
      {
         // Snapping always works on the raw running total, so a snap never loses the unsnapped
         // distance that builds up underneath it.
         movement += toMove;
         float snapToRepeating = movement;
         if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
         {
            // Shift snaps the total through SnapToRepeating, with .5 passed for both of its
            // parameters.
            snapToRepeating = MathHelpers.SnapToRepeating(snapToRepeating, .5f, .5f);
         }

         if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && snapPoints != null)
         {
            // Control-snapping uses the per-point thresholds stored by AddSnapPoint.
            // The points are applied in the order they were added, and each one acts on the result
            // of the one before. A later point can pull the value away from an earlier snap when
            // both are within range.
            snapToRepeating = snapPoints.Aggregate(snapToRepeating, (current, snapPoint) => MathHelpers.SnapToSingle(current, snapPoint.Value, snapPoint.Threshold));
         }

         // Sends only the difference from the value already applied, so the sum of the
         // translations equals the snapped total. For example, reportedMovement .5 and a snapped
         // 1.0 give backup .5, a translation of TransformAxis*.5, and reportedMovement 1.0.
         // Snapping can make a step zero or negative while movement still grows.
         float backup = snapToRepeating - reportedMovement;
         reportedMovement += backup;
         Float3 backup3 = TransformAxis * backup;
         Console.WriteLine($"DoMotion Delta: {backup3}");
         ChangePositionBy(Matrix34.Translation(backup3));
      }

      public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext, ObjectManipulator owner)
      {
         base.OnDraw(pass, deviceAdapterContext, owner);

         // The overlay and the spheres are drawn only for the selected handle, and only in the
         // world pass.
         if (Selected && pass.DrawingPassType == DrawingPassTypes.World)
         {
            IViewBaseContext viewContext = _documentContext.FindAllDescendentsInclusive<IViewBaseContext>().FirstOrDefault();
            string text = float.NaN.ToString("n3", CultureInfo.InvariantCulture);
            // With exactly one edited item the text depends on the item's data model type;
            // otherwise it shows the snapped drag distance.
            if (owner != null && owner.EdittingData.Count == 1)
            {
               IBaseDataModel dataModel = owner.GetFirstEditingDataDataModel();
               Matrix34 distanceMatrix = owner.GetEdittableCenterTransform();
               Float3 pos = distanceMatrix.D;
               text = pos.ToString();
               // For an aimable model with an axis off X, Y and Z, the text is the distance from
               // the model's world position to its aim target.
               if (dataModel is IAimableDataModel && !Float3.IsAlongXYZ(axis))
               {
                  text = Float3.Distance(((AimableDataModel)owner.GetFirstEditingDataDataModel()).GetWorldMatrix().D,
                        ((AimableDataModel)owner.GetFirstEditingDataDataModel()).GetAimTargetMatrix().D)
                     .ToString("n3", CultureInfo.InvariantCulture);
               }
               else if (dataModel is IAimableDataModel)
               {
                  if (owner is FocalObjectManipulator focalManipulator)
                  {
                     // A focal manipulator whose current focal handle has a Tag shows the aim
                     // target's position instead of the model's.
                     if (focalManipulator.CurrentFocalPointHandle.Tag != null)
                     {
                        distanceMatrix = ((AimableDataModel)owner.GetFirstEditingDataDataModel()).GetAimTargetMatrix();
                        pos = distanceMatrix.D;
                        text = pos.ToString();
                     }
                  }
               }
               else if (dataModel is IDecalDataModel || dataModel is IInventoryPartDataModel)
               {
                  if (owner is TextureCoordinateMappingManipulator)
                  {
                     // The texture mapping manipulator shows the position part of its centre
                     // transform, taken by decomposition.
                     CombinedManipulator texMapManip = (CombinedManipulator)owner;
                     Matrix34.Decompose(texMapManip.GetEdittableCenterTransform(), out var position, out var rotation, out var scale);
                     text = position.ToString();
                  }
                  else
                  {
                     Matrix34 dataMatrix = owner.GetEdittableCenterTransform();
                     pos = dataMatrix.D;
                     text = pos.ToString();

                     if (dataModel is DecalDataModel && ((DecalDataModel)dataModel).DecalCoordinateMapping == TextureCoordinateGenerationEnum.CylindricalLegacy)
                     {
                        // Legacy cylindrical decals show a value built from the texture
                        // operations. For example, TileT 2 and PreScaleT 1 give fTileH .5 and
                        // offsetY .25; ShiftT .3 gives offU .3. With RotationSinCos.Y 1 the text
                        // is .3 - .25 = .05.
                        var fTileH = 1.0f / (((DecalDataModel)dataModel).TextureOperations.TileT * ((DecalDataModel)dataModel).TextureOperations.PreScaleT);
                        var offsetY = (fTileH / 2);
                        var offU = ((DecalDataModel)dataModel).TextureOperations.ShiftT / ((DecalDataModel)dataModel).TextureOperations.PreScaleT;
                        text = ((((DecalDataModel)dataModel).TextureOperations.RotationSinCos.Y * offU) - offsetY).ToString("n3", CultureInfo.InvariantCulture);
                     }

                     if (dataModel is DecalDataModel && ((DecalDataModel)dataModel).DecalCoordinateMapping == TextureCoordinateGenerationEnum.Spherical)
                     {
                        IDecalHelpers decalHelpers = viewContext?.Get<IDecalHelpers>();

                        // Spherical decals show latitude for the X axis and longitude for any
                        // other axis. If no view context or decal helpers are found, text becomes
                        // null.
                        if (axis == Float3.XAxis)
                        {
                           text = decalHelpers?.GetSphericalOffsetLatitude(((DecalDataModel)dataModel).TextureOperations)
                              .ToString("n3", CultureInfo.InvariantCulture);
                        }
                        else
                        {
                           text = decalHelpers?.GetSphericalOffsetLongitude(((DecalDataModel)dataModel).TextureOperations)
                              .ToString("n3", CultureInfo.InvariantCulture);
                        }
                     }
                  }
               }
               else
               {
                  // Any other model type keeps the position text, unless the owner is a pivot
                  // manipulator, which shows its own centre.
                  PivotManipulator pivot = owner as PivotManipulator;
                  if (pivot != null)
                  {
                     text = pivot.GetEdittableCenterTransform().D.ToString();
                  }
               }
            }
            else
            {
               text = reportedMovement.ToString("n3", CultureInfo.InvariantCulture);
            }

            TextOverlayHelper_Manipulator.SetText(text, textPt, textIsLeft, manipulatorDrawingToolkit.BrightYellowColor.ToColor4(), viewContext);

            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && snapPoints != null)
            {
               foreach (SnapPoint snapPoint in snapPoints)
               {
                  // Each snap value is relative to the handle origin; subtracting reportedMovement
                  // places the sphere relative to the current Position.D.
                  Float3 snapPos = TransformAxis * (snapPoint.Value - reportedMovement) + Position.D;
                  // Scaling by the view width at the sphere's position keeps it roughly the same
                  // size on screen at any distance.
                  float scale = .35f * pass.DrawingCamera.GetViewWidthAtPoint(snapPos);
                  Matrix34 mtxSnap = Matrix34.Scale(scale) * Matrix34.Translation(snapPos);
                  pass.DrawList.AddDrawable(
                     snapMaterial,
                     manipulatorDrawingToolkit.SolidSphere,
                     mtxSnap,
                     null,
                     null, false, Guid.Empty, Guid.Empty,
                     new DrawState { EnableCuttingPlanes = false },
                     DrawableSubListCategories.SeparateDepthObjectsBlended);
               }
            }
         }
      }

      public Point ProjectMousePointOntoAxialLine(Point p, IDrawControl drawControl)
      {
         // Projects the handle origin and a point one unit along the axis to screen space to get
         // the axis direction on screen.
         Frustum frustum = CameraHelpers.GenerateFrustum(AnimationCurrents.CurrentCamera, drawControl.PixelBounds.Size);
         var posDeviceCoords = frustum.Project(Position.d);
         var endDeviceCoords = frustum.Project(Position.d + TransformAxis);
         var posScreenCoords = ScreenHelpers.DeviceSpaceToScreenSpace(posDeviceCoords, drawControl.Bounds);
         var endScreenCoords = ScreenHelpers.DeviceSpaceToScreenSpace(endDeviceCoords, drawControl.Bounds);
         Float2 axisDir = (endScreenCoords - posScreenCoords).Normalize();
         Float2 pointScreenCoords = new Float2(p.X, p.Y);
         Float2 rejected = pointScreenCoords - posScreenCoords;
         // Keeps only the part of p's offset that lies along the screen axis, giving the nearest
         // point on that line. The result is truncated to whole pixels.
         Float2 projected = posScreenCoords + (axisDir * Float2.Dot(axisDir, rejected));

         return new Point((int)projected.X, (int)projected.Y);
      }
   }
}
