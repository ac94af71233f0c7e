using System;
using System.Collections.Generic;
using Daldarix.Common.Base;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.Drawing.PassOperation
{
    /// <summary>
    /// Culling operations for use with passes
    /// </summary>
    public class CullPass : ICullPass
    {
        /// <summary>
        /// Culls the draw list of the given pass
        /// </summary>
        /// <param name="drawingPass">Drawing pass with draw list of drawables to use</param>
        public void CullContextRenderList(IDrawingPass drawingPass)
        {
            // Dont need to cull postprocess passes, only render direct to viewport, and these are fullscreen quads, but only with proper camera setup
            if (drawingPass.DrawingPassType == DrawingPassTypes.Overlay || drawingPass.DrawingPassType == DrawingPassTypes.PostProcess)
            {
                return;
            }

            // Dont cull if state say block culling
            if (drawingPass.DrawingState.BlockCulling == true)
            {
                return;
            }

            foreach(IDrawableSubList list in drawingPass.DrawList.Lists)
            {
                if (list.SubListCategory.ScreenSpaceDrawing == false)
                {
                    // frustum cull the drawable list
                    CullDrawables(drawingPass, list);
                }
            }
        }

        /// <summary>
        /// Strips drawables lacking a mesh wrapper, DirectX mesh wrapper or material, then drops
        /// entries left with no drawables.
        /// </summary>
        public void CullUnavailableDrawables(IDrawingPass drawingPass)
        {
            List<IDrawable> toRemove = new List<IDrawable>();
            List<IDrawableSubListEntry> toRemoveEntries = new List<IDrawableSubListEntry>();

            // Note toRemoveEntries is never cleared between sub lists, so entries from earlier
            // lists are removed again from later ones; List.Remove on an absent entry just returns
            // false.
            foreach (IDrawableSubList list in drawingPass.DrawList.Lists)
            {
                foreach (IDrawableSubListEntry entry in list.DrawableList)
                {
                    toRemove.Clear();
                    foreach (IDrawable drawable in entry.Drawables)
                    {
                        if (drawable.MeshWrapper == null 
                            || drawable.DirectXMeshWrapper == null 
                            || drawable.Material == null)
                        {
                            toRemove.Add(drawable);
                        }
                    }

                    // Removal runs after the scan because removing inside the foreach over
                    // entry.Drawables would invalidate the enumerator.
                    foreach (IDrawable remove in toRemove)
                    {
                        entry.Drawables.Remove(remove);
                    }

                    if (entry.DrawableCount == 0)
                    {
                        toRemoveEntries.Add(entry);
                    }
                }

                foreach (IDrawableSubListEntry entry in toRemoveEntries)
                {
                    list.DrawableList.Remove(entry);
                }
            }
        }
        /// <summary>
        /// Recalculates camera clipping planes from drawables in list of given pass
        /// </summary>
        /// <param name="drawingPass">Pass to recalculate clipping planes for</param>
        public void RecalculateClippingPlanes(IDrawingPass drawingPass)
        {
            if (drawingPass.DrawingCamera.BlockDistanceRecalculation)
            {
                return;
            }

            // negative of distance to camera, because this is the distance down on camera negative z axis
            float minDist = 100000000000;
            // maxDist starts at zero and only grows, so with no transparent bounds and no ground
            // hit the far plane ends up at 5 after the padding below.
            float maxDist = 0;

            // opaque version
            {
                // get overall boundingbox of all objects in scene        
                AxisAlignedBoundingBox axisAngled = drawingPass.DrawList.GenerateOverallBoundingBox(false);
                // An inverted box means the list held nothing to bound, so its corners would give
                // meaningless distances.
                if (!axisAngled.IsInverted())
                {
                    Float3[] bboxcorners = axisAngled.GetCorners();

                    Float3 cameraDir = drawingPass.DrawingCamera.ViewFrustum.CameraMatrix.c;

                    // use each point from overall aab as distance to camera, to set near far distance
                    for (int i = 0; i < bboxcorners.Length; i++)
                    {
                        // Distance along the camera's negative z axis; a corner 10 units in front
                        // of the eye gives +10.
                        float dist = -Float3.Dot(bboxcorners[i] - drawingPass.DrawingCamera.EyePoint, cameraDir);

                        // Only the opaque bounds feed the near distance, and only the transparent
                        // bounds feed the far distance below.
                        if (dist < minDist)
                        {
                            minDist = dist;
                        }
                    }
                }
            }

            // transparent version
            {
                // get overall boundingbox of all objects in scene        
                AxisAlignedBoundingBox axisAngled = drawingPass.DrawList.GenerateOverallBoundingBox(true);
                if (!axisAngled.IsInverted())
                {
                    Float3[] bboxcorners = axisAngled.GetCorners();

                    Float3 cameraDir = drawingPass.DrawingCamera.ViewFrustum.CameraMatrix.c;

                    // use each point from overall aab as distance to camera, to set near far distance
                    for (int i = 0; i < bboxcorners.Length; i++)
                    {
                        float dist = -Float3.Dot(bboxcorners[i] - drawingPass.DrawingCamera.EyePoint, cameraDir);

                        if (dist > maxDist)
                        {
                            maxDist = dist;
                        }
                    }
                }
            }

            // Must run before the padding so the ground plane distances are padded too.
            DoInfiniteGroundPlaneAccumIntoNearFarPlanes(drawingPass, ref minDist, ref maxDist);

            // add some extra so we dont have items on the edge... also expand it out
            minDist -= 2;
            // A perspective projection cannot use a near plane at or below zero, so it is clamped
            // to 0.01; orthographic cameras may keep a negative near plane. Example: nearest
            // corner at 1 unit gives 1 - 2 = -1, clamped to 0.01.
            if (minDist < 0.01f && drawingPass.DrawingCamera.ViewFrustum.CameraType != CameraTypes.Ortho)
            {
                minDist = 0.01f;
            }

            maxDist += 5;

            drawingPass.DrawingCamera.ViewFrustum.NearPlane = minDist;
            drawingPass.DrawingCamera.ViewFrustum.FarPlane = maxDist;
        }

        /// <summary>
        /// Calculates distance to infinite ground plane and accums it into mindist, maxdist
        /// </summary>
        /// <param name="pass">Drawing pass to use data from</param>
        /// <param name="mindist">Distance to accumulated into</param>
        /// <param name="maxdist">Distance to accumulate into</param>
        private void DoInfiniteGroundPlaneAccumIntoNearFarPlanes(IDrawingPass pass, ref float mindist, ref float maxdist)
        {
            // Rays through the four corners and four edge midpoints of the view, in normalized
            // coordinates from -1 to 1.
            Ray[] rays = new Ray[]{
                pass.DrawingCamera.ViewFrustum.CalculateRay(new Float2(-1, -1)),
                pass.DrawingCamera.ViewFrustum.CalculateRay(new Float2(1, -1)),
                pass.DrawingCamera.ViewFrustum.CalculateRay(new Float2(-1, 1)),
                pass.DrawingCamera.ViewFrustum.CalculateRay(new Float2(1, 1)),
                pass.DrawingCamera.ViewFrustum.CalculateRay(new Float2(0, -1)),
                pass.DrawingCamera.ViewFrustum.CalculateRay(new Float2(1, 0)),
                pass.DrawingCamera.ViewFrustum.CalculateRay(new Float2(0, 1)),
                pass.DrawingCamera.ViewFrustum.CalculateRay(new Float2(-1, 0))
            };

            // Ground is the y = 0 plane through the origin with +Y normal.
            Plane ground = Plane.FromNormalAndPoint(Float3.YAxis, Float3.Origin);

            foreach (Ray ray in rays)
            {
                Float3 intersect;
                bool didIntersect = ground.CalcRayIntersection(ray, out intersect);
                if (didIntersect == true)
                {
                    float dist = Float3.Dot(-pass.DrawingCamera.ViewFrustum.CameraMatrix.c, intersect - pass.DrawingCamera.ViewFrustum.CameraMatrix.d);

                    // Perspective hits behind the camera are ignored; orthographic views accept
                    // any sign since their near plane may be negative.
                    if ((dist > 0 || pass.DrawingCamera.ViewFrustum.CameraType == CameraTypes.Ortho))
                    {
                        if (dist < mindist)
                        {
                            mindist = dist;
                        }

                        if (dist > maxdist)
                        {
                            maxdist = dist;
                        }
                    }
                }

                // for ortho, we also do inverse ray... since we want to find it above and below if this ground plane is outside the scene
                if (pass.DrawingCamera.ViewFrustum.CameraType == CameraTypes.Ortho)
                {
                    // Same start point with the direction flipped, to also catch the ground behind
                    // the orthographic view.
                    Ray iray = new Ray(ray.Start, -ray.Direction);
                    didIntersect = ground.CalcRayIntersection(iray, out intersect);
                    if (didIntersect == true)
                    {
                        float dist = Float3.Dot(-pass.DrawingCamera.ViewFrustum.CameraMatrix.c, intersect - pass.DrawingCamera.ViewFrustum.CameraMatrix.d);

                        if (dist < mindist)
                        {
                            mindist = dist;
                        }

                        if (dist > maxdist)
                        {
                            maxdist = dist;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Culls drawables in the given pass
        /// </summary>
        /// <param name="drawingPass">Pass to use as camera reference</param>
        public void CullDrawables(IDrawingPass drawingPass, IDrawableSubList drawables)
        {
            // Background context has no camera, hence why this check is here...
            if (drawingPass.DrawingCamera.DisableFrustumCulling == true)
            {
                return;
            }

            Frustum frustum = drawingPass.DrawingCamera.ViewFrustum;

            int i = 0;
            // The index only advances when nothing was removed, because RemoveAt shifts the next
            // item into slot i.
            while (i < drawables.DrawableList.Count)
            {
                // FRUSTUM CULL
                OrientedBox bb;
                // Entries that report no bounding box are always kept.
                if (drawables.DrawableList[i].GetOverallBoundingBox(out bb))
                {
                    // Check whether or not each drawable is inside the frustum
                    if (frustum.IsSphereInsideIgnoringNearFar(bb.GetCenter(), bb.GetCenterToCornerDistance()) == false)
                    {
                        drawables.DrawableList.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Performs draw sorting on the draw list of the given pass
        /// </summary>
        /// <param name="drawingPass">Pass to use for sorting</param>
        public void DoDrawableSorting(IDrawingPass drawingPass)
        {
            foreach(IDrawableSubList list in drawingPass.DrawList.Lists)
            {
                // Sub lists without a category or sorting type keep their current order.
                if (list.SubListCategory != null && list.SubListCategory.SortingType != null)
                {
                    list.SubListCategory.SortingType.DoSorting(drawingPass, list.DrawableList);
                }
            }
        }
    }
}
