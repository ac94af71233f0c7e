/*
 * Declares the camera manipulation contract: access to the camera and light working copies,
 * editing and writing them back, viewport picking, preset orthographic and isometric views, and
 * framing, on top of ICameraFocusManager.
 */
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Project.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Lights;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Manage;
namespace Daldarix.LorbeTra.Manipulate.Camera
{
	[Obfuscation(Exclude = true)]
	public interface ICameraManipulationManager : ICameraFocusManager
	{
		/// <summary>
		/// Working copy used by the edit methods; changes reach the camera only through the write
		/// methods such as DoModify or DoModify360.
		/// </summary>
		CameraManipulationData CameraData { get; }

		ICameraDataModel CurrentCamera { get; }

		LightManipulationData LightData { get; }

		IAnimationCurrents CurrentProjectCurrents { get; }

		IModelHelpers ModelHelpers { get; }

		bool IsMatchCameraMode { get; set; }

		/// <summary>
		/// Refreshes the working copy from the current camera unless it is locked.
		/// </summary>
		void BeginEditing();

		void FinishEditing();

		void AttachToCurrentCamera();

		void DoModify();

		void DoModifyLight(ILightDataModel lightDataModelIn);

		void DoModify360();

		/// <summary>
		/// Each pick returns true on a hit and assigns its out value whether or not something was
		/// hit.
		/// </summary>
		bool DoPickPosition(IViewport viewport, Point selectionPoint, IProgressState progressState, out Float3 pickedPosition);

		bool DoPickPosition(IViewport viewport, Point selectionPoint, IProgressState progressState, bool forceHideEnvironment, out Float3 pickedPosition);

		bool DoPickPart(IViewport viewport, Point selectionPoint, IProgressState progressState, out IPartInstanceDataModel pickedPart);

		bool DoPickFace(IViewport viewport, Point selectionPoint, IProgressState progressState, IPartInstanceDataModel part, out int pickedFace);

		bool DoPickFaces(IViewport viewport, Point mouseMin, Point mouseMax, IProgressState progressState, IPartInstanceDataModel part, out IEnumerable<int> pickedFaces);

		bool DoPickFacesCircle(IViewport viewport, Point mouseMin, Point mouseMax, IProgressState progressState, IPartInstanceDataModel part, out IEnumerable<int> pickedFaces);

		bool DoPick(IViewport viewport, Point selectionPoint, IProgressState progressState, out PickData pickedPosition);

		bool DoGetCenterOfPickedObject(IViewport viewport, Point selectionPoint, IProgressState progressState, out Float3 center);

		/// <summary>
		/// The completion callback is optional and is invoked after the new angles are written.
		/// </summary>
		void SetCameraOrthographicView(OrthographicViewAngle orthoViewAngle, VoidDelegate completed = null);

		void SetIsometricView(IsometricViewAngle isoViewAngle, VoidDelegate completed = null);

		void DoFocusAndZoom();

		/// <summary>
		/// Applies an incremental matrix to the current camera's rotation and position.
		/// </summary>
		void CameraRoatationPositionChanger(Matrix34 Incrematrix);
	}
}
