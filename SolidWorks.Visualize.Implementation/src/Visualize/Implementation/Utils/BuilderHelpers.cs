/*
 * Converts data read from the SolidWorks API into the renderer's geometry and material types.
 * Small functions map packed colors, enum-like integers and size values. Others read bounding
 * boxes, component transforms and facet vertices, or expand packed triangle strips into index
 * triples. The getter delegates let callers pass API methods that return values through out
 * parameters, and no state is shared between the functions.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.SolidWorksUtils;
using Int3 = Daldarix.Common.Base.Types.Int3;
using Float3 = Daldarix.Common.Base.Types.Float3;
using Matrix34 = Daldarix.Common.Base.Types.Matrix34;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Visualize.Implementation.Utils
{
    public static class BuilderHelpers
    {
        /// <summary>
        /// Match API methods that return three doubles or two ints through out parameters, so those
        /// methods can be passed to ConvertDoubles and ConvertMaterialId.
        /// </summary>
        public delegate void Double3Getter(out double x, out double y, out double z);
        public delegate void Int2Getter(out int id1, out int id2);

        public static Daldarix.Exchange.Common.Types.Float3 ConvertColor(this int color)
        {
            // The low byte becomes the first component, the next byte the second and the third
            // byte the third, each scaled to 0-1; 0x00FF8000 gives (0, 0.502, 1).
            return new Daldarix.Exchange.Common.Types.Float3((color & 0xFF) / 255.0f, (color >> 8 & 0xFF) / 255.0f, (color >> 16 & 0xFF) / 255.0f);
        }

        public static TextureMappingMode ConvertMapping(this int mappingType)
        {
            switch (mappingType)
            {
                case 0:
                    return TextureMappingMode.Uv;
                case 1:
                    return TextureMappingMode.Sphere;
                case 2:
                    return TextureMappingMode.Cylinder;
                case 3:
                    return TextureMappingMode.Project;
                // Any value outside 0-3, including negatives, maps to box mapping.
                default:
                    return TextureMappingMode.Box;
            }
        }

        public static Daldarix.Exchange.Common.Types.Float3 ConvertDoubles(Double3Getter getter)
        {
            getter(out var x, out var y, out var z);
            return new Daldarix.Exchange.Common.Types.Float3((float) x, (float) y, (float) z);
        }

        public static ulong ConvertMaterialId(Int2Getter getter)
        {
            // Only the first id is kept; a negative value wraps to a large ulong, so -1 becomes
            // 18446744073709551615.
            getter(out var id1, out var _);
            return (ulong) id1;
        }

        public static string GetUniqueMaterialId(Int2Getter getter, ModelDoc2 modelDoc)
        {
            // Joins the first id and the text from SwHelpers.GetModelName with an underscore: id
            // 42 and name Bracket give 42_Bracket.
            return ConvertMaterialId(getter) + "_" + SwHelpers.GetModelName(modelDoc);
        }

        public static SurfaceFinishShaderType ConvertSurfaceFinish(int bumpMap)
        {
            switch (bumpMap)
            {
                case 0:
                    return SurfaceFinishShaderType.Dimpled;
                case 1:
                    return SurfaceFinishShaderType.Faceted;
                case 2:
                    return SurfaceFinishShaderType.Knurled;
                case 3:
                    return SurfaceFinishShaderType.PCB;
                case 4:
                    return SurfaceFinishShaderType.Spiral;
                case 5:
                    return SurfaceFinishShaderType.Streaked;
                case 6:
                    return SurfaceFinishShaderType.Leather;
                case 8:
                    return SurfaceFinishShaderType.Marble;
                // Value 7 has no case, so it falls to Default along with every other unlisted
                // value.
                default:
                    return SurfaceFinishShaderType.Default;
            }
        }

        public static AxisAlignedBoundingBox GetBoundingBox(ModelDoc2 model)
        {
            // Stays at default zero bounds for documents that are neither parts nor assemblies, or
            // when no box is returned.
            AxisAlignedBoundingBox result = default;
            double[] box = null;

            if (model.GetType() == (int) swDocumentTypes_e.swDocPART)
            {
                PartDoc swPart = model as PartDoc;
                if (swPart != null)
                    box = swPart.GetPartBox(true);
            }

            if (model.GetType() == (int) swDocumentTypes_e.swDocASSEMBLY)
            {
                AssemblyDoc assm = model as AssemblyDoc;
                if (assm != null) box = assm.GetBox((int) swBoundingBoxOptions_e.swBoundingBoxIncludeRefPlanes);
            }

            if (box != null)
            {
                // The box array holds the minimum corner in entries 0-2 and the maximum corner in
                // entries 3-5.
                result.min = new Float3((float) box[0], (float) box[1], (float) box[2]);
                result.max = new Float3((float) box[3], (float) box[4], (float) box[5]);
            }

            return result;
        }

        public static Matrix34 GetComponentTransform(Component2 swChildComp, object[] compBodies)
        {
            MathTransform componentTransform = swChildComp.Transform2;
            object xAxis = null, yAxis = null, zAxis = null, translation = null;
            double scale = 0d;
            componentTransform.GetData2(ref xAxis, ref yAxis, ref zAxis, ref translation, ref scale);
            MathVector v0 = (MathVector) xAxis;
            MathVector v1 = (MathVector) yAxis;
            MathVector v2 = (MathVector) zAxis;
            MathVector p = (MathVector) translation;

            double[] matData = v0.ArrayData;
            double[] matData1 = v1.ArrayData;
            double[] matData2 = v2.ArrayData;
            double[] matTranslate = p.ArrayData;

            // A component without bodies gets the identity transform, even though its transform
            // data has already been read.
            if (compBodies == null || compBodies.Length == 0)
            {
                return Matrix34.Identity;
            }

            // Arguments are the x, y and z axis vectors in turn, followed by the translation.
            return new Matrix34((float) matData[0], (float) matData[1], (float) matData[2], (float) matData1[0],
                (float) matData1[1], (float) matData1[2], (float) matData2[0], (float) matData2[1], (float) matData2[2],
                (float) matTranslate[0], (float) matTranslate[1], (float) matTranslate[2]);
        }

        public static void CreateTriangleIndicies(float[] triStrips, out List<Int3> outFaceIndices)
        {
            // The float array carries integers as raw bits, so the bits are reinterpreted rather
            // than converted. Entry 0 is the strip count, and entries 1 to count give each strip's
            // vertex count, with vertices numbered consecutively across strips.
            int stripCount = BitConverter.ToInt32(BitConverter.GetBytes(triStrips[0]), 0);
            int nextStripStart = 0;
            outFaceIndices = new List<Int3>();
            for (int i = 1; i <= stripCount; i++)
            {
                int stripVertexCount = BitConverter.ToInt32(BitConverter.GetBytes(triStrips[i]), 0);
                int stripStart = nextStripStart;
                nextStripStart = nextStripStart + stripVertexCount;
                // A strip of n vertices gives n - 2 triangles, and odd triangles swap their last
                // two indices to keep one winding: a 5-vertex strip at 0 gives (0,1,2), (1,3,2),
                // (2,3,4). Strips with fewer than 3 vertices add no triangles but still advance
                // the offset.
                for (int j = 0; j < stripVertexCount - 2; j++)
                {
                    bool isOddTriangle = Convert.ToBoolean(j % 2);
                    Int3 nt = new Int3
                    {
                        X = stripStart + j,
                        Y = stripStart + j + (isOddTriangle ? 2 : 1),
                        Z = stripStart + j + (isOddTriangle ? 1 : 2)
                    };
                    outFaceIndices.Add(nt);
                }
            }
        }

        public static int ConvertDimpleSizeToDimpleNumber(double dimpleSize)
        {
            // Counts whole steps of 0.05, rounding down, so 0.12 gives 2.
            return (int) Math.Floor(dimpleSize / 0.05);
        }

        public static int ConvertKnurlSizeToNumber(double knurlHeightCap)
        {
            // Rounds to the nearest step of 0.1, so 0.34 gives 3.
            return (int) Math.Round(knurlHeightCap / 0.1);
        }

        public static Float3 GetFloat3FromVertex(IVertex vertex)
        {
            var vertexPoint = vertex.GetPoint() as double[];
            return new Float3
            {
                X = (float) vertexPoint[0],
                Y = (float) vertexPoint[1],
                Z = (float) vertexPoint[2],
            };
        }

        public static Float3[] GetFacetVertices(Facet facet)
        {
            // Only the first three vertices are used, so each facet is treated as a triangle.
            object[] vertices = facet.GetFacetVertices();
            return new[]
            {
                GetFloat3FromVertex(vertices[0] as IVertex), GetFloat3FromVertex(vertices[1] as IVertex),
                GetFloat3FromVertex(vertices[2] as IVertex), 
            };
        }

        public static Float3 CalculateNormal(Float3 a, Float3 b, Float3 c)
        {
            Float3 edge1 = b - a;
            Float3 edge2 = c - a;
            // The normal follows the cross product of edges a-b and a-c, so swapping b and c flips
            // its direction.
            return Float3.Cross(edge1, edge2).Normalize();
        }
    }
}
