using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using System;

namespace Daldarix.Raytrace.Neuray.Viewer.View {
    /// <summary>
    /// Scores how heavy the current view is to render, from the summed polygon counts of the
    /// current models weighted by material cost, scaled by how much of the screen the scene bounds
    /// fill.
    /// </summary>
    public class ViewComplexityHeuristicAnalyzer : IViewComplexityHeuristicAnalyzer {

        private readonly IDataProvider document;
        private readonly IProjectCurrents projectCurrents;
        private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
        private readonly IProjectPackageDataStoreProvider projectDataStoreProvider;
        private readonly IModelHelpers modelHelpers;

        /// <summary>
        /// All dependencies are stored as given; none are checked for null here, so a missing one
        /// only surfaces when an estimate is requested.
        /// </summary>
        public ViewComplexityHeuristicAnalyzer(IDataProvider document, IProjectCurrents projectCurrents, IProjectAssetAcquisitionManager projectAssetAcquisitionManager,
            IProjectPackageDataStoreProvider projectDataStoreProvider, IModelHelpers modelHelpers) {
            this.document = document;
            this.modelHelpers = modelHelpers;
            this.projectDataStoreProvider = projectDataStoreProvider;
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            this.projectCurrents = projectCurrents;
        }

        /// <summary>
        /// Estimates the complexity of the current scene/object/view combination.
        /// </summary>
        /// <returns>A float ranging from 0-1, where 1 represents very complex view
        /// that might take a long time to resolve, and low values represent less complex scenes
        /// that will resolve very quickly.</returns>
        public float EstimateCurrentViewComplexity() {
            // a complexity heuristic based on the following information:
            // number of polygons to be evaluated for the current view based on the object complexity and the view angle
            // complexity of the materials, parsed in terms of number of image maps, whether it is a multipass shader
            // such as glass or metallic, etc.

            float numPolysToEvaluate = 0;

            // iterate through models
            foreach (IModelInstanceDataModel modelInstanceDataModel in projectCurrents.CurrentModelSet.Models) {
                // Parts are skipped when they, their inventory part or its stored asset wrapper
                // are absent, so a partly loaded model set still yields an estimate from whatever
                // meshes are present.
                foreach (IPartInstanceDataModel modelInstanceParts in modelInstanceDataModel.Parts) {
                    if (modelInstanceParts == null || modelInstanceParts.InventoryPart == null ||
                        !projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(modelInstanceParts.InventoryPart)) continue;
                    IMeshWrapper meshWrapper = projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.GetValue(modelInstanceParts.InventoryPart) as IMeshWrapper;
                    // A wrapper that is not a mesh, or a mesh with no faces of either kind, adds
                    // nothing.
                    if (meshWrapper == null || meshWrapper.Mesh == null || !meshWrapper.Mesh.HasAnyFaces) continue;

                    int numPolysInPart = 0;
                    // A mesh may carry both a face list and a triangle strip; both are counted.
                    if (meshWrapper.Mesh.HasFaces) {
                        numPolysInPart += meshWrapper.Mesh.Faces.Count;
                    }
                    if (meshWrapper.Mesh.HasFacesStrip) {
                        // a triangle strip of n indices holds n - 2 triangles
                        numPolysInPart += (meshWrapper.Mesh.FacesStrip.Count - 2);
                    }

                    // get the model instance material
                    float materialComplexity = EstimateMaterialComplexity(modelInstanceParts.Material);

                    // add to the parts to evaluate, weighted by the cost of drawing this material
                    numPolysToEvaluate += numPolysInPart * materialComplexity;
                }
            }

            // clamp the number of polygons that will be evaluated to the min case of a very few polygons,
            // otherwise we get negative results through our log normalization fractions
            if (numPolysToEvaluate < 10000) numPolysToEvaluate = 10000;

            // lower bound of the log2 normalization: 10,000 weighted polygons
            double minLog2PolyCount = Math.Log(10000, 2);

            // upper bound of the log2 normalization (2^22 weighted polygons)
            const double maxLog2PolyCount = 22;

            // normalize on a log scale and clamp it to 0-1
            double complexity = MathHelpers.Clamp((Math.Log(numPolysToEvaluate, 2) - minLog2PolyCount) / (maxLog2PolyCount - minLog2PolyCount), 0d, 1d);

            // estimate view coverage - the fraction of the screen covered by the scene
            float viewCoverage = EstimateScreenCoverage();

            // the least we could view is 20% of the render
            viewCoverage = MathHelpers.Clamp(viewCoverage, 0.2f, 1f);

            // The log term is at most 1 and coverage is clamped to 0.2..1, so the result lies
            // between 0 and 1. For example, 2^16 weighted polygons give (16 - 13.29) / (22 -
            // 13.29) = 0.311, and at full coverage that is the final score.
            return (float)complexity * viewCoverage;
        }

        /// <summary>
        /// Estimates the drawing cost of a material as a weight for the number of polys drawn.
        /// The base cost is 5, increased for each map and costly shader.
        /// </summary>
        /// <param name="partMaterial"></param>
        /// <returns></returns>
        private float EstimateMaterialComplexity(IInventoryMaterialDataModel partMaterial) {
            // The base cost of 5 also applies to parts with no material. With diffuse and specular
            // maps, a bump map used as displacement and a glass shader, the cost is 5 + 1 + 1 + 12
            // + 1 = 20.
            float numberOfPassesHint = 5;

            // no material uses the base cost
            if (partMaterial == null) return numberOfPassesHint;

            // having each map add to the cost of the drawing 
            if (partMaterial.DiffuseMap != null) numberOfPassesHint++;
            // Each map adds to the cost independently, so the checks can be reordered without
            // changing the total.
            if (partMaterial.SpecularMap != null) numberOfPassesHint++;

            // transparency is a 2x cost because we must perform a lookup on each alpha texture as well as the main texture
            if (partMaterial.TransparencyMap != null) numberOfPassesHint += 2;

            // An anisotropic map costs the same as a diffuse or specular map.
            if (partMaterial.AnisotropicMap != null) numberOfPassesHint++;

            // displacement causes a much larger hit than bump
            if (partMaterial.BumpMap != null) {
                // A displaced bump map adds 10 on top of the ordinary bump cost of 2, for 12 in
                // all.
                if (partMaterial.BumpAsDisplacement) numberOfPassesHint += 10;
                numberOfPassesHint += 2;
            }

            // different shaders add to the cost
            if (partMaterial.Material is MetallicPaintMaterial) numberOfPassesHint += 1;
            // The shader type checks are independent; a material matching several types adds each
            // matching bonus.
            if (partMaterial.Material is GenericMaterial) numberOfPassesHint += 1;
            if (partMaterial.Material is GlassMaterial) numberOfPassesHint += 1;
            if (partMaterial.Material is ThinFilmMaterial) numberOfPassesHint += 1;

            // subsurface material has a substantial performance cost because of the iterative approximation picking
            // multiple samples a pixel that satisfy a convergence criteria, so it is boosted by 8
            if (partMaterial.Material is SubsurfaceMaterial) numberOfPassesHint += 8;

            // The result is never below 5, so every counted polygon weighs at least five times its
            // raw count.
            return numberOfPassesHint;
        }

        /// <summary>
        /// Estimates how much of the screen will be covered by the current
        /// view camera's focal frustum.
        /// </summary>
        /// <returns>Percent of the screen covered by the camera's frustum and sightline.</returns>
        private float EstimateScreenCoverage() {
            // without a camera, or with an orthographic camera, we treat the whole screen as covered
            if (projectCurrents.CurrentCamera == null || projectCurrents.CurrentCamera.CameraType == CameraTypes.Ortho) return 1f;

            // otherwise, get the view frustum, and estimate what percent of the scene will fall inside of it.  This is an educated guess given
            // only object-level data (the size of the bounding box of the object), using a bounding sphere to estimate how much of the FOV volume is being filled.

            // union all model bounding boxes and all prop bounding boxes (other scene elements do not count towards complexity right now)
            AxisAlignedBoundingBox allSceneElements = new AxisAlignedBoundingBox();
            // The box starts in an accumulating state so the first union defines its extent; if
            // nothing is unioned it stays inverted, and the check below handles that case.
            allSceneElements.SetAccumulationStartValues();

            // Only models and props are unioned; other scene elements do not change the coverage
            // estimate.
            foreach (IModelInstanceDataModel modelInstanceDataModel in projectCurrents.CurrentModelSet.Models) {
                allSceneElements.Union(modelHelpers.GetModelInstanceWorldSpaceBoundingBox(modelInstanceDataModel).GetBoundingBox());
            }
            foreach (IPropInstanceDataModel propInstance in projectCurrents.CurrentScene.Props) {
                allSceneElements.Union(modelHelpers.GetModelInstanceWorldSpaceBoundingBox(propInstance).GetBoundingBox());
            }

            // an inverted bounding box leaves nothing to measure
            if (allSceneElements.IsInverted()) return 1f;

            // get a sphere contained within the scene bounds.  The geometry is more complicated than this, 
            // but this will estimate how much of the view frustum is being filled by the current presence of geometry
            BoundingSphere boundingSphere = allSceneElements.GetBoundingSphere();

            // generate camera lookat and frustum
            Frustum currentCameraFrustum = CameraHelpers.GenerateFrustum(projectCurrents.CurrentCamera, projectCurrents.CurrentCamera.AspectRatio.x / projectCurrents.CurrentCamera.AspectRatio.y, 0.1f, 100f);

            // get the length along the FOV the bounding sphere of the bounding box will occupy from the current camera position
            float sphereDistanceFromCameraLookat = Float3.Distance(currentCameraFrustum.CameraMatrix.d, boundingSphere.Center);
            // This is the height of the frustum cross section at the sphere's distance, 2 * d *
            // tan(vfov / 2). At d = 5 and a vertical FOV of 60 degrees it is about 5.77.
            float sizeOfFrustumWRTSphere = sphereDistanceFromCameraLookat * (float) Math.Tan(currentCameraFrustum.PerspectiveVFov * 0.5f) * 2;

            // area of the frustum cross section at the distance of the sphere
            float sizeOfFrustumFarClipWRTSphere = sizeOfFrustumWRTSphere * sizeOfFrustumWRTSphere * currentCameraFrustum.AspectRatio;

            // the visible area of the sphere is PI * radius * radius; dividing it by the frustum cross section area
            // gives what percentage of the view is occupied by the current scene.
            return MathHelpers.Clamp(((float) Math.PI * boundingSphere.Radius * boundingSphere.Radius) / sizeOfFrustumFarClipWRTSphere, 0f, 1f);
        }
    }
}
