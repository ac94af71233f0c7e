/*
 * Keeps a working copy of the current camera's settings in CameraData, lets callers and the
 * framing methods change it, and writes it back to the camera through the changer services of the
 * active view. It also passes viewport picks for positions, parts, faces and nodes to the project
 * drawing manager. The view context comes from the draw control manager and is re-read whenever
 * that manager reports a change. Each re-read fetches the currents, changers and asset accessor
 * again from the new context and moves the currents-changed subscription to the new currents.
 * Edits follow a read-then-write order: AttachToCurrentCamera or BeginEditing copies the camera
 * into CameraData, the values are adjusted, and DoModify writes them back, skipping an absent or
 * locked camera.
 */
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.Project.Base;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Manage;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Lights;
using Daldarix.LorbeTra.Manipulate.Manipulator;
using Daldarix.ObjectPanarchy.Panarchy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Daldarix.Common.Graphics.Framework;
namespace Daldarix.LorbeTra.Manipulate.Camera
{
	public class CameraManipulationManager : ICameraManipulationManager, ICameraFocusManager
	{
		private readonly IDrawControlManager drawControlManager;
		private readonly IProjectDrawingManager projectDrawingManager;
		private readonly ITransformMath transformMath;
		/// <summary>
		/// Assigned only through the CurrentViewContext property, so the cached services below
		/// always come from the same context.
		/// </summary>
		private IViewBaseContext currentViewContext;
		private IAnimationCurrents currentProjectCurrents;
		/// <summary>
		/// The setter picks the animation changers while the UV editor is visible and the UI
		/// changers otherwise; the same rule applies to the position changer.
		/// </summary>
		private IChanger currentChanger;
		private IPositionChanger currentPositionChanger;
		private IAnimationAssetAccessor currentAssetAccessor;
		/// <summary>
		/// Working copy that the edit and framing methods change and DoModify writes back; the one
		/// instance is reused across camera and context switches.
		/// </summary>
		private readonly CameraManipulationData cameraData = new CameraManipulationData();
		/// <summary>
		/// Light working copy that DoModifyLight writes to a given light; nothing in this class
		/// fills it from a light.
		/// </summary>
		private readonly LightManipulationData lightData = new LightManipulationData();

		public CameraManipulationData CameraData
		{
			get { return cameraData; }
		}

		public ICameraDataModel CurrentCamera
		{
			get { return currentProjectCurrents?.CurrentCamera; }
		}

		public LightManipulationData LightData
		{
			get { return lightData; }
		}

		public IAnimationCurrents CurrentProjectCurrents
		{
			get { return currentProjectCurrents; }
		}

		public IModelHelpers ModelHelpers
		{
			// Fetched from the view context on every access, so it needs a non-null context.
			get { return CurrentViewContext.GetService<IModelHelpers>(); }
		}

		public bool IsMatchCameraMode { get; set; }

		private IViewBaseContext CurrentViewContext
		{
			get { return currentViewContext; }
			set
			{
				// Unsubscribes from the old currents before they are replaced, so a previous
				// context no longer triggers re-attachment.
				if (currentProjectCurrents != null)
				{
					currentProjectCurrents.CurrentsChanged -= CurrentProjectCurrentsChanged;
				}
				currentViewContext = value;
				// Every lookup uses ?., so a null context leaves each cached service null.
				IMainWindowViewModel mainWindowViewModel = currentViewContext?.GetService<IMainWindowViewModel>();
				currentProjectCurrents = currentViewContext?.GetService<IAnimationCurrents>();
				// The UV editor flag is read only here, so toggling the editor later does not
				// switch changers until the next context change.
				if (mainWindowViewModel != null && mainWindowViewModel.UVEditorVisible)
				{
					currentChanger = currentViewContext?.GetService<IAnimationChanger>();
				}
				else
				{
					currentChanger = currentViewContext?.GetService<IUiChanger>();
				}
				if (mainWindowViewModel != null && mainWindowViewModel.UVEditorVisible)
				{
					currentPositionChanger = currentViewContext?.GetService<IAnimationPositionChanger>();
				}
				else
				{
					currentPositionChanger = currentViewContext?.GetService<IUiPositionChanger>();
				}
				currentAssetAccessor = currentViewContext?.GetService<IAnimationAssetAccessor>();
				// The new subscription makes a change of current camera copy its settings into
				// CameraData again.
				if (currentProjectCurrents != null)
				{
					currentProjectCurrents.CurrentsChanged += CurrentProjectCurrentsChanged;
				}
			}
		}

		public CameraManipulationManager(IDrawControlManager drawControlManager, IProjectDrawingManager projectDrawingManager, ITransformMath transformMath)
		{
			this.drawControlManager = drawControlManager;
			this.projectDrawingManager = projectDrawingManager;
			this.transformMath = transformMath;
			// Subscribes before reading the current context so later view switches are followed;
			// the initial context is then applied and its camera copied.
			drawControlManager.CurrentChanged += DrawControlManagerCurrentChanged;
			CurrentViewContext = drawControlManager.CurrentViewContext;
			AttachToCurrentCamera();
		}

		/// <summary>
		/// Overwrites CameraData from the current camera, discarding any edits not yet written;
		/// locked cameras are copied too. Without currents or a camera, nothing changes.
		/// </summary>
		public void AttachToCurrentCamera()
		{
			if (currentProjectCurrents != null && currentProjectCurrents.CurrentCamera != null)
			{
				cameraData.FromCameraData(currentProjectCurrents.CurrentCamera);
			}
		}

		/// <summary>
		/// Like AttachToCurrentCamera, except that a locked camera is skipped and CameraData keeps
		/// its previous values.
		/// </summary>
		public void BeginEditing()
		{
			ICameraDataModel camera = currentProjectCurrents.CurrentCamera;
			if (camera == null || camera.IsLocked)
			{
				return;
			}
			cameraData.FromCameraData(camera);
		}

		public void FinishEditing()
		{
		}

		public void DoModify()
		{
			ICameraDataModel camera = currentProjectCurrents.CurrentCamera;
			if (camera == null || camera.IsLocked)
			{
				return;
			}
			// Runs before the write, so the camera receives the constrained values; DoModify360
			// leaves out this step.
			cameraData.ConstrainToCameraSettings(camera);
			cameraData.WriteToCamera(camera, currentPositionChanger, currentChanger);
		}

		public void DoModify360()
		{
			ICameraDataModel camera = currentProjectCurrents.CurrentCamera;
			if (camera == null || camera.IsLocked)
			{
				return;
			}
			// Writes through the 360 path without constraining CameraData first.
			cameraData.WriteToCamera360(camera, currentPositionChanger, currentChanger);
		}

		/// <summary>
		/// Writes the shared LightData to the given light rather than to the camera; a null or
		/// locked light is ignored.
		/// </summary>
		public void DoModifyLight(ILightDataModel lightDataModelIn)
		{
			if (lightDataModelIn == null || lightDataModelIn.IsLocked)
			{
				return;
			}
			lightData.WriteToLight(lightDataModelIn, currentPositionChanger, currentChanger);
		}

		/// <summary>
		/// A locked or absent camera is left untouched, as in the other write paths.
		/// </summary>
		public void CameraRoatationPositionChanger(Matrix34 incrematrix)
		{
			ICameraDataModel camera = currentProjectCurrents.CurrentCamera;
			if (camera == null || camera.IsLocked)
			{
				return;
			}
			// CameraData is not refreshed from the camera here; the increment and transformMath
			// are passed along to the write.
			cameraData.WriteRotPositions(camera, currentPositionChanger, incrematrix, transformMath);
		}

		public bool DoPickPosition(IViewport viewport, Point selectionPoint, IProgressState progressState, out Float3 pickedPosition)
		{
			// This overload never forces the environment hidden.
			return DoPickPosition(viewport, selectionPoint, progressState, false, out pickedPosition);
		}

		public bool DoPickPosition(IViewport viewport, Point selectionPoint, IProgressState progressState, bool forceHideEnvironment, out Float3 pickedPosition)
		{
			bool hit;
			// Passes no drawing settings. The hit flag decides the result, and pickedPosition is
			// assigned even on a miss.
			pickedPosition = projectDrawingManager.PickPosition(currentProjectCurrents, currentAssetAccessor, viewport.DrawControl, selectionPoint, null, progressState, forceHideEnvironment, out hit);
			return hit;
		}

		public bool DoPickPart(IViewport viewport, Point selectionPoint, IProgressState progressState, out IPartInstanceDataModel pickedPart)
		{
			// Decals are hidden for this pick, as in the face picks and the node picks below.
			DrawingSettings drawingSettings = new DrawingSettings { ShowDecals = false };
			// The selection point is truncated to whole pixels, e.g. (10.7, 3.2) becomes (10, 3).
			IPickable pickable = projectDrawingManager.PickNode(currentProjectCurrents, currentAssetAccessor, viewport.DrawControl, new Point((int)selectionPoint.X, (int)selectionPoint.Y), PickTarget.Part, true, drawingSettings, progressState);
			// Only a pickable that casts to a part-instance DocumentPickable counts as a hit; any
			// other result returns false with pickedPart null.
			DocumentPickable<IPartInstanceDataModel> partPickable = pickable as DocumentPickable<IPartInstanceDataModel>;
			if (partPickable != null)
			{
				pickedPart = partPickable.Data;
				return true;
			}
			pickedPart = null;
			return false;
		}

		public bool DoPickFace(IViewport viewport, Point selectionPoint, IProgressState progressState, IPartInstanceDataModel part, out int pickedFace)
		{
			DrawingSettings drawingSettings = new DrawingSettings { ShowDecals = false };
			pickedFace = projectDrawingManager.PickFace(currentProjectCurrents, currentAssetAccessor, viewport.DrawControl, new Point((int)selectionPoint.X, (int)selectionPoint.Y), PickTarget.PartFace, part, true, drawingSettings, null, progressState);
			// A face index of -1 from PickFace means no face of the part was hit.
			return pickedFace != -1;
		}

		public bool DoPickFaces(IViewport viewport, Point mouseMin, Point mouseMax, IProgressState progressState, IPartInstanceDataModel part, out IEnumerable<int> pickedFaces)
		{
			DrawingSettings drawingSettings = new DrawingSettings { ShowDecals = false };
			pickedFaces = projectDrawingManager.PickFaces(currentProjectCurrents, currentAssetAccessor, viewport.DrawControl, new Point((int)mouseMin.X, (int)mouseMin.Y), new Point((int)mouseMax.X, (int)mouseMax.Y), PickTarget.PartFace, part, drawingSettings, progressState);
			// True when the pick between mouseMin and mouseMax returned at least one face of the
			// part.
			return pickedFaces.Any();
		}

		public bool DoPickFacesCircle(IViewport viewport, Point mouseMin, Point mouseMax, IProgressState progressState, IPartInstanceDataModel part, out IEnumerable<int> pickedFaces)
		{
			DrawingSettings drawingSettings = new DrawingSettings { ShowDecals = false };
			// Same corner points and settings as DoPickFaces, sent to the drawing manager's circle
			// pick.
			pickedFaces = projectDrawingManager.PickFacesCircle(currentProjectCurrents, currentAssetAccessor, viewport.DrawControl, new Point((int)mouseMin.X, (int)mouseMin.Y), new Point((int)mouseMax.X, (int)mouseMax.Y), PickTarget.PartFace, part, drawingSettings, progressState);
			return pickedFaces.Any();
		}

		public bool DoPick(IViewport viewport, Point selectionPoint, IProgressState progressState, out PickData pickedPosition)
		{
			pickedPosition = projectDrawingManager.Pick(currentProjectCurrents, currentAssetAccessor, viewport.DrawControl, selectionPoint, progressState);
			// A null pick result counts as a miss, as does one whose HitSomething is false.
			if (pickedPosition == null)
			{
				return false;
			}
			return pickedPosition.HitSomething;
		}

		public bool DoGetCenterOfPickedObject(IViewport viewport, Point selectionPoint, IProgressState progressState, out Float3 center)
		{
			IModelHelpers modelHelpers = CurrentViewContext.GetService<IModelHelpers>();
			ISelectingMode selectingMode = CurrentViewContext.Get<ISelectingMode>();
			// The pick target follows the selecting mode: Part and PartGroup modes pick those, and
			// every other mode picks models.
			PickTarget pickTarget = PickTarget.Model;
			if (selectingMode.CurrentMode == SelectingModes.Part)
			{
				pickTarget = PickTarget.Part;
			}
			else if (selectingMode.CurrentMode == SelectingModes.PartGroup)
			{
				pickTarget = PickTarget.PartGroup;
			}
			DrawingSettings drawingSettings = new DrawingSettings { ShowDecals = false };
			IPickable pickable = projectDrawingManager.PickNode(currentProjectCurrents, currentAssetAccessor, viewport.DrawControl, new Point((int)selectionPoint.X, (int)selectionPoint.Y), pickTarget, true, drawingSettings, progressState);
			IBaseDataModel dataModel = pickable is IDocumentPickable ? ((IDocumentPickable)pickable).DataModel : null;
			// Defaults to the origin, so a miss returns false with a defined value.
			center = Float3.Origin;
			if (dataModel is IModelInstanceDataModel modelInstance)
			{
				// Models and parts use the center of their world-space bounding box; other
				// positionable nodes use the d component of their world matrix.
				OrientedBox box = modelHelpers.GetModelInstanceWorldSpaceBoundingBox(modelInstance);
				center = box.GetCenter();
				return true;
			}
			if (dataModel is IPartInstanceDataModel partInstance)
			{
				OrientedBox box = modelHelpers.GetPartInstanceWorldSpaceBoundingBox(partInstance, null);
				center = box.GetCenter();
				return true;
			}
			if (dataModel is IPositionableDataModel positionable)
			{
				center = positionable.GetWorldMatrix().d;
				return true;
			}
			return false;
		}

		public bool FocusOnPickedObject(IViewport viewport, Point selectionPoint, IProgressState progressState)
		{
			ISelectingMode selectingMode = CurrentViewContext.Get<ISelectingMode>();
			PickTarget pickTarget = PickTarget.Model;
			if (selectingMode.CurrentMode == SelectingModes.Part)
			{
				pickTarget = PickTarget.Part;
			}
			else if (selectingMode.CurrentMode == SelectingModes.PartGroup)
			{
				pickTarget = PickTarget.PartGroup;
			}
			DrawingSettings drawingSettings = new DrawingSettings { ShowDecals = false };
			IPickable pickable = projectDrawingManager.PickNode(currentProjectCurrents, currentAssetAccessor, viewport.DrawControl, new Point((int)selectionPoint.X, (int)selectionPoint.Y), pickTarget, true, drawingSettings, progressState);
			// A miss or a non-document pickable yields a null data model, which GetOBBForNode
			// rejects, so the method returns false.
			IBaseDataModel dataModel = pickable is IDocumentPickable ? ((IDocumentPickable)pickable).DataModel : null;
			return DoFocusAndZoomOn(dataModel);
		}

		public bool CanFocusAndZoomCamera
		{
			// Reads the lock flag of the current camera directly.
			get { return !currentProjectCurrents.CurrentCamera.IsLocked; }
		}

		public bool DoFocusAndZoomOn(IBaseDataModel dataModel)
		{
			OrientedBox obb;
			if (!GetOBBForNode(dataModel, out obb))
			{
				return false;
			}
			// A node whose box is inverted is not framed.
			if (obb.aabb.IsInverted())
			{
				return false;
			}
			return DoFocusAndZoomOn(obb);
		}

		public bool DoFocusAndZoomOn(IEnumerable<IBaseDataModel> dataModels)
		{
			// Disabled or inactive nodes, nodes without a box and inverted boxes are skipped; each
			// remaining oriented box is widened to its axis-aligned bounds before the union.
			AxisAlignedBoundingBox bounds = default(AxisAlignedBoundingBox);
			bounds.SetAccumulationStartValues();
			foreach (IBaseDataModel dataModel in dataModels)
			{
				OrientedBox obb;
				if (dataModel.Enabled && dataModel.Active && GetOBBForNode(dataModel, out obb))
				{
					AxisAlignedBoundingBox box = obb.GetBoundingBox();
					if (!box.IsInverted())
					{
						bounds.Union(box);
					}
				}
			}
			return DoFocusAndZoomOn(bounds);
		}

		public bool DoFocusAndZoomOn(AxisAlignedBoundingBox aabb)
		{
			if (aabb.IsInverted())
			{
				return false;
			}
			// Both box overloads reduce to a center and a center-to-corner distance.
			return DoFocusAndZoomOn(aabb.GetCenter(), aabb.GetCenterToCornerDistance());
		}

		public bool DoFocusAndZoomOn(OrientedBox obb)
		{
			if (obb.aabb.IsInverted())
			{
				return false;
			}
			return DoFocusAndZoomOn(obb.GetCenter(), obb.GetCenterToCornerDistance());
		}

		public bool DoFocusAndZoomOn(Float3 center, float cornerDistance)
		{
			// Re-reads the camera first, so pending CameraData edits are dropped; camera types
			// other than perspective and ortho return false without writing.
			AttachToCurrentCamera();
			switch (cameraData.CameraType)
			{
				case CameraTypes.Perspective:
					cameraData.Focus = center;
					// Multiplies Distance by the diameter (twice the corner distance) divided by
					// the viewing height returned for argument 1; e.g. corner distance 2 and
					// height 0.5 multiply Distance by 8.
					cameraData.Distance *= cornerDistance * 2f / cameraData.GetViewingSizeAtFocusDistance(1f).Y;
					break;
				case CameraTypes.Ortho:
					cameraData.Focus = center;
					// OrthoHeight is set to the center-to-corner distance, which is half the box
					// diagonal.
					cameraData.OrthoHeight = cornerDistance;
					break;
				default:
					return false;
			}
			// DoModify skips a locked camera, yet true is still returned.
			DoModify();
			return true;
		}

		public void DoFocusAndZoom()
		{
			// Frames all models of the current model set together; with no model set, nothing
			// changes.
			IModelSetDataModel modelSet = currentProjectCurrents.CurrentModelSet;
			if (modelSet != null)
			{
				DoFocusAndZoomOn((IEnumerable<IBaseDataModel>)modelSet.Models);
			}
		}

		public void SetCameraOrthographicView(OrthographicViewAngle orthoViewAngle, VoidDelegate completed)
		{
			AttachToCurrentCamera();
			CameraTemporaryPositionData positionData = CameraHelpers.GetCameraOrthographicAngleData(orthoViewAngle);
			// Only incline, twist and azimuth come from the preset; focus, distance and other
			// values keep the camera's current ones.
			cameraData.Incline = positionData.Incline;
			cameraData.Twist = positionData.Twist;
			cameraData.Azimuth = positionData.Azimuth;
			DoModify();
			// The callback runs after DoModify, including when a locked camera left nothing
			// written.
			completed?.Invoke();
		}

		public void SetIsometricView(IsometricViewAngle isoViewAngle, VoidDelegate completed)
		{
			AttachToCurrentCamera();
			CameraTemporaryPositionData positionData = CameraHelpers.GetCameraIsometricAngleData(isoViewAngle);
			cameraData.Incline = positionData.Incline;
			cameraData.Twist = positionData.Twist;
			cameraData.Azimuth = positionData.Azimuth;
			DoModify();
			completed?.Invoke();
		}

		private bool GetOBBForNode(IBaseDataModel dataModel, out OrientedBox obb)
		{
			// Without a view context there are no model helpers to measure with, so no box is
			// produced.
			if (currentViewContext == null)
			{
				obb = default(OrientedBox);
				return false;
			}
			IModelHelpers modelHelpers = CurrentViewContext.GetService<IModelHelpers>();
			if (dataModel is IModelInstanceDataModel modelInstance)
			{
				obb = modelHelpers.GetModelInstanceWorldSpaceBoundingBox(modelInstance);
				return true;
			}
			if (dataModel is IPartInstanceDataModel partInstance)
			{
				obb = modelHelpers.GetPartInstanceWorldSpaceBoundingBox(partInstance, null);
				return true;
			}
			if (dataModel is IPositionableDataModel positionable)
			{
				Matrix34 worldMatrix = positionable.GetWorldMatrix();
				// Positionable nodes without geometry get a unit cube centered on their origin and
				// placed by the world matrix, so their framed size follows that matrix.
				AxisAlignedBoundingBox unitBox = new AxisAlignedBoundingBox(new Float3(-0.5f, -0.5f, -0.5f), new Float3(0.5f, 0.5f, 0.5f));
				obb = new OrientedBox(unitBox, worldMatrix);
				return true;
			}
			// Node kinds other than models, parts and positionables have no box.
			obb = default(OrientedBox);
			return false;
		}

		private void CurrentProjectCurrentsChanged(object sender, EventArgs eventArgs)
		{
			// Refills the working copy from whatever camera is now current.
			AttachToCurrentCamera();
		}

		private void DrawControlManagerCurrentChanged(object sender, EventArgs eventArgs)
		{
			// Reassigning the property moves the subscription and fetches the services again;
			// CameraData is not refreshed here.
			CurrentViewContext = drawControlManager.CurrentViewContext;
		}
	}
}
