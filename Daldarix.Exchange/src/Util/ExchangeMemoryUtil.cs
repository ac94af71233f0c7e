/*
 * Roughly estimates the managed memory held by mesh and NURBS surface data. Each estimate adds
 * fixed header constants for objects, arrays and lists to per-element byte counts and recurses
 * through nested lists. Any null object or list counts as a single reference. EstimateListBytes
 * picks its formula from the list's runtime element type and throws NotSupportedException for any
 * type it does not handle. Only the two public extension methods are entry points.
 */
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Tessellation.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Daldarix.Exchange.Util
{
    public static class ExchangeMemoryUtil
    {
        /// <summary>
        /// Fixed per-header byte approximations used in every estimate; they are not measured at
        /// runtime.
        /// </summary>
        private const long REFERENCE_SIZE = 8;
        private const long OBJECT_SIZE = 24;
        private const long ARRAY_SIZE = 36;
        private const long LIST_SIZE = 56;

        public static long EstimateBytes(this MeshData meshData)
        {
            if (meshData == null)
            {
                return REFERENCE_SIZE;
            }

            // Adds the three lists, two bools and a fixed 16 bytes to the object header.
            return OBJECT_SIZE +
                EstimateListBytes(meshData.Vertices) +
                EstimateListBytes(meshData.Polygons) +
                EstimateListBytes(meshData.GeometryLayerData) +
                sizeof(bool) +
                16 +
                sizeof(bool);
        }

        public static long EstimateBytes(this NurbsSurfaceData nurbsSurfaceData)
        {
            if (nurbsSurfaceData == null)
            {
                return REFERENCE_SIZE;
            }

            // Treats the control vertices as a jagged array of 16 bytes per vertex, and knots as 4
            // bytes each; for example, CvCountU 2 and CvCountV 3 give 36 + 2 × (36 + 48) = 204
            // bytes for the vertex grid.
            return OBJECT_SIZE +
                (ARRAY_SIZE + (nurbsSurfaceData.CvCountU * (ARRAY_SIZE + (nurbsSurfaceData.CvCountV * 4 * 4)))) +
                (ARRAY_SIZE + (nurbsSurfaceData.KnotCountU * 4)) +
                (ARRAY_SIZE + (nurbsSurfaceData.KnotCountV * 4)) +
                EstimateListBytes(nurbsSurfaceData.TrimRegions) +
                EstimateListBytes(nurbsSurfaceData.GeometryLayerData) +
                sizeof(bool) +
                sizeof(bool) +
                sizeof(bool) +
                sizeof(bool) +
                16;
        }

        private static long EstimateBytes(NurbsSurfaceData.NurbsCurveData nurbsCurveData)
        {
            if (nurbsCurveData == null)
            {
                return REFERENCE_SIZE;
            }

            // Counts 12 bytes per control vertex and 4 per knot, each in its own array, plus one
            // bool and two ints.
            return OBJECT_SIZE +
                (ARRAY_SIZE + (nurbsCurveData.Cvs.Length * 3 * 4)) +
                (ARRAY_SIZE + (nurbsCurveData.Knots.Length * 4)) +
                sizeof(bool) +
                sizeof(int) +
                sizeof(int);
        }

        private static long EstimateBytes(GeometryLayerData geometryLayerData)
        {
            if (geometryLayerData == null)
            {
                return REFERENCE_SIZE;
            }

            // Sums the six layer elements, each of which falls back to a single reference when
            // null.
            return OBJECT_SIZE +
                EstimateBytes(geometryLayerData.Normals) +
                EstimateBytes(geometryLayerData.Tangents) +
                EstimateBytes(geometryLayerData.TextureCoordinates) +
                EstimateBytes(geometryLayerData.VertexColors) +
                EstimateBytes(geometryLayerData.Materials) +
                EstimateBytes(geometryLayerData.Groups);
        }

        private static long EstimateBytes<T>(LayerElementData<T> layerElementData)
        {
            if (layerElementData == null)
            {
                return REFERENCE_SIZE;
            }

            // Marshal.SizeOf of each enum's underlying integer type adds 4 bytes apiece for
            // int-backed enums.
            return OBJECT_SIZE +
                Marshal.SizeOf(Enum.GetUnderlyingType(typeof(LayerMappingModeType))) +
                Marshal.SizeOf(Enum.GetUnderlyingType(typeof(LayerReferenceModeType))) +
                EstimateListBytes(layerElementData.Data) +
                EstimateListBytes(layerElementData.DataIndices);
        }

        private static long EstimateBytes(GroupData groupData)
        {
            if (groupData == null)
            {
                return REFERENCE_SIZE;
            }

            // Counts two bytes per UTF-16 character of the name.
            return OBJECT_SIZE + (groupData.Name.Length * sizeof(char));
        }

        /// <summary>
        /// Every material counts as one reference, whatever it contains.
        /// </summary>
        private static long EstimateMaterialBytes()
        {
            return REFERENCE_SIZE;
        }

        /// <summary>
        /// A non-null list costs LIST_SIZE plus its contents; the type checks use the runtime list
        /// type, so T itself is never examined.
        /// </summary>
        private static long EstimateListBytes<T>(List<T> list)
        {
            if (list == null)
            {
                return REFERENCE_SIZE;
            }

            long size = LIST_SIZE;
            // Value-element lists are priced by Capacity, not Count, so reserved but unused slots
            // count in full: a List<Float3> with capacity 8 gives 56 + 8 × 12 = 152 bytes.
            if (list is List<int>)
            {
                size += list.Capacity * sizeof(int);
            }
            else if (list is List<Float2>)
            {
                size += list.Capacity * 2 * sizeof(float);
            }
            else if (list is List<Float3>)
            {
                size += list.Capacity * 3 * sizeof(float);
            }
            else if (list is List<Float4>)
            {
                size += list.Capacity * 4 * sizeof(float);
            }
            else if (list is List<PolygonData> polygonDataList)
            {
                // Lists of objects sum each element's own estimate and then add one reference per
                // unused capacity slot; with capacity 4 and count 3, that adds three element
                // estimates plus 8 bytes. A polygon counts only its vertex index list.
                size += polygonDataList.Sum(polygonData => EstimateListBytes(polygonData.VertexIndices));
                size += (polygonDataList.Capacity - polygonDataList.Count) * REFERENCE_SIZE;
            }
            else if (list is List<GeometryLayerData> geometryLayerDataList)
            {
                size += geometryLayerDataList.Sum(geometryLayerData => EstimateBytes(geometryLayerData));
                size += (geometryLayerDataList.Capacity - geometryLayerDataList.Count) * REFERENCE_SIZE;
            }
            else if (list is List<MaterialData> materialDataList)
            {
                size += materialDataList.Sum(materialData => EstimateMaterialBytes());
                size += (materialDataList.Capacity - materialDataList.Count) * REFERENCE_SIZE;
            }
            else if (list is List<GroupData> groupDataList)
            {
                size += groupDataList.Sum(groupData => EstimateBytes(groupData));
                size += (groupDataList.Capacity - groupDataList.Count) * REFERENCE_SIZE;
            }
            else if (list is List<NurbsSurfaceData.TrimRegionData> trimRegionDataList)
            {
                // Trim regions recurse into their boundaries, boundaries into their curves, and
                // curves into the curve estimate.
                size += trimRegionDataList.Sum(trimRegionData => EstimateListBytes(trimRegionData.TrimBoundaries));
                size += (trimRegionDataList.Capacity - trimRegionDataList.Count) * REFERENCE_SIZE;
            }
            else if (list is List<NurbsSurfaceData.TrimBoundaryData> trimBoundaryDataList)
            {
                size += trimBoundaryDataList.Sum(trimBoundaryData => EstimateListBytes(trimBoundaryData.TrimCurves));
                size += (trimBoundaryDataList.Capacity - trimBoundaryDataList.Count) * REFERENCE_SIZE;
            }
            else if (list is List<NurbsSurfaceData.NurbsCurveData> nurbsCurveDataList)
            {
                size += nurbsCurveDataList.Sum(nurbsCurveData => EstimateBytes(nurbsCurveData));
                size += (nurbsCurveDataList.Capacity - nurbsCurveDataList.Count) * REFERENCE_SIZE;
            }
            else
            {
                // Reached for any element type not listed above, including lists nested inside
                // layer elements.
                throw new NotSupportedException(
                    "List of type " + typeof(T) + " is not supported for memory management!");
            }

            return size;
        }
    }
}
