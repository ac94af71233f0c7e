/*
 * Projects a decal onto scene meshes and builds a new textured mesh that follows their surface: a
 * planar variant cut by a box around the decal, and a cylindrical variant wrapped around one
 * target. Target meshes are moved to world space and split into triangles. A coarse bounds check
 * and then an exact separating-axis test pick the triangles that touch a box, and each of those is
 * clipped plane by plane. Clipped points are merged into one list of unique points whose normals
 * collect area-weighted face normals, while each clipped polygon keeps indices into that list.
 * Polygons are then fan-triangulated, UVs are assigned by projection or by arc length, and
 * vertices are pushed along their normals by thickness times SortIndex. Decal.CreateMeshData and
 * CreateMesh turn the result into MeshData and register it in the glTF scene's mesh bank.
 */
using System;
using System.Collections.Generic;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Scene.Types;
using Daldarix.ImportExport.SceneExportUtility;


namespace Daldarix.ImportExport.GltfExporter
{
    /// <summary>
    /// Holds the static geometry helpers shared by the decal generators, together with the nested
    /// result and working types.
    /// </summary>
    public class Decals
    {
        /// <summary>
        /// Sizes the scratch arrays in CutPlanes. Each plane cut adds at most one point to a convex
        /// polygon, so a triangle cut by six planes gives at most nine points, well below this
        /// bound.
        /// </summary>
        private const int MAX_CLIPPED_POINTS = 1000;

        /// <summary>
        /// Per-axis tolerance used to merge near-equal points, and the distance used to recognise
        /// original triangle corners. The planar generator works at 1000 times world size, so there
        /// it equals 0.000001 world units.
        /// </summary>
        private const float VEC_EPSILON = 0.001f;

        /// <summary>
        /// Where an axis-aligned box lies relative to a plane: wholly behind it, straddling it, or
        /// wholly in front of it.
        /// </summary>
        private enum eBT_PLANE_INTERSECTION_TYPE
        {
            BT_CONST_BACK_PLANE,
            BT_CONST_COLLIDE_PLANE,
            BT_CONST_FRONT_PLANE
        }

        /// <summary>
        /// Slack added in plane_classify, so that a box that only touches the plane still counts as
        /// colliding.
        /// </summary>
        private const float BOX_PLANE_EPSILON = 0.000001f;


        /// <summary>
        /// Linear interpolation. A factor of 0 gives va and 1 gives vb; for example, 0.25 gives
        /// 0.75·va + 0.25·vb.
        /// </summary>
        private static void vec_blend(ref Float3 vr, Float3 va, Float3 vb, float blend_factor)
        {
            vr = va * (1f - blend_factor) + vb * blend_factor;
        }

        /// <summary>
        /// Handles one edge point0→point1 for plane_clip_polygon. The kept side is where the
        /// distance is at most float.Epsilon, which in practice means zero or below. If the edge
        /// crosses the plane, the crossing point is emitted before point1, so the polygon keeps its
        /// winding. point1 itself is emitted only when it is on the kept side.
        /// </summary>
        private static void plane_clip_polygon_collect(Float3 point0, Float3 point1, float dist0, float dist1,
            ref Float3[] clipped, ref int clipped_count)
        {
            bool _prevClassification = dist0 > float.Epsilon;
            bool _classification = dist1 > float.Epsilon;
            if (_classification != _prevClassification)
            {
                // The distance changes linearly along the edge and is zero at t =
                // -dist0/(dist1-dist0). For example, dist0 = -1 and dist1 = 3 give t = 0.25. The
                // classifications differ here, so dist1 never equals dist0 and the division is
                // defined.
                float blendFactor = -dist0 / (dist1 - dist0);
                vec_blend(ref clipped[clipped_count], point0, point1, blendFactor);
                clipped_count++;
            }

            // point1 is on the kept, non-positive side, so it closes this edge.
            if (!_classification)
            {
                clipped[clipped_count] = point1;
                clipped_count++;
            }
        }

        // Returns signed distance from `Point` to `Plane`
        // = number > 0, if Point is in positive halfspace of Plane (in front of it),
        //   number = 0, if Point lies in Plane,
        //   number < 0, if Point is in negative halfspace of Plane (behind it)
        // Note that normal of the `Plane` must be normalized.
        // The distance to the plane is obtained by projecting `Point` to the Normal of the `Plane`
        // This function is a simple dot product which is much more efficient than normal vector subtractions.
        private static float distance_point_plane(Float4 plane, Float3 point)
        {
            // W holds the offset d of the plane n·x = d, which is why it is subtracted. For
            // example, plane (0,0,1,5) and point (0,0,7) give 2.
            return Float3.Dot(point, new Float3(plane.X, plane.Y, plane.Z)) - plane.W;
        }

        /// <summary>
        /// Sutherland–Hodgman clip of a closed polygon against one plane, keeping the side where
        /// the distance is at most float.Epsilon. Results are written into clipped starting at
        /// index 0, and the count is returned; clipped must have room for them. At least one input
        /// point is required. The closing edge re-emits the first point when it is kept. For
        /// example, distances -1, -1, 2 produce p0, p1, the crossing at t = 1/3 on p1→p2, the
        /// crossing at t = 2/3 on p2→p0, and p0 again, for a count of 5.
        /// </summary>
        private static int plane_clip_polygon(Float4 plane, Float3[] polygon_points,
            int polygon_point_count, ref Float3[] clipped)
        {
            int clipped_count = 0;

            // clip first point
            float firstDist = distance_point_plane(plane, polygon_points[0]);
            // The first point is added up front because the per-edge helper only emits the end
            // point of each edge.
            if (firstDist <= float.Epsilon)
            {
                clipped[clipped_count] = polygon_points[0];
                clipped_count++;
            }

            float _prevDistance = firstDist;
            float _distance = 0;
            // loop over all _points
            for (int i = 1; i < polygon_point_count; i++)
            {
                _distance = distance_point_plane(plane, polygon_points[i]);

                plane_clip_polygon_collect(
                    polygon_points[i - 1],
                    polygon_points[i],
                    _prevDistance,
                    _distance,
                    ref clipped,
                    ref clipped_count);

                _prevDistance = _distance;
            }

            // RETURN TO FIRST POINT
            plane_clip_polygon_collect(
                polygon_points[polygon_point_count - 1],
                polygon_points[0],
                _prevDistance,
                firstDist,
                ref clipped,
                ref clipped_count);

            // This is 0 when every point lies in front of the plane.
            return clipped_count;
        }

        /// <summary>
        /// Swaps the two values using sums and differences instead of a temporary variable.
        /// </summary>
        private static void SwapNumbers(ref float a, ref float b)
        {
            a = a + b;
            b = a - b;
            a = a - b;
        }

        /// <summary>
        /// One separating-axis test between a triangle and a box centred at the origin with
        /// half-extents _extend. The axis is a coordinate axis crossed with the edge, so only two
        /// components are non-zero. pointa is an end of the edge and pointb is the opposite vertex;
        /// both ends of the edge project to the same value, so these two bound the triangle's
        /// interval. Returns false when that interval misses the box's interval [-rad, rad]. For
        /// example, on the X axis an edge of (0,1,0) reduces the test to the triangle's z range
        /// against ±extent.z.
        /// </summary>
        private static bool TestCrossEdgeBoxMcr(ref Float3 edge,
            ref Float3 absolute_edge,
            Float3 pointa,
            Float3 pointb,
            Float3 _extend,
            int i_dir_0
            ,
            int i_dir_1,
            int i_comp_0,
            int i_comp_1)
        {
            float dir0 = -edge[i_dir_0];
            float dir1 = edge[i_dir_1];
            float pmin = pointa[i_comp_0] * dir0 + pointa[i_comp_1] * dir1;
            float pmax = pointb[i_comp_0] * dir0 + pointb[i_comp_1] * dir1;
            // Orders the interval so that pmin ≤ pmax before the overlap check.
            if (pmin > pmax)
            {
                SwapNumbers(ref pmin, ref pmax);
            }

            float abs_dir0 = absolute_edge[i_dir_0];
            float abs_dir1 = absolute_edge[i_dir_1];
            // The box's projected half-length is the sum of the extents weighted by the absolute
            // axis components.
            float rad = _extend[i_comp_0] * abs_dir0 + _extend[i_comp_1] * abs_dir1;
            if (pmin > rad || -rad > pmax)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The axis is X × edge = (0, -edge.z, edge.y), which uses the y and z components.
        /// </summary>
        private static bool TestCrossEdgeBoxXaxisMcr(ref Float3 edge,
            ref Float3 absolute_edge,
            Float3 pointa,
            Float3 pointb,
            Float3 _extend)
        {
            return TestCrossEdgeBoxMcr(ref edge, ref absolute_edge, pointa, pointb, _extend, 2, 1, 1, 2);
        }

        /// <summary>
        /// The axis is Y × edge, which uses the z and x components.
        /// </summary>
        private static bool TestCrossEdgeBoxYaxisMcr(ref Float3 edge,
            ref Float3 absolute_edge,
            Float3 pointa,
            Float3 pointb,
            Float3 _extend)
        {
            return TestCrossEdgeBoxMcr(ref edge, ref absolute_edge, pointa, pointb, _extend, 0, 2, 2, 0);
        }

        /// <summary>
        /// The axis is Z × edge, which uses the x and y components.
        /// </summary>
        private static bool TestCrossEdgeBoxZaxisMcr(ref Float3 edge,
            ref Float3 absolute_edge,
            Float3 pointa,
            Float3 pointb,
            Float3 _extend)
        {
            return TestCrossEdgeBoxMcr(ref edge, ref absolute_edge, pointa, pointb, _extend, 1, 0, 0, 1);
        }

        /// <summary>
        /// Converts min/max corners into a centre and half-size. For example, (0,0,0) and (2,4,6)
        /// give centre (1,2,3) and extend (1,2,3).
        /// </summary>
        private static void get_center_extend(Float3 m_min, Float3 m_max, ref Float3 center,
            ref Float3 extend)
        {
            center = (m_max + m_min) * 0.5f;
            extend = m_max - center;
        }

        /// <summary>
        /// Projects a box onto a direction as the projection of its centre plus or minus the
        /// extents dotted with the absolute direction. For example, the box from (-1,-1,-1) to
        /// (1,1,1) on direction (0,0,1) gives [-1, 1]. The interval scales with the length of the
        /// direction.
        /// </summary>
        private static void projection_interval(Float3 m_min, Float3 m_max, Float3 direction,
            ref float vmin, ref float vmax)
        {
            Float3 _center, _extend;
            _center = (m_max + m_min) * 0.5f;
            _extend = m_max - _center;

            float dot = Float3.Dot(direction, _center);
            float centerToMax = Float3.Dot(_extend,
                new Float3(Math.Abs(direction.X), Math.Abs(direction.Y), Math.Abs(direction.Z)));

            vmin = dot - centerToMax;
            vmax = dot + centerToMax;
        }

        /// <summary>
        /// Compares the plane offset W with the box's projected interval. For box [-1,1]³ and
        /// normal (0,0,1): W = 2 is beyond the maximum, so the box is behind; W = 0.5 lies inside
        /// the interval, so it collides; W = -3 is below the minimum, so the box is in front.
        /// </summary>
        private static eBT_PLANE_INTERSECTION_TYPE plane_classify(Float3 m_min, Float3 m_max, Float4 plane)
        {
            float minVal = 0, maxVal = 0;
            projection_interval(m_min, m_max, new Float3(plane.X, plane.Y, plane.Z), ref minVal, ref maxVal);
            if (plane.W > maxVal + BOX_PLANE_EPSILON)
            {
                return eBT_PLANE_INTERSECTION_TYPE.BT_CONST_BACK_PLANE;
            }

            if (plane.W + BOX_PLANE_EPSILON >= minVal)
            {
                return eBT_PLANE_INTERSECTION_TYPE.BT_CONST_COLLIDE_PLANE;
            }

            return eBT_PLANE_INTERSECTION_TYPE.BT_CONST_FRONT_PLANE;
        }

        /// <summary>
        /// True only when the box straddles the plane.
        /// </summary>
        private static bool collide_plane(Float3 m_min, Float3 m_max, Float4 plane)
        {
            eBT_PLANE_INTERSECTION_TYPE classify = plane_classify(m_min, m_max, plane);
            return classify == eBT_PLANE_INTERSECTION_TYPE.BT_CONST_COLLIDE_PLANE;
        }

        /// <summary>
        /// Exact triangle/box overlap test. It first rejects triangles whose plane misses the box,
        /// then moves the triangle into box-centred coordinates and runs the nine edge-cross-axis
        /// tests. The three box-face axes are covered by collide_triangle_bounding_box, which
        /// findTrianglesInAABB runs first.
        /// </summary>
        private static bool collide_triangle_exact(Float3 m_min, Float3 m_max, Triangle triangle)
        {
            Float3 triangle_normal = triangle.normal;
            // The plane uses the same (normal, n·point) form as distance_point_plane, with vertex
            // 0 as the point on the plane.
            Float4 triangle_plane =
                new Float4(triangle_normal.X, triangle_normal.Y, triangle_normal.Z,
                    Float3.Dot(triangle.v[0], triangle_normal));

            if (!collide_plane(m_min, m_max, triangle_plane)) return false;

            Float3 center = default(Float3), extends = default(Float3);
            get_center_extend(m_min, m_max, ref center, ref extends);
            Float3 _v0, _v1, _v2;
            Float3 _edge;
            Float3 _abs_edge;
            _v0 = triangle.v[0] - center;
            _v1 = triangle.v[1] - center;
            _v2 = triangle.v[2] - center;

            // For each edge, pointa is an edge vertex and pointb is the vertex that is not on the
            // edge: v0 and v2 for v1-v0, v1 and v0 for v2-v1, and v2 and v1 for v0-v2.
            _edge = _v1 - _v0;
            _abs_edge = new Float3(Math.Abs(_edge.X), Math.Abs(_edge.Y), Math.Abs(_edge.Z));
            if (!TestCrossEdgeBoxXaxisMcr(ref _edge, ref _abs_edge, _v0, _v2, extends)) return false;
            if (!TestCrossEdgeBoxYaxisMcr(ref _edge, ref _abs_edge, _v0, _v2, extends)) return false;
            if (!TestCrossEdgeBoxZaxisMcr(ref _edge, ref _abs_edge, _v0, _v2, extends)) return false;

            _edge = _v2 - _v1;
            _abs_edge = new Float3(Math.Abs(_edge.X), Math.Abs(_edge.Y), Math.Abs(_edge.Z));
            if (!TestCrossEdgeBoxXaxisMcr(ref _edge, ref _abs_edge, _v1, _v0, extends)) return false;
            if (!TestCrossEdgeBoxYaxisMcr(ref _edge, ref _abs_edge, _v1, _v0, extends)) return false;
            if (!TestCrossEdgeBoxZaxisMcr(ref _edge, ref _abs_edge, _v1, _v0, extends)) return false;

            _edge = _v0 - _v2;
            _abs_edge = new Float3(Math.Abs(_edge.X), Math.Abs(_edge.Y), Math.Abs(_edge.Z));
            if (!TestCrossEdgeBoxXaxisMcr(ref _edge, ref _abs_edge, _v2, _v1, extends)) return false;
            if (!TestCrossEdgeBoxYaxisMcr(ref _edge, ref _abs_edge, _v2, _v1, extends)) return false;
            if (!TestCrossEdgeBoxZaxisMcr(ref _edge, ref _abs_edge, _v2, _v1, extends)) return false;

            return true;
        }

        /// <summary>
        /// Area of a planar polygon with n vertices. It drops the coordinate in which the normal is
        /// largest, applies the shoelace sum in the remaining plane, then scales back. V must hold
        /// n+2 entries with V[n] = V[0] and V[n+1] = V[1]; CutPlanes appends these. For example,
        /// the unit square in the XY plane with N = (0,0,1) sums to 2 and is scaled by 1/2, giving
        /// 1.
        /// </summary>
        private static float area3D_Polygon(int n, Float3[] V, Float3 N)
        {
            float area = 0;
            float an, ax, ay, az;
            ax = N.X > 0 ? N.X : -N.X;
            ay = N.Y > 0 ? N.Y : -N.Y;
            az = N.Z > 0 ? N.Z : -N.Z;

            // coord 1 drops X, 2 drops Y and 3 drops Z. For example, N = (0.6, 0.8, 0) gives 2,
            // and N = (0,0,1) gives 3.
            int coord = 3;
            if (ax > ay)
            {
                if (ax > az)
                {
                    coord = 1;
                }
            }
            else if (ay > az)
            {
                coord = 2;
            }

            int i, j, k;
            i = 1;
            j = 2;
            k = 0;
            // Each term is V[i] times the difference of its two neighbours, V[i+1] and V[i-1], in
            // the projected plane.
            for (; i <= n; i++, j++, k++)
            {
                switch (coord)
                {
                    case 1:
                        area += (V[i].Y * (V[j].Z - V[k].Z));
                        continue;
                    case 2:
                        area += (V[i].X * (V[j].Z - V[k].Z));
                        continue;
                    case 3:
                    default:
                        area += (V[i].X * (V[j].Y - V[k].Y));
                        break;
                }
            }


            // scale to get area before projection
            an = (float)Math.Sqrt((ax * ax) + (ay * ay) + (az * az));

            switch (coord)
            {
                case 1:
                    area *= (an / (2 * ax));
                    break;
                case 2:
                    area *= (an / (2 * ay));
                    break;
                case 3:
                    area *= (an / (2 * az));
                    break;
            }

            // The absolute value makes the result independent of winding direction.
            return Math.Abs(area);
        }

        /// <summary>
        /// Linear search for a point within VEC_EPSILON on every axis. On a match it writes the
        /// first matching index to duplicateIndex; otherwise it leaves that value untouched, so the
        /// caller pre-sets it to the index a new point will get. Building n points this way costs
        /// O(n²).
        /// </summary>
        private static bool isDuplicate(List<UniquePoint> uniquePoints, Float3 p, ref int duplicateIndex)
        {
            int count = 0;
            foreach (UniquePoint up in uniquePoints)
            {
                if (Math.Abs(up.p.X - p.X) < VEC_EPSILON &&
                    Math.Abs(up.p.Y - p.Y) < VEC_EPSILON &&
                    Math.Abs(up.p.Z - p.Z) < VEC_EPSILON)
                {
                    duplicateIndex = count;
                    return true;
                }

                count++;
            }

            return false;
        }

        /// <summary>
        /// The same tolerance check against plain points, used to drop repeated points after each
        /// plane cut.
        /// </summary>
        private static bool isDuplicate(List<Float3> points, Float3 p)
        {
            foreach (Float3 up in points)
            {
                if (Math.Abs(up.X - p.X) < VEC_EPSILON &&
                    Math.Abs(up.Y - p.Y) < VEC_EPSILON &&
                    Math.Abs(up.Z - p.Z) < VEC_EPSILON)
                {
                    return true;
                }
            }

            return false;
        }

        private static float max(float a, float b)
        {
            if (a > b)
            {
                return a;
            }

            return b;
        }

        private static float min(float a, float b)
        {
            if (a < b)
            {
                return a;
            }

            return b;
        }

        private static float average(float a, float b)
        {
            return (a + b) * 0.5f;
        }

        /// <summary>
        /// Coarse overlap test of the triangle's axis-aligned bounds against the box, covering the
        /// three box-face axes. The comparisons are strict, so bounds that only touch still count
        /// as overlapping.
        /// </summary>
        private static bool collide_triangle_bounding_box(Float3 aabbMin, Float3 aabbMax, Triangle triangle)
        {
            float vertexMinX, vertexMaxX;
            vertexMinX = vertexMaxX = triangle.v[0].X;

            float vertexMinY, vertexMaxY;
            vertexMinY = vertexMaxY = triangle.v[0].Y;

            float vertexMinZ, vertexMaxZ;
            vertexMinZ = vertexMaxZ = triangle.v[0].Z;

            float X, Y, Z;
            for (int i = 1; i < 3; ++i)
            {
                X = triangle.v[i].X;
                Y = triangle.v[i].Y;
                Z = triangle.v[i].Z;

                if (X < vertexMinX) vertexMinX = X;
                if (X > vertexMaxX) vertexMaxX = X;

                if (Y < vertexMinY) vertexMinY = Y;
                if (Y > vertexMaxY) vertexMaxY = Y;

                if (Z < vertexMinZ) vertexMinZ = Z;
                if (Z > vertexMaxZ) vertexMaxZ = Z;
            }

            if (vertexMinX > aabbMax.X || vertexMaxX < aabbMin.X ||
                vertexMinY > aabbMax.Y || vertexMaxY < aabbMin.Y ||
                vertexMinZ > aabbMax.Z || vertexMaxZ < aabbMin.Z)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Appends one triangle per polygon of meshData to triangleList. Each vertex is transformed
        /// by offset, added to boundingBox before scaling, and then multiplied by scale. Only the
        /// first three indices of each polygon are used. Normals come from the first geometry layer
        /// and are looked up by vertex index, so they must be stored per control point.
        /// </summary>
        private static void extractTrianglesFromMesh(ref List<Triangle> triangleList, SceneNode mesh, MeshData meshData,
            Matrix34 offset, float scale, ref GltfBoundingBox boundingBox)
        {
            GeometryLayerData geo = meshData.GeometryLayerData[0];

            List<Float3> vertices = new List<Float3>();

            foreach (Float4 vertex in meshData.Vertices)
            {
                // The W component of the stored vertex is dropped.
                Float3 p = vertex.XYZ;
                p = Matrix34.Transform(offset, p);
                boundingBox.AddPoint(p);
                p *= scale;
                vertices.Add(p);
            }

            foreach (PolygonData poly in meshData.Polygons)
            {
                Triangle t = new Triangle(vertices[poly.VertexIndices[0]],
                    vertices[poly.VertexIndices[1]],
                    vertices[poly.VertexIndices[2]],
                    geo.Normals.Data[poly.VertexIndices[0]].XYZ,
                    geo.Normals.Data[poly.VertexIndices[1]].XYZ,
                    geo.Normals.Data[poly.VertexIndices[2]].XYZ);
                triangleList.Add(t);
            }
        }

        /// <summary>
        /// The cheap bounds check runs first, and only triangles that pass it get the exact test.
        /// Matches are appended, not replaced.
        /// </summary>
        private static void findTrianglesInAABB(List<Triangle> meshTriangles, Float3 aabbMin, Float3 aabbMax,
            ref List<Triangle> intersecting_triangles)
        {
            foreach (Triangle triangle in meshTriangles)
            {
                if (collide_triangle_bounding_box(aabbMin, aabbMax, triangle))
                {
                    if (collide_triangle_exact(aabbMin, aabbMax, triangle))
                    {
                        intersecting_triangles.Add(triangle);
                    }
                }
            }
        }



        /// <summary>
        /// Result of decal generation. Vertices, Normals and TextureCoords are parallel arrays
        /// indexed by the same vertex index.
        /// </summary>
        public class Decal
        {
            public Float3[] Vertices;
            public Float3[] Normals;
            public Float2[] TextureCoords;

            /// <summary>
            /// Consecutive triples of indices into the vertex arrays, one triple per triangle.
            /// </summary>
            public int[] Triangles;

            /// <summary>
            /// Returns null when Vertices is null. Otherwise Normals, TextureCoords and Triangles
            /// must also be set. Vertices are stored with W = 0, and each index triple becomes one
            /// polygon. Normals and UVs are mapped per control point with direct references; a
            /// material, if given, applies to the whole mesh.
            /// </summary>
            public MeshData CreateMeshData(string name, MaterialData material = null)
            {
                if (Vertices == null)
                    return null;
                MeshData meshData = new MeshData();
                meshData.Vertices.Capacity = Vertices.Length;
                meshData.Polygons.Capacity = Triangles.Length / 3;

                foreach (var vertex in Vertices)
                {
                    meshData.Vertices.Add(new Float4(vertex, 0));
                }

                for (int i = 0; i < Triangles.Length; i += 3)
                {
                    PolygonData polygon = new PolygonData();
                    polygon.VertexIndices.Add(Triangles[i]);
                    polygon.VertexIndices.Add(Triangles[i + 1]);
                    polygon.VertexIndices.Add(Triangles[i + 2]);
                    meshData.Polygons.Add(polygon);
                }

                GeometryLayerData glod = new GeometryLayerData();
                glod.Normals = new LayerElementData<Float4>(LayerMappingModeType.ControlPoint,
                    LayerReferenceModeType.Direct, Normals.Length);
                foreach (var normal in Normals)
                {
                    glod.Normals.Data.Add(new Float4(normal, 0));
                }

                glod.TextureCoordinates = new LayerElementData<Float2>(LayerMappingModeType.ControlPoint,
                    LayerReferenceModeType.Direct, TextureCoords.Length);
                foreach (Float2 tc in TextureCoords)
                {
                    glod.TextureCoordinates.Data.Add(tc);
                }

                if (material != null)
                {
                    glod.Materials = new LayerElementData<MaterialData>(LayerMappingModeType.AllSame,
                        LayerReferenceModeType.Direct);
                    glod.Materials.Data.Add(material);
                }

                meshData.GeometryLayerData.Add(glod);

                return meshData;
            }

            // Get the mesh ID, which is also the index in the parent mesh bank property
            public int CreateMesh(string name, GltfScene scene, int materialID)
                {
                    // No material is passed here; materialID is applied to each primitive below
                    // instead.
                    MeshData md = CreateMeshData(name);
                    int returnValue = -1;

                    GltfMeshBank.ProcessMeshData procData = new GltfMeshBank.ProcessMeshData();
                    scene.mMeshBank.ProcessMesh(name, md, procData, false);

                    if (procData.mPrimitives != null && procData.mBuffer != null)
                    {
                        GltfMesh mesh = new GltfMesh();
                        // The new mesh's ID is the number of meshes before it is added, and it is
                        // stored under that key.
                        mesh.mID = scene.mMeshes.Count;
                        scene.mMeshes[mesh.mID] = mesh;
                        mesh.mBuffer = procData.mBuffer;
                        returnValue = mesh.mID;
                        foreach (GltfPrimitive p in procData.mPrimitives)
                        {
                            // Each primitive is cloned, and the clone gets materialID.
                            GltfPrimitive prim = p.Clone();
                            mesh.mPrimitives.Add(prim);
                            prim.mMaterialID = materialID;
                        }
                    }

                    // -1 when mesh processing produced no primitives or no buffer.
                    return returnValue;
                }

            }

            /// <summary>
            /// Triangle with its corner positions, the source mesh's per-corner normals in n, and a
            /// face normal.
            /// </summary>
            public class Triangle
            {
                /// <summary>
                /// Unit face normal from (v1-v0)×(v2-v0), so it follows the right-hand rule over
                /// the winding. The parameterless constructor leaves it zero.
                /// </summary>
                public Float3 normal;
                public Float3[] v = new Float3[3];
                public Float3[] n = new Float3[3];

                public Triangle()
                {
                }

                public Triangle(Float3 v1, Float3 v2, Float3 v3, Float3 n1, Float3 n2, Float3 n3)
                {
                    v[0] = v1;
                    v[1] = v2;
                    v[2] = v3;
                    normal = Float3.Cross(v[1] - v[0], v[2] - v[0]);
                    normal = normal.Normalized();

                    n[0] = n1;
                    n[1] = n2;
                    n[2] = n3;
                }
            }


            /// <summary>
            /// A merged output vertex. normal accumulates area-weighted face normals and is
            /// normalized when the decal is built. uvCoord stays (-1,-1) until it is assigned.
            /// isEdge marks points created by clipping rather than original triangle corners.
            /// </summary>
            public class UniquePoint
            {
                public Float3 p;
                public Float3 normal;
                public Float2 uvCoord;
                public bool isEdge;

                public UniquePoint(Float3 vertex, bool edge)
                {
                    p = vertex;
                    uvCoord.X = uvCoord.Y = -1;
                    isEdge = edge;
                }
            }

            /// <summary>
            /// One clipped polygon. points holds indices into the unique-point list in clip order,
            /// and norm is the source triangle's face normal.
            /// </summary>
            public class DecalPolygon
            {
                public Float3 norm;
                public List<int> points = new List<int>();

                public DecalPolygon(Float3 normal)
                {
                    norm = normal;
                }
            }


            public static class DecalGenerator
            {
                /// <summary>
                /// Clips every triangle by every plane in turn, dropping near-duplicate points
                /// after each cut. On the last plane it records whether each point is a new clip
                /// point or an original corner. Polygons with at least three points get a
                /// DecalPolygon, and those of their points within distanceLimit of pos are merged
                /// into uniquePoints. Points farther away are left out of the polygon's index list.
                /// </summary>
                private static void CutPlanes(List<Triangle> triangles, Float4[] edgePlanes,
                    Float3 pos, float distanceLimit,
                    List<UniquePoint> uniquePoints, List<DecalPolygon> finalPolys)
                {
                    int numCutPlanes = edgePlanes.Length;
                    List<Float3> clippedVectors = new List<Float3>();
                    // Scratch buffers are reused across all triangles and planes;
                    // plane_clip_polygon overwrites them from index 0 on each call.
                    Float3[] _tempClipped = new Float3[MAX_CLIPPED_POINTS];
                    bool[] edgeFlags = new bool[MAX_CLIPPED_POINTS];

                    foreach (Triangle t in triangles)
                    {
                        clippedVectors.Clear();
                        clippedVectors.Add(t.v[0]);
                        clippedVectors.Add(t.v[1]);
                        clippedVectors.Add(t.v[2]);
                        Float3 tnorm = t.normal;

                        Float3 polyNorm = tnorm * 1f;

                        for (int j = 0; j < numCutPlanes; j++)
                        {
                            // Once a cut removes everything, the list stays empty and the
                            // remaining planes are skipped.
                            if (clippedVectors.Count > 0)
                            {
                                // ToArray takes a snapshot because clippedVectors is cleared and
                                // refilled from _tempClipped straight after.
                                int count = plane_clip_polygon(edgePlanes[j], clippedVectors.ToArray(),
                                    clippedVectors.Count, ref _tempClipped);
                                clippedVectors.Clear();

                                int edgeFlagCount = 0;
                                for (int k = 0; k < count; k++)
                                {
                                    Float3 v = _tempClipped[k];
                                    if (!isDuplicate(clippedVectors, v))
                                    {
                                        clippedVectors.Add(v);

                                        // Edge flags are only written on the last plane. Because
                                        // the index advances only for kept points, edgeFlags[j]
                                        // lines up with clippedVectors[j].
                                        if (j == numCutPlanes - 1)
                                        {
                                            if ((v - t.v[0]).Magnitude() < VEC_EPSILON ||
                                                (v - t.v[1]).Magnitude() < VEC_EPSILON ||
                                                (v - t.v[2]).Magnitude() < VEC_EPSILON)
                                            {
                                                edgeFlags[edgeFlagCount] = false;
                                            }
                                            else
                                            {
                                                edgeFlags[edgeFlagCount] = true;
                                            }
                                        }

                                        edgeFlagCount++;
                                    }
                                }
                            }
                        }

                        if (clippedVectors.Count >= 3)
                        {
                            finalPolys.Add(new DecalPolygon(polyNorm));
                            // This holds the point count n, taken before the two wrap-around
                            // copies are appended.
                            int numTriangles = clippedVectors.Count;
                            double area = 1;
                            if (clippedVectors.Count >= 3)
                            {
                                // Appends the first two points so that area3D_Polygon can read
                                // V[n] and V[n+1].
                                clippedVectors.Add(clippedVectors[0]);
                                clippedVectors.Add(clippedVectors[1]);
                                area = area3D_Polygon(numTriangles, clippedVectors.ToArray(), tnorm);
                            }

                            // The bound of Count - 2 skips the two appended wrap-around copies.
                            for (int j = 0; j < clippedVectors.Count - 2; j++)
                            {
                                Float3 v = clippedVectors[j];

                                float dist = (v - pos).Magnitude();
                                if (dist < distanceLimit)
                                {
                                    // Pre-set to Count, so a new point keeps the index of the slot
                                    // it is appended to.
                                    int duplicateIndex = uniquePoints.Count;
                                    if (!isDuplicate(uniquePoints, v, ref duplicateIndex))
                                    {
                                        uniquePoints.Add(new UniquePoint(v, edgeFlags[j]));
                                    }

                                    // Area weighting lets larger faces dominate shared normals.
                                    // For example, areas 2 and 1 with normals (0,0,1) and (1,0,0)
                                    // sum to (1,0,2) before normalizing.
                                    uniquePoints[duplicateIndex].normal += polyNorm * (float)area;
                                    finalPolys[finalPolys.Count - 1].points.Add(duplicateIndex);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Planar decal. It gathers all target triangles at 1000 times world scale, keeps
                /// those touching a cube around the decal centre, and clips them by six planes
                /// forming the decal box. It then projects the points to get UVs, fan-triangulates,
                /// and scales back to world space. Returns null when no triangle touches the cube
                /// or when clipping leaves nothing.
                /// </summary>
                public static Decal createDecal(List<KeyValuePair<SceneNode, SceneNodeData>> targets,
                    DecalData decalData, ISceneProvider sceneProvider, float thickness)
                {
                    // Working at 1000 times scale makes the fixed VEC_EPSILON tolerances 1000
                    // times finer in world terms; the geometry is divided back at the end.
                    float INTERNAL_SCALE = 1000f;

                    List<UniquePoint> uniquePoints = new List<UniquePoint>();

                    List<Triangle> clippedTriangles = new List<Triangle>();
                    List<DecalPolygon> finalPolygons = new List<DecalPolygon>();

                    List<Triangle> targetTriangles = new List<Triangle>();

                    Matrix34 decalProjection = decalData.WorldSpaceProjection;
                    // The magnitudes of A and C are used as half-extents, B only for its
                    // direction, and D as the centre.
                    Float3 width = decalProjection.A;
                    Float3 normal = decalProjection.B;
                    Float3 height = decalProjection.C;

                    float halfWidth = width.Magnitude() * INTERNAL_SCALE;
                    float halfHeight = height.Magnitude() * INTERNAL_SCALE;

                    width = width.Normalized();
                    height = height.Normalized();
                    Float3 depth = normal.Normalized();
                    // dN is width × height and becomes the z axis of the UV frame, while depth,
                    // taken from B, orients the front and back clip planes.
                    Float3 dN = Float3.Cross(width, height);
                    Float3 pos = decalProjection.D * INTERNAL_SCALE;

                    // Calculate a more precise distance for culling faces
                    float distanceLimit = Math.Max(halfWidth, halfHeight);
                    // get bounding box of world
                    GltfBoundingBox bbox = new GltfBoundingBox();

                    foreach (var kvp in targets)
                    {
                        var node = kvp.Key;
                        var data = kvp.Value;
                        var meshData = data.MeshData;
                        Matrix34 localTransform =
                            TransformationDataUtility.CalculateLocalTransformationMatrix(data.LocalTransformationData);
                        Matrix34 globalTransform =
                            TransformationDataUtility.CalculateGlobalTransformationMatrix(node, sceneProvider);
                        // This will apply scale to the extracted triangles
                        extractTrianglesFromMesh(ref targetTriangles, node, meshData,
                            globalTransform, INTERNAL_SCALE, ref bbox);
                    }

                    // GET THE AABB TOUCHED BY THE DECAL
                    Float3 aabbMin = pos + new Float3(-distanceLimit, -distanceLimit, -distanceLimit);
                    // A cube of half side distanceLimit around the decal centre.
                    Float3 aabbMax = pos + new Float3(distanceLimit, distanceLimit, distanceLimit);

                    // FIND THE TRIANGLES INTERSECTING THE AABB
                    findTrianglesInAABB(targetTriangles, aabbMin, aabbMax, ref clippedTriangles);

                    // If nothing was found, stop here
                    if (clippedTriangles.Count == 0)
                    {
                        return null;
                    }

                    // CREATE PLANES OFFSET BY DEPTH
                    Float4[] edgePlanes = new Float4[6];
                    Float3[] planeCenters = new Float3[6];
                    Float3[] planeNormals = new Float3[6];
                    {
                        planeNormals[0] = depth;
                        planeNormals[1] = -depth;
                        planeNormals[2] = width;
                        planeNormals[3] = -width;
                        planeNormals[4] = height;
                        planeNormals[5] = -height;

                        // 2√2 × distanceLimit; for example, 500 gives about 1414. CutPlanes leaves
                        // out of the polygons any point farther than this from pos.
                        double diag = Math.Sqrt(distanceLimit * distanceLimit + distanceLimit * distanceLimit) * 2;

                        planeCenters[0] = pos + planeNormals[0] * distanceLimit;
                        planeCenters[1] = pos + planeNormals[1] * distanceLimit;

                        planeCenters[2] = pos + planeNormals[2] * halfWidth;
                        planeCenters[3] = pos + planeNormals[3] * halfWidth;

                        planeCenters[4] = pos + planeNormals[4] * halfHeight;
                        planeCenters[5] = pos + planeNormals[5] * halfHeight;

                        for (int i = 0; i < 6; ++i)
                        {
                            edgePlanes[i] = new Float4(planeNormals[i].X, planeNormals[i].Y, planeNormals[i].Z,
                                Float3.Dot(planeCenters[i], planeNormals[i]));
                        }

                        CutPlanes(clippedTriangles, edgePlanes, pos, (float)diag, uniquePoints, finalPolygons);

                        if (finalPolygons.Count == 0)
                        {
                            return null;
                        }
                    }


                    // r is built from the decal frame (width, negated height, negated dN) and a
                    // fixed frame with the same z flip. The X and Y of a point rotated by r serve
                    // as its raw U and V.
                    Float3 z = dN;
                    Float3 x = width;
                    x = x.Normalized();
                    Float3 y = -height;
                    y = y.Normalized();
                    Quaternion a = new Quaternion(x, y, -z);
                    Quaternion b = new Quaternion(new Float3(1, 0, 0), new Float3(0, 1, 0), new Float3(0, 0, -1));
                    a.normalise();
                    b.normalise();
                    Quaternion r = (a.UnitInverse() * b);
                    r.normalise();

                    // Projecting the centre as well lets UVs be measured relative to the decal
                    // centre.
                    Float3 projected = r * pos;
                    Float2 centerUV = new Float2(projected.X, projected.Y);

                    foreach (UniquePoint u in uniquePoints)
                    {
                        Float3 alignedPoint = r * u.p;
                        Float2 alignedUV = new Float2(alignedPoint.X, alignedPoint.Y);
                        u.uvCoord = alignedUV;
                    }

                    foreach (UniquePoint up in uniquePoints)
                    {
                        Float2 uv = up.uvCoord;
                        float DEFAULT_T_LOW = 0;
                        float DEFAULT_T_HIGH = 1f;
                        // The offset from the centre is divided by the full width or height and
                        // shifted by 0.5. For example, 250 internal units sideways with halfWidth
                        // 500 gives 250/1000 + 0.5 = 0.75. Values are then clamped to [0, 1].
                        float uScaled = (uv.X - centerUV.X) / (2 * halfWidth) + 0.5f;
                        float vScaled = (uv.Y - centerUV.Y) / (2 * halfHeight) + 0.5f;
                        if (uScaled < DEFAULT_T_LOW)
                        {
                            uScaled = DEFAULT_T_LOW;
                        }
                        else if (uScaled > DEFAULT_T_HIGH)
                        {
                            uScaled = DEFAULT_T_HIGH;
                        }

                        if (vScaled < DEFAULT_T_LOW)
                        {
                            vScaled = DEFAULT_T_LOW;
                        }
                        else if (vScaled > DEFAULT_T_HIGH)
                        {
                            vScaled = DEFAULT_T_HIGH;
                        }

                        up.uvCoord.X = uScaled;
                        // V is flipped, so the decal's top maps to V = 0.
                        up.uvCoord.Y = 1.0f - vScaled;
                    }

                    // if we made it this far, we can create the decal
                    Decal decal = new Decal();
                    decal.Vertices = new Float3[uniquePoints.Count];
                    decal.Normals = new Float3[uniquePoints.Count];
                    decal.TextureCoords = new Float2[uniquePoints.Count];
                    int duCount = 0;
                    // Accumulated normals are normalized here, and each unique point is copied
                    // into the same index of the parallel output arrays.
                    foreach (UniquePoint du in uniquePoints)
                    {
                        du.normal = du.normal.Normalized();
                        decal.Vertices[duCount] = du.p;
                        decal.TextureCoords[duCount] = du.uvCoord;
                        decal.Normals[duCount] = du.normal;
                        duCount++;
                    }

                    // Fan triangulation of each polygon's index list. For k points it emits
                    // (0,1,2), (0,2,3) and so on up to (0,k-2,k-1), giving k-2 triangles. j1-j0
                    // and j2-j0 are offsets within the current polygon, so advancing j0 between
                    // polygons does not change them. For example, k = 4 yields (0,1,2) at i = 3
                    // and (0,2,3) at i = 4.
                    int j0 = 0;
                    int j1 = 0;
                    int j2 = 0;
                    List<int> tris = new List<int>();
                    foreach (DecalPolygon dp in finalPolygons)
                    {
                        Float3 currentNormal = dp.norm;
                        // Polygons left with fewer than three indices, because some of their
                        // points were farther than the distance limit, emit no triangles.
                        if (dp.points.Count >= 3)
                        {
                            j1 = j0 + 1;
                            j2 = j1 + 1;
                            int i = 0;
                            foreach (int p in dp.points)
                            {
                                if (i >= 3)
                                {
                                    j1++;
                                    j2++;
                                    int i0 = dp.points[0];
                                    int i1 = dp.points[j1 - j0];
                                    int i2 = dp.points[j2 - j0];
                                    tris.Add(i0);
                                    tris.Add(i1);
                                    tris.Add(i2);
                                }

                                i++;

                                if (i == 3)
                                {
                                    int i0 = dp.points[0];
                                    int i1 = dp.points[j1 - j0];
                                    int i2 = dp.points[j2 - j0];
                                    tris.Add(i0);
                                    tris.Add(i1);
                                    tris.Add(i2);
                                }
                            }

                            j0 = j2 + 1;
                        }
                    }

                    decal.Triangles = tris.ToArray();

                    // bring back to world
                    float descale = 1f / INTERNAL_SCALE;
                    float offsetThickness = thickness * decalData.SortIndex;
                    for (int i = 0; i < decal.Vertices.Length; ++i)
                    {
                        decal.Vertices[i] *= descale;
                        // offset from surface
                        decal.Vertices[i] += (decal.Normals[i]) * offsetThickness;
                    }

                    return decal;
                }


                /// <summary>
                /// Cylindrical decal at world scale. It uses only targets[0], which must exist,
                /// centres the decal on that target's bounding-box centroid shifted along the
                /// height axis, and cuts only with two planes across the axis, so the decal wraps
                /// all the way round. U comes from the arc length around the axis and V from the
                /// distance along it; neither is clamped.
                /// </summary>
                public static Decal createCylindricalDecal(List<KeyValuePair<SceneNode, SceneNodeData>> targets,
                    DecalData decalData, ISceneProvider sceneProvider, float thickness)
                {
                    const float INTERNAL_SCALE = 1f;

                    Decal decal = null;
                    List<UniquePoint> uniquePoints = new List<UniquePoint>();

                    List<Triangle> baseTriangleList = new List<Triangle>();
                    List<DecalPolygon> finalPolygons = new List<DecalPolygon>();

                    List<Triangle> targetTriangles = new List<Triangle>();

                    // The mapping matrix's axes are normalized into the frame used for clipping
                    // and UVs, while their lengths are read separately as radius and height by the
                    // helpers.
                    Matrix34 decalProjection = GetCylindricalMappingProjectionMatrix(decalData);
                    // have to do normalize here since we want magnitude to be different from radius after we shear
                    Float3 width = decalProjection.A.Normalized();
                    Float3 height = decalProjection.B.Normalized();
                    Float3 depth = decalProjection.C.Normalized();

                    // radius is the arc length covered by one decal width, and halfHeight is the
                    // decal's extent along the axis. Both come from the tiling and scale settings
                    // of decalData.
                    float radius = GetCylindricalDecalWidth(decalData);
                    float halfHeight = GetCylindricalDecalHeight(decalData);

                    float totalRadius = GetCylindricalMappingProjectionRadius(decalData);
                    float totalHeight = GetCylindricalMappingProjectionHeight(decalData);

                    // get bounding box of world
                    GltfBoundingBox bbox = new GltfBoundingBox();

                    // WE ONLY SUPPORT 1 TARGET FOR CYLINDRICAL MAPPING (RADIUS CALCULATION SCALING)
                    var kvp = targets[0];
                    {
                        var node = kvp.Key;
                        var data = kvp.Value;
                        var meshData = data.MeshData;
                        Matrix34 localTransform =
                            TransformationDataUtility.CalculateLocalTransformationMatrix(data.LocalTransformationData);
                        Matrix34 globalTransform =
                            TransformationDataUtility.CalculateGlobalTransformationMatrix(node, sceneProvider);
                        // This will apply scale to the extracted triangles
                        extractTrianglesFromMesh(ref targetTriangles, node, meshData, globalTransform,
                            INTERNAL_SCALE, ref bbox);
                    }


                    // GET CENTER POINT
                    bbox.ComputeCentroid();
                    // height offset along axis of mapping
                    Float3 decalCenter = bbox.mCentroid + height * decalData.ProjectionMappingHeight * 0.5f;
                    // SHIFT
                    decalCenter += height * decalData.ShiftT * halfHeight;

                    Float3 pos = decalCenter;
                    // The two cut planes sit at ±depthOffset along the axis, so the kept band is
                    // |halfHeight| tall. For example, halfHeight 2 puts the planes at ±1.
                    float depthOffset = Math.Abs(halfHeight) * 0.5f;
                    // This box spans the float range around pos, so the coarse bounds check passes
                    // for any finite triangle.
                    Float3 aabbMin = pos + new Float3(float.MinValue, float.MinValue, float.MinValue);
                    Float3 aabbMax = pos + new Float3(float.MaxValue, float.MaxValue, float.MaxValue);
                    // FIND THE TRIANGLES INTERSECTING THE AABB
                    findTrianglesInAABB(targetTriangles, aabbMin, aabbMax, ref baseTriangleList);

                    // If nothing was found, stop here
                    if (baseTriangleList.Count == 0)
                    {
                        return null;
                    }

                    // CREATE PLANES OFFSET BY DEPTH
                    Float4[] edgePlanes = new Float4[2];
                    Float3[] planeCenters = new Float3[2];
                    Float3[] planeNormals = new Float3[2];
                    {
                        // just y, depth buffer for cutting off the cylindrical shape
                        planeNormals[0] = height;
                        planeNormals[1] = -height;

                        // The largest float value, so the CutPlanes distance limit excludes no
                        // point.
                        double diag = 3.402823466E+38;
                        // max radius
                        planeCenters[0] = pos + planeNormals[0] * depthOffset;
                        planeCenters[1] = pos + planeNormals[1] * depthOffset;

                        for (int i = 0; i < 2; ++i)
                        {
                            edgePlanes[i] = new Float4(planeNormals[i].X, planeNormals[i].Y, planeNormals[i].Z,
                                Float3.Dot(planeCenters[i], planeNormals[i]));
                        }

                        CutPlanes(baseTriangleList, edgePlanes, pos, (float)diag, uniquePoints, finalPolygons);

                        if (finalPolygons.Count == 0)
                        {
                            return null;
                        }
                    }

                    // if we made it this far, we can create the decal
                    decal = new Decal();
                    decal.Vertices = new Float3[uniquePoints.Count];
                    decal.Normals = new Float3[uniquePoints.Count];
                    decal.TextureCoords = new Float2[uniquePoints.Count];
                    int count = 0;
                    foreach (UniquePoint u in uniquePoints)
                    {
                        u.normal = u.normal.Normalized();
                        // U follows the arc around the axis, one decal width per unit; V runs
                        // along the axis over the decal height. Both are 0.5 at pos.
                        Float3 d = u.p - pos;
                        // atan2 gives the angle around the axis measured from depth, in the range
                        // -π to π, and U is its arc length divided by the decal width. For
                        // example, angle π/2 with totalRadius 1 gives an arc of about 1.571; with
                        // radius 1.571 (TileS·PreScaleS = 4) U is 1.5.
                        u.uvCoord.X = GetArcLength(totalRadius, (float)Math.Atan2(Float3.Dot(d, width), Float3.Dot(d, depth))) / radius + 0.5f;
                        // A negative halfHeight from FlipT reverses V's direction.
                        u.uvCoord.Y = Float3.Dot(d, height) / halfHeight + 0.5f;
                        decal.Vertices[count] = u.p;
                        decal.TextureCoords[count] = u.uvCoord;
                        decal.Normals[count] = u.normal;
                        count++;
                    }

                    int j0 = 0;
                    int j1 = 0;
                    int j2 = 0;
                    List<int> tris = new List<int>();
                    foreach (DecalPolygon dp in finalPolygons)
                    {
                        // Same fan triangulation as the planar generator: k indices give k-2
                        // triangles sharing the polygon's first point.
                        Float3 currentNormal = dp.norm;
                        if (dp.points.Count >= 3)
                        {
                            j1 = j0 + 1;
                            j2 = j1 + 1;
                            int i = 0;
                            foreach (int p in dp.points)
                            {
                                if (i >= 3)
                                {
                                    j1++;
                                    j2++;
                                    int i0 = dp.points[0];
                                    int i1 = dp.points[j1 - j0];
                                    int i2 = dp.points[j2 - j0];
                                    tris.Add(i0);
                                    tris.Add(i1);
                                    tris.Add(i2);
                                }

                                i++;

                                if (i == 3)
                                {
                                    int i0 = dp.points[0];
                                    int i1 = dp.points[j1 - j0];
                                    int i2 = dp.points[j2 - j0];
                                    tris.Add(i0);
                                    tris.Add(i1);
                                    tris.Add(i2);
                                }
                            }

                            j0 = j2 + 1;
                        }
                    }

                    decal.Triangles = tris.ToArray();

                    // bring back to world
                    float descale = 1f / INTERNAL_SCALE;
                    // The scale here is 1, so only the normal offset of thickness times SortIndex
                    // changes the positions.
                    float offsetThickness = thickness * decalData.SortIndex;
                    for (int i = 0; i < decal.Vertices.Length; ++i)
                    {
                        decal.Vertices[i] *= descale;
                        // offset from surface
                        decal.Vertices[i] += (decal.Normals[i]) * offsetThickness;
                    }

                    return decal;
                }
            }


            public class DecalsMesh
            {
                List<Triangle> meshTriangles = new List<Triangle>();

                public DecalsMesh(SceneNodeData mesh, Float3 scale)
                {
                }

                public void initialize(SceneNodeData mesh, Float3 scale)
                {
                }

                public void findTrianglesInAABB(Float3 aabbMin, Float3 aabbMax, List<Triangle> triangles)
                {
                }
            }


            /// <summary>
            /// angleIn is in radians, and the formula reduces to angleIn × radiusIn. For example,
            /// radius 2 and angle π give about 6.283.
            /// </summary>
            public static float GetArcLength(float radiusIn, float angleIn)
            {
                // Circumference = 2 π r
                float circumference = 2 * (float)Math.PI * radiusIn;

                // Arc Length = θ/360 x 2 π r = θ/360 x circumference
                return angleIn / (2 * (float)Math.PI) * circumference;
            }

            /// <summary>
            /// Inverse of GetArcLength, returning the angle in radians for a given arc length.
            /// </summary>
            public static float GetAngleForDesiredArcLength(float radiusIn, float lengthIn)
            {
                return lengthIn / radiusIn;
            }

            /// <summary>
            /// Composes a -0.5 Y translation and a scale of (0.5, ProjectionMappingHeight, 0.5)
            /// with the decal's world projection. The helpers below read the lengths of C and B as
            /// radius and height.
            /// </summary>
            private static Matrix34 GetCylindricalMappingProjectionMatrix(DecalData decal)
            {
                Matrix34 originalProjection = decal.WorldSpaceProjection;
                // offset Y by half for construction and to deal with PivotT=0.5
                return Matrix34.BuildTranslationMatrix(new Float3(0, -0.5f, 0)) *
                       Matrix34.BuildScaleMatrix(new Float3(0.5f, decal.ProjectionMappingHeight, 0.5f)) *
                       originalProjection;
            }

            private static float GetCylindricalMappingProjectionRadius(DecalData decal)
            {
                var projection = GetCylindricalMappingProjectionMatrix(decal);
                // The radius is the length of the C axis.
                return projection.C.Magnitude();
            }

            /// <summary>
            /// Arc length of one tile: the full circle of 2π divided by TileS·PreScaleS. For
            /// example, radius 0.5 with TileS 2 and PreScaleS 1 gives angle π and width about
            /// 1.571.
            /// </summary>
            private static float GetCylindricalDecalWidth(DecalData decal)
            {
                float radius = GetCylindricalMappingProjectionRadius(decal);
                float desiredS = 2 * (float)Math.PI;
                // 2 pi / tiles
                float angleIn = desiredS / (decal.TileS * decal.PreScaleS);
                return GetArcLength(radius, angleIn);
            }

            private static float GetCylindricalMappingProjectionHeight(DecalData decal)
            {
                var projection = GetCylindricalMappingProjectionMatrix(decal);
                // The height is the length of the B axis.
                return projection.B.Magnitude();
            }

            /// <summary>
            /// Computed as 2/(TileT·PreScaleT, negated when FlipT is set) times the mapping height
            /// times ProjectionMappingHeight. For example, height 3, TileT 1, PreScaleT 2, no flip
            /// and ProjectionMappingHeight 1.5 give 3·1·1.5 = 4.5.
            /// </summary>
            private static float GetCylindricalDecalHeight(DecalData decal)
            {
                float flippedTScale = decal.PreScaleT * (decal.FlipT == true ? -1 : 1);
                var totalHeight = GetCylindricalMappingProjectionHeight(decal);
                // v goes from 0 -> 1 or -1 -> 0
                float desiredT = 2;
                var normT = desiredT / (decal.TileT * flippedTScale);
                return totalHeight * normT * decal.ProjectionMappingHeight;
            }

            /// <summary>
            /// Half the tile period, 1/(TileT·PreScaleT)/2, is subtracted from the pivot shift
            /// ShiftT/PreScaleT, which is scaled by cos(Rotation) with Rotation in radians. For
            /// example, TileT 1, PreScaleT 1, ShiftT 0.2 and Rotation 0 give 0.2 - 0.5 = -0.3.
            /// </summary>
            private static float GetCylindricalOffsetAlongAxis(DecalData decal)
            {
                float halfPeriod = (1.0f / (decal.TileT * decal.PreScaleT)) / 2;
                float pivotOffset = decal.ShiftT / decal.PreScaleT;
                float dotDir = (float)Math.Cos(decal.Rotation);
                var shiftOffset = dotDir * pivotOffset;
                return shiftOffset - halfPeriod;
            }
        }
    }
