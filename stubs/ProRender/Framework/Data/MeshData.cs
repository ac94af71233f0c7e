// Stand-in for the ProRender framework's shape upload record (LANLETRA.ProRender.Framework.Data.MeshData, MeshDataType, ProjectorData).
using LANLETRA.ProRender.Framework.Maths;

namespace LANLETRA.ProRender.Framework.Data
{
    public enum MeshDataType
    {
        BASE,
        UPDATE,
        INSTANCE
    }

    public class MeshData
    {
        public MeshData(int shapeId, int groupId, string shapeName, string shapeGroupName, MeshDataType type, string parentShapeName, bool hasMaterial,
            float[] vertices, float[] normals, float[] uvs, int[] faces, int faceStart, int verticesCount, int trianglesCount, int interpolationMode)
        {
            ShapeId = shapeId;
            GroupId = groupId;
            ShapeName = shapeName;
            ShapeGroupName = shapeGroupName;
            Type = type;
            ParentShapeName = parentShapeName;
            HasMaterial = hasMaterial;
            Vertices = vertices;
            Normals = normals;
            Uvs = uvs;
            Faces = faces;
            FaceStart = faceStart;
            VerticesCount = verticesCount;
            TrianglesCount = trianglesCount;
            InterpolationMode = interpolationMode;
        }

        public int ShapeId { get; }
        public int GroupId { get; }
        public string ShapeName { get; }
        public string ShapeGroupName { get; }
        public MeshDataType Type { get; }
        public string ParentShapeName { get; }
        public bool HasMaterial { get; }
        public float[] Vertices { get; }
        public float[] Normals { get; }
        public float[] Uvs { get; }
        public int[] Faces { get; }
        public int FaceStart { get; }
        public int VerticesCount { get; }
        public int TrianglesCount { get; }
        public int InterpolationMode { get; }
    }

    public struct ProjectorData
    {
        public ProjectorData(uint type, Matrix transform)
        {
            Type = type;
            Transform = transform;
        }

        public uint Type { get; }
        public Matrix Transform { get; }
    }
}
