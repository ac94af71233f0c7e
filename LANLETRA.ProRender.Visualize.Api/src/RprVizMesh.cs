/*
 * Wraps one triangle mesh for the renderer. The first instance request uploads the geometry once
 * as a hidden base shape named after the mesh. Each instance is then added as a hidden shape that
 * refers to that base by name. The upload flattens vertices, normals, UVs and faces into arrays
 * and computes UvDensity, the mean ratio of world edge length to UV edge length. The source mesh
 * is dropped after upload, and an instance counter decides whether deleting the mesh may remove
 * the base shape group.
 */
using System;
using LANLETRA.ProRender.Engine.Core;
using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Events;
using LANLETRA.ProRender.Framework.Logging;
using LANLETRA.ProRender.Framework.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizMesh : RprVizItem
    {
        public float UvDensity { get; private set; }

        private RprRenderer Renderer { get; }
        private TriangleMesh Mesh { get; set; }
        private bool HasBaseMesh { get; set; }

        public RprVizMesh(string name, TriangleMesh mesh, RprRenderer renderer, IEventAggregator events) : base(name, events)
        {
            Renderer = renderer;
            Mesh = mesh;
        }

        /// <summary>
        /// Incremented by CreateMeshInstance and decremented by DeleteInstance; Delete removes the
        /// base shape group only when this is zero or below.
        /// </summary>
        private int _instanceCount = 0;

        /// <summary>
        /// Returns false while instances remain, leaving the base group in place; base.Delete runs
        /// in both cases.
        /// </summary>
        public override bool Delete()
        {
            base.Delete();
            if (_instanceCount <= 0)
            {
                if (Renderer.IsInitialized)
                {
                    Renderer.Systems.Model.DeleteShapeGroup(Name);
                }
                return true;
            }
            return false;
        }

        public void CreateInstance(string name)
        {
            // The base geometry is uploaded lazily, once, before the first instance that
            // references it.
            if (!HasBaseMesh)
            {
                CreateBase();
            }
            CreateMeshInstance(name);
        }

        public void DeleteInstance(string name)
        {
            if (Renderer.IsInitialized)
            {
                Renderer.Systems.Model.DeleteShapeGroup(name);
            }
            // Decrements even when the renderer is not initialized, so the count stays paired with
            // CreateMeshInstance.
            _instanceCount--;
        }

        public void UpdateBaseMesh(TriangleMesh mesh)
        {
            // Re-uploads the new mesh marked as an update rather than as a base.
            Mesh = mesh;
            CreateBase(true);
        }

        private void CreateBase(bool isUpdate = false)
        {
            // CreateBase clears Mesh after each upload, so a new mesh must be supplied before the
            // next call.
            if (Mesh == null)
            {
                throw new ArgumentNullException("Mesh");
            }
            // Null lists count as empty and give zero-length arrays.
            int numVertices = Mesh.Vertices?.Count ?? 0;
            int numFaces = Mesh.Faces?.Count ?? 0;
            int numUvs = Mesh.UVs?.Count ?? 0;

            float[] verts = new float[numVertices * 3];
            for (int i = 0; i < numVertices; i++)
            {
                int index = i * 3;
                verts[index] = Mesh.Vertices[i].x;
                verts[index + 1] = Mesh.Vertices[i].y;
                verts[index + 2] = Mesh.Vertices[i].z;
            }

            // One normal is read per vertex and normalized, so Normals needs at least as many
            // entries as Vertices.
            float[] normals = new float[numVertices * 3];
            for (int i = 0; i < numVertices; i++)
            {
                int index = i * 3;
                Float3 n = Mesh.Normals[i].Normalize();
                normals[index] = n.x;
                normals[index + 1] = n.y;
                normals[index + 2] = n.z;
            }

            // Two floats per UV; the UV count may differ from the vertex count.
            float[] uvs = new float[numUvs * 2];
            for (int i = 0; i < numUvs; i++)
            {
                int index = i * 2;
                uvs[index] = Mesh.UVs[i].x;
                uvs[index + 1] = Mesh.UVs[i].y;
            }

            int[] faces = new int[numFaces * 3];
            UvDensity = 0f;
            int edgeCount = 0;
            // Density is measured only when there is one UV per vertex, because each face index is
            // used to address both the vertex and UV arrays.
            bool uvsMatch = numUvs == numVertices;
            for (int i = 0; i < numFaces; i++)
            {
                int index = i * 3;
                int v0 = Mesh.Faces[i].x;
                int v1 = Mesh.Faces[i].y;
                int v2 = Mesh.Faces[i].z;
                faces[index] = v0;
                faces[index + 1] = v1;
                faces[index + 2] = v2;
                if (uvsMatch)
                {
                    float ax = verts[v0 * 3];
                    float ay = verts[v0 * 3 + 1];
                    float az = verts[v0 * 3 + 2];
                    float bx = verts[v1 * 3];
                    float by = verts[v1 * 3 + 1];
                    float bz = verts[v1 * 3 + 2];
                    float cx = verts[v2 * 3];
                    float cy = verts[v2 * 3 + 1];
                    float cz = verts[v2 * 3 + 2];
                    float au = uvs[v0 * 2];
                    float av = uvs[v0 * 2 + 1];
                    float bu = uvs[v1 * 2];
                    float bv = uvs[v1 * 2 + 1];
                    float cu = uvs[v2 * 2];
                    float cv = uvs[v2 * 2 + 1];
                    Vector3 aPos = new Vector3(ax, ay, az);
                    Vector3 bPos = new Vector3(bx, by, bz);
                    Vector3 cPos = new Vector3(cx, cy, cz);
                    Vector2 aUv = new Vector2(au, av);
                    Vector2 bUv = new Vector2(bu, bv);
                    Vector2 cUv = new Vector2(cu, cv);
                    // A, B and C are the world lengths of edges ab, ac and bc; U, V and W are the
                    // matching UV lengths.
                    float A = (aPos - bPos).Length;
                    float B = (aPos - cPos).Length;
                    float C = (bPos - cPos).Length;
                    float U = (aUv - bUv).Length;
                    float V = (aUv - cUv).Length;
                    float W = (bUv - cUv).Length;
                    float epsilon = 0.00001f;
                    // Edges that are degenerate in either space are skipped to avoid dividing by
                    // near zero; for example, a world edge of 2 with a UV length of 0.5 adds 4 and
                    // counts one edge.
                    if (A > epsilon && U > epsilon)
                    {
                        UvDensity += A / U;
                        edgeCount++;
                    }
                    if (B > epsilon && V > epsilon)
                    {
                        UvDensity += B / V;
                        edgeCount++;
                    }
                    if (C > epsilon && W > epsilon)
                    {
                        UvDensity += C / W;
                        edgeCount++;
                    }
                }
            }
            // Mean over the counted edges, not over faces.
            UvDensity = edgeCount > 0 ? UvDensity / edgeCount : 1f;

            // Shape and group both take the mesh name, which instances later pass as their parent
            // name.
            MeshData data = new MeshData(
                shapeId: 0,
                groupId: 0,
                shapeName: Name,
                shapeGroupName: Name,
                type: isUpdate ? MeshDataType.UPDATE : MeshDataType.BASE,
                parentShapeName: null,
                hasMaterial: false,
                vertices: verts,
                normals: normals,
                uvs: uvs,
                faces: faces,
                faceStart: 0,
                verticesCount: numVertices,
                trianglesCount: numFaces,
                interpolationMode: 2);

            Renderer.Systems.Model.AddMesh(data);
            // The base stays hidden so that only its instances appear.
            Renderer.Systems.Model.SetShapeGroupVisibility(Name, false);
            HasBaseMesh = true;
            Mesh = null;
        }

        private void CreateMeshInstance(string name)
        {
            // An instance carries no geometry of its own, only the parent shape name that links it
            // to the base upload.
            MeshData data = new MeshData(
                shapeId: 0,
                groupId: 0,
                shapeName: name,
                shapeGroupName: name,
                type: MeshDataType.INSTANCE,
                parentShapeName: Name,
                hasMaterial: false,
                vertices: null,
                normals: null,
                uvs: null,
                faces: null,
                faceStart: 0,
                verticesCount: 0,
                trianglesCount: 0,
                interpolationMode: 0);

            Renderer.Systems.Model.AddMesh(data);
            // New instances start hidden until their owner sets visibility.
            Renderer.Systems.Model.SetShapeGroupVisibility(name, false);
            _instanceCount++;
        }
    }
}
