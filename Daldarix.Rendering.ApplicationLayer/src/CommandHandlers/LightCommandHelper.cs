/*
 * Supports light-placement commands by sizing, positioning and attaching lights in the current
 * project. Area-light sizes come from a distance, which is either the current camera's
 * position-to-target distance or the radius of a sphere around all model instances. The placement
 * methods first load the shared cameraManipulationManager.LightData from a light model, then
 * change it, then push it back with DoModifyLight. New lights are added to the current light set
 * through the undo manager, creating and making current a light set if there is none, and are then
 * selected. Loading an IES profile flushes the selected light's cached asset data before assigning
 * and acquiring the new asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Graphics.Interfaces.Asset;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Lights;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    internal class LightCommandHelper
    {
        /// <summary>
        /// Shared by the size and intensity calculations: size is scaled distance times this
        /// factor, and positional intensity is ten times the light distance times this factor.
        /// </summary>
        public float DistanceToSizeFactor { get; set; } = 0.75f;
        public float ScaleForClickedPosition { get; set; } = 4.0f;
        public float ScaleForCameraPosition { get; set; } = 0.8f;

        private readonly IContext context;
        private readonly DocumentViewModel documentViewModel;
        private readonly IProjectDrawingManager projectDrawingManager;
        private readonly ICameraManipulationManager cameraManipulationManager;
        private readonly IAnimationAssetAccessor animationAssetAccessor;

        public LightCommandHelper(IContext context, DocumentViewModel documentViewModel, IProjectDrawingManager projectDrawingManager, ICameraManipulationManager cameraManipulationManager, IAnimationAssetAccessor animationAssetAccessor)
        {
            this.context = context;
            this.documentViewModel = documentViewModel;
            this.projectDrawingManager = projectDrawingManager;
            this.cameraManipulationManager = cameraManipulationManager;
            this.animationAssetAccessor = animationAssetAccessor;
        }

        /// <summary>
        /// Succeeds only when exactly one light view model is selected; zero or several selected
        /// lights both throw.
        /// </summary>
        public ILightDataModel GetCurrentSelectedLight()
        {
            var selectedLights = SelectedLights().ToList();

            if (selectedLights.Count == 1)
            {
                return selectedLights[0].DataModel;
            }

            throw new Exception("No Selection");
        }

        /// <summary>
        /// Start values are set before the loop so that each instance's world-space axis-aligned
        /// bounds grow the box; the sphere enclosing the final box is returned.
        /// </summary>
        private BoundingSphere GetCombinedModelBoundingSphere()
        {
            IModelSetDataModel currentModelSet = context.Get<IProjectCurrents>().CurrentModelSet;
            IModelHelpers modelHelpers = context.Get<IModelHelpers>();

            AxisAlignedBoundingBox accumulatedBoundingBox = new AxisAlignedBoundingBox();
            accumulatedBoundingBox.SetAccumulationStartValues();
            foreach (var modelInstance in currentModelSet.Models)
            {
                OrientedBox worldSpaceBoundingBox = modelHelpers.GetModelInstanceWorldSpaceBoundingBox(modelInstance);
                var aabbox = worldSpaceBoundingBox.GetBoundingBox();
                accumulatedBoundingBox.Union(aabbox);
            }

            return accumulatedBoundingBox.GetBoundingSphere();
        }

        public float GetBBoxSphereRadius()
        {
            var bSphere = GetCombinedModelBoundingSphere();
            return bSphere.Radius;
        }

        public void SetLightSizeForCameraLocation(LightManipulationData light)
        {
            var currents = context.Get<IProjectCurrents>();
            var camera_position = currents.CurrentCamera.Position.D;
            var camera_target = currents.CurrentCamera.Target.D;

            float distance = Float3.Distance(camera_position, camera_target);
            SetLightRelativeSizeForDistance(light, distance, ScaleForCameraPosition);
        }

        /// <summary>
        /// Worked example: distanceIn 10 and sizeFactor 0.8 give distance 8 and size 6, so
        /// AreaLightSize 3, cylinder radius 1.5, and cylinder length, width and length all 6.
        /// Because distance is at least 1, the size is at least 0.75. It reaches the 100 cap once
        /// the scaled distance passes about 133.3.
        /// </summary>
        public void SetLightRelativeSizeForDistance(LightManipulationData light, float distanceIn, float sizeFactorIn)
        {
            float distance = GetMinimumDistanceToConsider(distanceIn, sizeFactorIn);

            float size = Math.Min(distance * DistanceToSizeFactor, 100.0f);
            light.AreaLightSize = size / 2.0f;
            light.AreaLightRadiusCylinder = size / 4.0f;
            light.AreaLightLengthCylinder = size;
            light.AreaLightWidth = light.AreaLightLength = size;
        }

        public float GetMinimumDistanceToConsider(float distanceIn, float sizeFactorIn)
        {
            // For example, distanceIn 0.5 with factor 0.8 gives 0.4, which is raised to 1.
            float distance = Math.Max(distanceIn * sizeFactorIn, 1.0f); //make sure there is at least a distance of 1
            return distance;
        }

        /// <summary>
        /// Reads light.Distance, so call it after the light's points are set. Example: Distance 4
        /// gives 4 * 10 * 0.75 = 30.
        /// </summary>
        public void SetLightRelativeIntensityForPosition(LightManipulationData light)
        {
            var distance = light.Distance * 10.0f;
            distance *= DistanceToSizeFactor;

            light.PositionalIntensity = distance;
        }

        private IEnumerable<LightViewModel> SelectedLights()
        {
            // A null selection yields an empty sequence, so GetCurrentSelectedLight throws instead
            // of failing here.
            if (documentViewModel.SelectedItems == null)
                return Enumerable.Empty<LightViewModel>();
            return documentViewModel.SelectedItems.OfType<LightViewModel>();
        }

        /// <summary>
        /// Reflects the eye-to-pick ray about the surface normal, then follows that reflected ray
        /// from the pick point to a sphere centred on the origin. The sphere's radius is four times
        /// the model bounding-sphere radius, with a minimum of 1. The output is that point on the
        /// sphere, not a normal.
        /// </summary>
        public void GetFinalReflectionPositionAndNormal(PickData pick, out Float3 normalOut)
        {
            Float3 normalBeforeSphere = pick.Normal.Reflect(pick.Position - pick.Eye);
            var sphereTangentLength = GetMinimumDistanceToConsider(this.GetBBoxSphereRadius(), 4.0f);

            // A zero-length reflected vector is returned as it is, since no ray can be traced.
            if ((pick.Position.Magnitude() < 0.0f) || (normalBeforeSphere.Magnitude() <= 0.0f))
            {
                normalOut = normalBeforeSphere;
                return;
            }

            Float3 incomingLightVector = normalBeforeSphere;

            // solve   R(t) = |pos + incomingVector * t|   = r
            float A = incomingLightVector.Dot(incomingLightVector);
            float B = incomingLightVector.Dot(pick.Position) * 2.0f;
            float C = pick.Position.Dot(pick.Position) - sphereTangentLength * sphereTangentLength;
            float fDot4AC = 4.0f * A * C;
            float fBSquareMinusDot4AC = B * B - fDot4AC;

            // Example: pick at the origin, d = (1,0,0), r = 8 gives A 1, B 0, C −64 and
            // discriminant 256, so t = 16 / 2 = 8 and the point is (8,0,0).
            if (fBSquareMinusDot4AC > 0.0f)
            {
                // Takes the larger root; when the pick lies inside the sphere, C is negative and
                // this root is positive, so the point is ahead along the reflected ray.
                double t = (-B + Math.Sqrt(fBSquareMinusDot4AC)) / (2.0f * A);
                normalOut = pick.Position + incomingLightVector * ((float)t);
                return;
            }

            // Without a positive discriminant the output is the reflected direction itself, not a
            // point.
            normalOut = incomingLightVector;
        }

        /// <summary>
        /// Returns null when the viewport has no draw control; otherwise returns the pick filled in
        /// by the camera manipulation manager.
        /// </summary>
        public PickData DoPickForLight(IViewport viewport, Point location)
        {
            IDrawControl drawControl = viewport.DrawControl;
            PickData pick = null;

            if (drawControl == null)
                return null;

            // The progress job is shared by both pick calls and disposed once they finish.
            using (IProgressState state = context.Get<IProgressManager>().CreateJob("Picking", ProgressCategories.Drawing))
            {
                cameraManipulationManager.DoPick(viewport, location, state, out pick);
                var currents = context.Get<IAnimationCurrents>();
                bool result;
                projectDrawingManager.PickNormal(currents, animationAssetAccessor, drawControl, location, null, state, out result);
            }

            return pick;
        }

        /// <summary>
        /// If there is no current light set, a new one is added to the current scene and made
        /// current first, so the light always lands in a set. Both additions go through the undo
        /// manager.
        /// </summary>
        public void AddToDocument(ILightDataModel newLight, IUndoRedoManager undoRedoManager)
        {
            IProjectCurrents currents = context.Get<IProjectCurrents>();
            if (currents.CurrentLightSet == null)
            {
                LightSetDataModel lightSet = new LightSetDataModel();
                undoRedoManager.AddReference(currents.CurrentScene, "LightSets", lightSet);
                currents.CurrentLightSet = lightSet; // make the new lightset current
            }

            undoRedoManager.AddReference(currents.CurrentLightSet, "Lights", newLight);
        }

        /// <summary>
        /// Replaces the selection with only the new light and also makes it the current item.
        /// </summary>
        public void SelectLight(ILightDataModel newLight, IProjectSelection projectSelection)
        {
            IProjectCurrents currents = context.Get<IProjectCurrents>();
            List<IBaseDataModel> selectionRoots = new List<IBaseDataModel>() { newLight };
            projectSelection.Select(selectionRoots);
            currents.MakeCurrent(newLight);
        }

        /// <summary>
        /// The light is defined from two points: the pick point offset by worldNormal, and the pick
        /// point itself. The length of worldNormal therefore sets the light's distance.
        /// </summary>
        public void DoPositionLightPositionFromPick(ILightDataModel light, PickData pick, Float3 worldNormal, bool isNewLight)
        {
            if (light == null)
                return;

            LightManipulationData data = cameraManipulationManager.LightData;
            data.FromLightData(light);

            // New lights get fixed small area sizes and unit intensity, overriding the values just
            // read from the model.
            if (isNewLight)
            {
                data.AreaLightSize = 0.05f;
                data.AreaLightRadiusCylinder = 0.05f;
                data.AreaLightLengthCylinder = 0.25f;
                data.AreaLightWidth = 0.1f;
                data.PositionalIntensity = 1.0f;
            }

            Float3 farAway = Float3.Add(pick.Position, worldNormal);
            data.FromPoints(farAway, pick.Position);
            cameraManipulationManager.DoModifyLight(light);
        }

        /// <summary>
        /// New lights are sized from the model bounding-sphere radius scaled by
        /// ScaleForClickedPosition; for example, radius 5 gives distance 20 and size 15.
        /// </summary>
        public void DoPositionLightTargetFromPick(ILightDataModel light, PickData pick, bool isNewLight)
        {
            if (light == null)
                return;

            LightManipulationData data = cameraManipulationManager.LightData;
            data.FromLightData(light);

            if (isNewLight)
            {
                SetLightRelativeSizeForDistance(data, this.GetBBoxSphereRadius(), ScaleForClickedPosition);
            }

            Float3 finalPosition;
            GetFinalReflectionPositionAndNormal(pick, out finalPosition);
            data.FromPoints(pick.Position, finalPosition);

            // Intensity is set after FromPoints so that it uses the distance of the newly placed
            // points.
            if (isNewLight)
            {
                SetLightRelativeIntensityForPosition(data);
            }

            cameraManipulationManager.DoModifyLight(light);
        }

        /// <summary>
        /// Expects the current selection view model to be a LightViewModel. The Uri constructor
        /// throws for a filename that is not an absolute path or URI.
        /// </summary>
        public void LoadTheProfile(string filename, IProjectPackageDataStoreProvider projectPackageDataStoreProvider, IProjectAssetAcquisitionManager projectAssetAcquisitionManager, IUiChanger uiChanger)
        {
            LightViewModel lightViewModel = documentViewModel.SelectionViewModel as LightViewModel;

            var assetWrapperStore = projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore;
            var assetStore = projectPackageDataStoreProvider.ProjectDataStore.AssetStore;
            var thumbnailStore = projectPackageDataStoreProvider.ProjectDataStore.ThumbnailStore;

            // Any cached wrapper, asset and thumbnail tied to the old handle are removed, so
            // acquisition loads the new profile instead of reusing stale entries.
            if ((lightViewModel.DataModel.AssetHandle != null))
            {
                if (assetWrapperStore.ContainsKey(lightViewModel.DataModel))
                {
                    // The wrapper is disposed before being flushed from the store.
                    assetWrapperStore.GetValue(lightViewModel.DataModel).Dispose();
                    assetWrapperStore.Flush(lightViewModel.DataModel);
                }
                if (assetStore.ContainsKey(lightViewModel.DataModel.AssetHandle))
                {
                    assetStore.Flush(lightViewModel.DataModel.AssetHandle);
                }
                if (thumbnailStore.ContainsKey(lightViewModel.DataModel))
                {
                    thumbnailStore.Flush(lightViewModel.DataModel);
                }
            }

            Uri uri = new Uri(filename);
            IesProfileAssetHandle assetHandle = new IesProfileAssetHandle { Uri = uri };

            // The handle is changed through the UI changer, not set directly on the data model.
            uiChanger.ChangeProperty(lightViewModel.DataModel, "AssetHandle", assetHandle);

            projectAssetAcquisitionManager.AcquireRelevantAssets(lightViewModel.DataModel, true, null, new DummyProgressState());

            // After acquisition, a thumbnail rebuild is queued so the preview shows the new
            // profile.
            if (documentViewModel.SelectionViewModel != null && documentViewModel.SelectionViewModel is LightViewModel)
            {
                (documentViewModel.SelectionViewModel as LightViewModel).QueueRebuildThumbnail(true);
            }
        }
    }
}
