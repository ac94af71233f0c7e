/*
 * Turns motion, view-command and action events from the connexion manager into camera and
 * selection movement. KnobActorManager subscribes to the manager's three events once built up and
 * forwards each one to its matching actor. KnobMotionActor wraps each burst of motion in one
 * composite undo command. The command opens on the first motion event and closes when the event
 * reports that motion stopped. Without Shift held it moves the current camera according to its
 * type and navigation mode; with Shift it moves, scales or re-pivots the selected models according
 * to the manipulate mode. Raw device counts are scaled by the event period, a view angle and the
 * distance to a rotation center that is recomputed at the start of each burst.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interaction.Connexion;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Controls;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manipulator;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.LorbeTra.Manipulate.Knob
{
   /// <summary>
   /// Bridges the connexion manager's three events to the motion, view-command and action actors;
   /// it keeps no state beyond those references.
   /// </summary>
   public class KnobActorManager : IKnobActorManager, IBuilderAware
   {
      private readonly IConnexionManager _connexionManager;
      private readonly IKnobMotionActor _knobMotionActor;
      private readonly IKnobViewCommandActor _knobViewCommandActor;
      private readonly IKnobActionActor _knobActionActor;

      #region Public

      public KnobActorManager(IConnexionManager connexionManager, IKnobMotionActor knobMotionActor, IKnobViewCommandActor knobViewCommandActor, IKnobActionActor knobActionActor)
      {
         _connexionManager = connexionManager;
         _knobMotionActor = knobMotionActor;
         _knobViewCommandActor = knobViewCommandActor;
         _knobActionActor = knobActionActor;

         // Runs in the constructor, before any event is hooked, so the manager knows which action
         // ids the action actor accepts before it can raise action events.
         _connexionManager.SetSupportedActions(_knobActionActor.SupportedActions);
      }

      #endregion

      #region IBuilderAware implementation

      /// <summary>
      /// Subscribes the three handlers; OnTearingDown removes the same method groups, so both lists
      /// must stay in step or a torn-down instance keeps receiving events.
      /// </summary>
      public void OnBuiltUp(string id)
      {
         _connexionManager.ConnexionMotionEvent += knobManager_KnobMotionCommand;
         _connexionManager.ConnexionViewCommandEvent += knobManager_KnowViewCommand;
         _connexionManager.ConnexionActionEvent += knobManager_KnobActionCommand;
      }

      public void OnTearingDown()
      {
         _connexionManager.ConnexionMotionEvent -= knobManager_KnobMotionCommand;
         _connexionManager.ConnexionViewCommandEvent -= knobManager_KnowViewCommand;
         _connexionManager.ConnexionActionEvent -= knobManager_KnobActionCommand;
      }

      #endregion

      #region Private

      /// <summary>
      /// Passes the event's translation and rotation counts, period and stop flag straight to the
      /// motion actor; the actor's return value is not used.
      /// </summary>
      private void knobManager_KnobMotionCommand(object sender, ConnexionMotionEventArgs e)
      {
         _knobMotionActor.ExecuteMotionCommand(e.TranslationXyz, e.RotationXyz, e.Period, e.MotionStopped);
      }

      private void knobManager_KnowViewCommand(object sender, ConnexionViewCommandEventArgs e)
      {
         _knobViewCommandActor.ExecuteViewCommand(e.Command);
      }

      private void knobManager_KnobActionCommand(object sender, ConnexionActionEventArgs e)
      {
         _knobActionActor.ExecuteActionCommand(e.Id);
      }

      #endregion
   }

   /// <summary>
   /// Applies motion events to the camera or the selection. State kept across events: the open
   /// composite undo command, the rotation center, the cached model-space boxes and the duration of
   /// the last pick.
   /// </summary>
   public class KnobMotionActor : IKnobMotionActor, IKnobActor
   {
      /// <summary>
      /// Pivot for object-mode camera motion and distance reference for translation speed; starts
      /// at the world origin and is recomputed only when a motion burst begins.
      /// </summary>
      private Float3 AutoRotationCenter { get; set; } = Float3.Origin;

      #region Public

      public KnobMotionActor(IAnimationCurrents animationCurrents, IUiPositionChanger uiPositionChanger, IUiChanger undoRedoManager, IUserSettings userSettings, IAnimationSelections animationSelections, IManipulateMode manipulateMode, ITransformMath transformMath, IModelHelpers modelHelpers, ICameraManipulationManager cameraManipulationManager, IDrawControlManager drawControlManager)
      {
         _animationCurrents = animationCurrents;
         _uiPositionChanger = uiPositionChanger;
         _undoRedoManager = undoRedoManager;
         _userSettings = userSettings;
         _animationSelections = animationSelections;
         _manipulateMode = manipulateMode;
         _transformMath = transformMath;
         _modelHelpers = modelHelpers;
         _cameraManipulationManager = cameraManipulationManager;
         _drawControlManager = drawControlManager;

         // -1 marks that no pick has been measured yet, so the first screen-center pick always
         // runs.
         ResetMillisecondsToDoPickingTimer();
         // A new model set invalidates the measured pick cost, so a slow pick on the old scene no
         // longer blocks picking on the new one.
         _animationCurrents.CurrentsChanged += (s, e) =>
            {
               if (e.PropertyName == nameof(_animationCurrents.CurrentModelSet))
               {
                  ResetMillisecondsToDoPickingTimer();
               }
            };
      }

      #endregion

      #region Private

      /// <summary>
      /// Non-null only while a motion burst is open; HandleUndoRedo sets and clears it.
      /// </summary>
      private ICompositeCommandHelper OngoingCompositeCommand { get; set; }

      /// <summary>
      /// Returns true when HandleUndoRedo suppresses the event, so it still counts as handled.
      /// Keyboard.Modifiers is read on every event, so pressing Shift mid-burst switches between
      /// camera and selection within the same undo command.
      /// </summary>
      public bool ExecuteMotionCommand(Int3 translationXyz, Int3 rotationXyz, int period, bool motionStopped)
      {
         if (!HandleUndoRedo(motionStopped))
         {
            return true;
         }

         if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
         {
            return MoveCamera(translationXyz, rotationXyz, period);
         }

         return MoveObject(translationXyz, rotationXyz, period);
      }

      /// <summary>
      /// Returns false without change for a locked camera, missing settings or an unlisted camera
      /// type. Working copies of the world and aim-target matrices go by ref to the type-specific
      /// method, then are clamped and written back through the UI position changer.
      /// </summary>
      private bool MoveCamera(Int3 translationXyz, Int3 rotationXyz, int period)
      {
         if (_animationCurrents.CurrentCamera.IsLocked || _userSettings == null)
         {
            return false;
         }
         var currentCameraMatrix = _animationCurrents.CurrentCamera.GetWorldMatrix();
         var currentAimTargetMatrix = _animationCurrents.CurrentCamera.GetAimTargetMatrix();
         switch (_animationCurrents.CurrentCamera.CameraType)
         {
            case CameraTypes.Perspective:
               MovePerspectiveCamera(translationXyz, rotationXyz, period, ref currentCameraMatrix, ref currentAimTargetMatrix);
               break;
            case CameraTypes.Ortho:
               MoveOrthCamera(translationXyz, rotationXyz, period, ref currentCameraMatrix, ref currentAimTargetMatrix);
               break;
            case CameraTypes.Spherical:
               MoveSphericalCamera(translationXyz, rotationXyz, period, ref currentCameraMatrix, ref currentAimTargetMatrix);
               break;
            default:
               return false;
         }

         // Only the camera position's height is forced to 0; the aim target may stay below ground.
         if (!_animationCurrents.CurrentCamera.AllowUnderGround && currentCameraMatrix.d.y < 0.0f)
         {
            currentCameraMatrix.d.y = 0.0f;
         }

         _uiPositionChanger.ChangeWorldPosition(_animationCurrents.CurrentCamera, currentCameraMatrix);
         _uiPositionChanger.ChangeAimTargetPosition(_animationCurrents.CurrentCamera, currentAimTargetMatrix);

         return true;
      }

      /// <summary>
      /// Dispatches on navigation mode; a mode not listed leaves both matrices unchanged. This
      /// method also applies the ground clamp and writes both matrices through the position
      /// changer.
      /// </summary>
      private void MovePerspectiveCamera(Int3 translationXyz, Int3 rotationXyz, int period, ref Matrix34 cameraPosition, ref Matrix34 cameraTarget)
      {
         switch (_userSettings.SpacemouseNavigationMode)
         {
            case SpacemouseNavigationModes.Object:
               HandleMoveCameraObjectMode(translationXyz, rotationXyz, period, ref cameraPosition, ref cameraTarget);
               break;
            case SpacemouseNavigationModes.Camera:
               HandleMoveCameraCameraMode(translationXyz, rotationXyz, period, ref cameraPosition, ref cameraTarget);
               break;
            case SpacemouseNavigationModes.Fly:
               HandleMoveCameraFlyMode(translationXyz, rotationXyz, period, ref cameraPosition, ref cameraTarget);
               break;
         }

         if (!_animationCurrents.CurrentCamera.AllowUnderGround && cameraPosition.d.y < 0.0f)
         {
            cameraPosition.d.y = 0.0f;
         }

         _uiPositionChanger.ChangeWorldPosition(_animationCurrents.CurrentCamera, cameraPosition);
         _uiPositionChanger.ChangeAimTargetPosition(_animationCurrents.CurrentCamera, cameraTarget);
      }

      private void MoveOrthCamera(Int3 translationXyz, Int3 rotationXyz, int period, ref Matrix34 cameraPosition, ref Matrix34 cameraTarget)
      {
      }

      /// <summary>
      /// Translation uses world axes (identity rotation) rather than the camera orientation, with
      /// speed scaled by distance to the rotation center. Only the Y component of the rotation is
      /// used, turning both matrices about the world Y axis, so the device's other rotation axes
      /// have no effect here.
      /// </summary>
      private void MoveSphericalCamera(Int3 translationXyz, Int3 rotationXyz, int period, ref Matrix34 cameraPosition, ref Matrix34 cameraTarget)
      {
         // spherical camera => always object mode
         var translation = AdjustTranslationVector(translationXyz, Matrix33.Identity, Float3.Distance(cameraPosition.d, AutoRotationCenter), period);
         cameraPosition.d += translation;
         cameraTarget.d += translation;

         var deltaRotation = AdjustRotationVector(rotationXyz, Matrix33.Identity, period);

         var mat = Matrix34.Rotation(deltaRotation.Y, Float3.YAxis);
         cameraPosition = cameraPosition * mat;
         cameraTarget = cameraTarget * mat;
      }

      /// <summary>
      /// The camera moves opposite to the device translation, then both matrices rotate about
      /// AutoRotationCenter. The angle is the rotation vector's length and the axis is its
      /// direction; device axes are first mapped through the camera orientation.
      /// </summary>
      private void HandleMoveCameraObjectMode(Int3 translationXyz, Int3 rotationXyz, int period, ref Matrix34 cameraPosition, ref Matrix34 cameraTarget)
      {
         var rot = _animationCurrents.CurrentCamera.GetWorldMatrix().ToMatrix33();
         var translation = AdjustTranslationVector(translationXyz, rot, Float3.Distance(cameraPosition.d, AutoRotationCenter), period);
         var deltaRotation = AdjustRotationVector(rotationXyz, rot, period);

         cameraTarget.d -= translation;
         cameraPosition.d -= translation;

         var mat = Matrix34.RotationAroundPoint(deltaRotation.Magnitude(), deltaRotation.Normalize(), AutoRotationCenter);
         cameraTarget = cameraTarget * mat;
         cameraPosition = cameraPosition * mat;
      }

      /// <summary>
      /// Uses the camera's own vertical field of view and the camera-to-target distance for
      /// scaling, so a narrower view angle gives slower motion. Translation is added and rotation
      /// negated relative to object mode, and the pivot is the camera position after translation,
      /// so the camera turns in place.
      /// </summary>
      private void HandleMoveCameraCameraMode(Int3 translationXyz, Int3 rotationXyz, int period, ref Matrix34 cameraPosition, ref Matrix34 cameraTarget)
      {
         // movement is like in maya or max, the camera is considered to be lookAt. rotation occurs around cameraPosition
         var rot = _animationCurrents.CurrentCamera.GetWorldMatrix().ToMatrix33();
         var fov = _animationCurrents.CurrentCamera.PerspectiveVFieldOfView;
         var translation = AdjustTranslationVector(translationXyz,
                                                   rot,
                                                   Float3.Distance(cameraPosition.d, cameraTarget.d),
                                                   fov,
                                                   period);
         var deltaRotation = -1.0f * AdjustRotationVector(rotationXyz,
                                                          rot,
                                                          fov,
                                                          period);

         cameraTarget.d += translation;
         cameraPosition.d += translation;

         var mat = Matrix34.RotationAroundPoint(deltaRotation.Magnitude(), deltaRotation.Normalize(), cameraPosition.d);
         cameraTarget = cameraTarget * mat;
         cameraPosition = cameraPosition * mat;
      }

      /// <summary>
      /// Like camera mode but with the fixed default view angle and speed scaled by distance to
      /// AutoRotationCenter; after rotating, ConstrainRoll is applied to both matrices so no roll
      /// builds up.
      /// </summary>
      private void HandleMoveCameraFlyMode(Int3 translationXyz, Int3 rotationXyz, int period, ref Matrix34 cameraPosition, ref Matrix34 cameraTarget)
      {
         // movement is like in unreal. no roll on the target. rotation occurs around cameraPosition
         var rot = _animationCurrents.CurrentCamera.GetWorldMatrix().ToMatrix33();
         var translation = AdjustTranslationVector(translationXyz,
                                                   rot,
                                                   Float3.Distance(cameraPosition.d, AutoRotationCenter),
                                                   period);
         var deltaRotation = -1.0f * AdjustRotationVector(rotationXyz,
                                                          rot,
                                                          period);

         cameraTarget.d += translation;
         cameraPosition.d += translation;

         var mat = Matrix34.RotationAroundPoint(deltaRotation.Magnitude(), deltaRotation.Normalize(), cameraPosition.d);
         cameraTarget = cameraTarget * mat;
         cameraPosition = cameraPosition * mat;
         ConstrainRoll(ref cameraTarget);
         ConstrainRoll(ref cameraPosition);
      }

      /// <summary>
      /// Per-axis speed for one event: X and Y scale with tan(fov/2), Z does not, all times 0.008
      /// and the period in seconds. Example: fov π/4 gives tan ≈ 0.4142; with period 16,
      /// 0.008·0.016 = 0.000128, so the factor is about (0.000053, 0.000053, 0.000128) per device
      /// count.
      /// </summary>
      private static Float3 RotationVelocity(float fov, int period)
      {
         var v = Math.Tan(fov / 2.0);

         return new Float3(v, v, 1) * K3DmouseAngularVelocity * (period / 1000.0f);
      }

      /// <summary>
      /// Translation speed grows linearly with distance: at distance 10 the example factor becomes
      /// about (0.00053, 0.00053, 0.00128).
      /// </summary>
      private static Float3 TranslationVelocity(float dist, float fov, int period)
      {
         return dist * RotationVelocity(fov, period);
      }

      /// <summary>
      /// Prefers the center of the models' bounding box, scaled by 0.8, when that box lies wholly
      /// inside the view frustum; otherwise it tries to pick the scene point at the screen center.
      /// If the pick fails or is skipped, the previous center is kept.
      /// </summary>
      private void UpdateAutoRotationCenter()
      {
         var modelsBoundingBox = ComputeBoundingBox(_animationCurrents.CurrentModelSet.Models);
         modelsBoundingBox.ScaleBy(0.8f);

         var currentCameraFrustum = ComputeCurrentCameraFrustum();
         if (currentCameraFrustum.IsAxisAlignedBoundingBoxInside(modelsBoundingBox))
         {
            AutoRotationCenter = modelsBoundingBox.GetCenter();
            return;
         }

         // Once one pick has taken longer than 1000 ms, later bursts skip picking until the model
         // set changes.
         if (DoPickScreenCenterWithTimeout(out var position, 1000))
         {
            AutoRotationCenter = position;
         }
      }

      /// <summary>
      /// Device counts are mapped through the camera orientation, and translation speed scales with
      /// the camera's distance to AutoRotationCenter. Move and Rotate share one handler that
      /// applies both translation and rotation; Scale and Pivot use only the translation; other
      /// modes return false.
      /// </summary>
      private bool MoveObject(Int3 translationXyz, Int3 rotationXyz, int period)
      {
         var rot = _animationCurrents.CurrentCamera.GetWorldMatrix().ToMatrix33();
         var translation = AdjustTranslationVector(
            translationXyz,
            rot,
            Float3.Distance(_animationCurrents.CurrentCamera.GetWorldMatrix().d, AutoRotationCenter),
            period);
         var deltaRotation = AdjustRotationVector(
            rotationXyz,
            rot,
            period);
         switch (_manipulateMode.CurrentMode)
         {
            case ManipulateModes.Move:
            case ManipulateModes.Rotate:
               return HandleMoveObjectMove(translation, deltaRotation);
            case ManipulateModes.Scale:
               return HandleMoveObjectScale(translation);
            case ManipulateModes.Pivot:
               return HandleMoveObjectPivot(translation);
            default:
               return false;
         }
      }

      /// <summary>
      /// The pivot is the selection's average position shifted by the same translation given to
      /// each model. Each model is translated first, then rotated about the moved pivot, so the
      /// group keeps its shape. The angle is the negated length of the rotation vector, about its
      /// direction.
      /// </summary>
      private bool HandleMoveObjectMove(Float3 translation, Float3 rotation)
      {
         var center = CalculateCenter() + translation;
         var rot = Matrix34.Rotation(-rotation.Magnitude(), rotation.Normalize());

         foreach (var model in _animationSelections.OfType<IWorldPositionableDataModel>())
         {
            var translated = _transformMath.Translate(model.GetWorldMatrix(), translation);
            _uiPositionChanger.ChangeWorldPosition(model, _transformMath.RotateAroundPoint(translated, rot, center));
         }

         return true;
      }

      /// <summary>
      /// The translation becomes a scale offset: a translation of (0.01, 0, -0.02) gives scale
      /// factors (1.01, 1, 0.98), applied about the selection's average position.
      /// </summary>
      private bool HandleMoveObjectScale(Float3 translation)
      {
         var center = Matrix34.Translation(CalculateCenter());
         var scale = Matrix34.Scale(new Float3(1.0f, 1.0f, 1.0f) + translation);

         foreach (var model in _animationSelections.OfType<IWorldPositionableDataModel>())
         {
            _uiPositionChanger.ChangeWorldPosition(model, _transformMath.ScaleFromBasis(model.GetWorldMatrix(), scale, center));
         }

         return true;
      }

      /// <summary>
      /// Only the pivot matrix is moved; here the selection is filtered by IPositionableDataModel,
      /// not IWorldPositionableDataModel as in the other handlers.
      /// </summary>
      private bool HandleMoveObjectPivot(Float3 translation)
      {
         foreach (var positionableDataModel in _animationSelections.OfType<IPositionableDataModel>())
         {
            _uiPositionChanger.ChangePivotPoint(positionableDataModel, _transformMath.Translate(positionableDataModel.GetPivotPointMatrix(), translation));
         }

         return true;
      }

      /// <summary>
      /// Mean of the translation parts of the selected models' world matrices; for models at
      /// (0,0,0) and (2,4,0) it returns (1,2,0).
      /// </summary>
      private Float3 CalculateCenter()
      {
         var center = Float3.Origin;
         int count = 0;
         foreach (var model in _animationSelections.OfType<IWorldPositionableDataModel>())
         {
            count++;
            center += model.GetWorldMatrix().d;
         }

         return center / count;
      }

      /// <summary>
      /// Returns whether the current event should move anything. On the first motion event of a
      /// burst, a pending async composite command on the draw control drops the event. Otherwise a
      /// composite command is opened, the flag is set when it exists, and the rotation center is
      /// refreshed. A stop event with an open command closes it, clears the box cache and flag, and
      /// drops the event.
      /// </summary>
      private bool HandleUndoRedo(bool motionStopped)
      {
         if (OngoingCompositeCommand == null && !motionStopped)
         {
            if (_drawControlManager.OngoingAsyncCompositeCommand)
            {
               return false;
            }
            // If BeginCompositeCommand returns null, OngoingCompositeCommand stays null, so the
            // next motion event takes this branch again and recomputes the center.
            OngoingCompositeCommand = _undoRedoManager.BeginCompositeCommand();
            if (OngoingCompositeCommand != null)
            {
               _drawControlManager.OngoingAsyncCompositeCommand = true;
            }
            UpdateAutoRotationCenter();
         }
         else if (OngoingCompositeCommand != null && motionStopped)
         {
            _undoRedoManager.EndCompositeCommand(OngoingCompositeCommand);
            OngoingCompositeCommand = null;
            // Clearing the cache makes the next burst re-read the model set's instances and their
            // model-space boxes.
            _modelSpaceBoundingBoxes = null;
            _drawControlManager.OngoingAsyncCompositeCommand = false;
            return false;
         }

         return true;
      }

      /// <summary>
      /// Base angular speed per device count per second, multiplied in RotationVelocity.
      /// </summary>
      private const float K3DmouseAngularVelocity = 0.008f;

      #endregion

      #region Private

      /// <summary>
      /// Overload that uses a fixed view angle of π/4.
      /// </summary>
      private static Float3 AdjustRotationVector(Int3 rotationXyz, Matrix33 rot, int period)
      {
         return AdjustRotationVector(rotationXyz, rot, (float)(Math.PI / 4), period);
      }

      private static Float3 AdjustRotationVector(Int3 rotationXyz, Matrix33 rot, float fov, int period)
      {
         // X and Y rotation counts are negated and Z kept; the scaled vector is then turned from
         // camera space into world space by rot.
         var rotation = new Float3(-rotationXyz.X, -rotationXyz.Y, rotationXyz.Z);
         rotation *= RotationVelocity(fov, period);
         return rot.Transform(rotation);
      }

      private static Float3 AdjustTranslationVector(Int3 translationXyz, Matrix33 rot, float dist, int period)
      {
         return AdjustTranslationVector(translationXyz, rot, dist, (float)(Math.PI / 4), period);
      }

      private static Float3 AdjustTranslationVector(Int3 translationXyz, Matrix33 rot, float dist, float fov, int period)
      {
         // For translation only Z is negated, the opposite sign pattern to rotation.
         var translation = new Float3(translationXyz.X, translationXyz.Y, -translationXyz.Z);
         translation *= TranslationVelocity(dist, fov, period);
         return rot.Transform(translation);
      }

      /// <summary>
      /// Decomposes the matrix into five parts and recomposes it with the third part, discarded
      /// here, replaced by 0.
      /// </summary>
      private static void ConstrainRoll(ref Matrix34 mat)
      {
         Matrix34.Decompose(mat, out var p, out var u, out _, out var h, out var b);
         mat = Matrix34.Compose(p, u, 0.0f, h, b);
      }

      /// <summary>
      /// Model-space box per instance, filled on first use in a burst and cleared when the burst
      /// ends.
      /// </summary>
      private Dictionary<IModelInstanceDataModel, AxisAlignedBoundingBox> _modelSpaceBoundingBoxes;
      /// <summary>
      /// Duration in ms of the last screen-center pick, or -1 when none has been measured since
      /// construction or the last model-set change.
      /// </summary>
      private long _millisecondsToDoPicking;

      /// <summary>
      /// Only the first call after the cache is cleared reads the models argument; later calls
      /// reuse the cached instances. Each cached box is placed with the instance's current world
      /// matrix, so movement within a burst is still reflected. With no instances the result stays
      /// AxisAlignedBoundingBox.Empty.
      /// </summary>
      private AxisAlignedBoundingBox ComputeBoundingBox(IEnumerable<IModelInstanceDataModel> models)
      {
         if (_modelSpaceBoundingBoxes == null)
         {
            _modelSpaceBoundingBoxes = new Dictionary<IModelInstanceDataModel, AxisAlignedBoundingBox>();
            foreach (var instance in models)
            {
               _modelSpaceBoundingBoxes.Add(instance, _modelHelpers.GetModelModelSpaceBoundingBox(instance));
            }
         }

         var box = AxisAlignedBoundingBox.Empty;
         foreach (var instanceBox in _modelSpaceBoundingBoxes)
         {
            box.ExpandToInclude(new OrientedBox(instanceBox.Value, instanceBox.Key.GetWorldMatrix()).GetBoundingBox());
         }

         return box;
      }

      private Frustum ComputeCurrentCameraFrustum()
      {
         // Frustum from the current camera, with aspect ratio width over height and near and far
         // planes at 0.001 and 100000.
         return
            CameraHelpers.GenerateFrustum(_animationCurrents.CurrentCamera,
                                          _animationCurrents.CurrentCamera.AspectRatio.x / _animationCurrents.CurrentCamera.AspectRatio.y,
                                          0.001f, 100000.0f);
      }

      private void ResetMillisecondsToDoPickingTimer()
      {
         _millisecondsToDoPicking = -1;
      }

      private bool DoPickScreenCenterWithTimeout(out Float3 pickedPosition, long timeout)
      {
         // Skips the pick when the last one took longer than timeout; only a pick that runs
         // replaces the stored time, so skipping lasts until the timer is reset. Example: a 1500
         // ms pick stores 1500, and with timeout 1000 every later call returns false with the
         // origin.
         if (_millisecondsToDoPicking > timeout)
         {
            pickedPosition = Float3.Origin;
            return false;
         }

         var watch = System.Diagnostics.Stopwatch.StartNew();
         var result = DoPickScreenCenter(out pickedPosition);
         watch.Stop();
         _millisecondsToDoPicking = watch.ElapsedMilliseconds;
         return result;
      }

      /// <summary>
      /// Picks the scene point under the center of the current draw control's viewport, passing a
      /// DummyProgressState as the progress object.
      /// </summary>
      private bool DoPickScreenCenter(out Float3 pickedPosition)
      {
         var vp = new ControlToViewPortAdapter(_drawControlManager.Current);

         var screenCenter = new System.Windows.Point(vp.Width / 2.0, vp.Height / 2.0);

         // expensive ...
         return _cameraManipulationManager.DoPickPosition(vp, screenCenter, new Daldarix.Common.Interfaces.Progress.DummyProgressState(), true, out pickedPosition);
      }

      private readonly IAnimationCurrents _animationCurrents;
      private readonly IUiPositionChanger _uiPositionChanger;
      private readonly IUiChanger _undoRedoManager;
      private readonly IUserSettings _userSettings;
      private readonly IAnimationSelections _animationSelections;
      private readonly IManipulateMode _manipulateMode;
      private readonly ITransformMath _transformMath;
      private readonly IModelHelpers _modelHelpers;
      private readonly ICameraManipulationManager _cameraManipulationManager;
      private readonly IDrawControlManager _drawControlManager;

      #endregion
   }
}
