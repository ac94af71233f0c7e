/*
 * Writes a mesh as Wavefront OBJ text. There is one v line per vertex, followed by a vn line when
 * every vertex has a normal. Then come f lines from the face list, and f lines from the index
 * triples that MeshOperator.BuildFacesFromFacesStrip builds out of the face strip. Indices are
 * shifted from zero-based to the one-based numbering that OBJ uses.
 */
using System;
using System.Globalization;
using System.IO;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Draw;
// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo

namespace Daldarix.LorbeTra.Manipulate.Geometry
{
    public class Mesh2Obj
    {
        public bool Write(IMesh mesh, string filename)
        {
            // An empty mesh returns false before any file is created; otherwise an existing file
            // at the path is overwritten.
            if (mesh.Vertices.Count == 0) return false;
            using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter LoadedFile = new StreamWriter(fs))
                {
                    // Normals are written only when their count matches the vertex count, because
                    // face lines reuse the vertex index for the normal; a mismatched normal set is
                    // left out entirely.
                    bool writeNormals = mesh.HasNormals && mesh.Normals.Count == mesh.Vertices.Count;
                    for (int i = 0; i < mesh.Vertices.Count; ++i)
                    {
                        Float3 vVertex = mesh.Vertices[i];
                        // Values are formatted with the invariant culture, so the decimal
                        // separator is always a point.
                        LoadedFile.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", vVertex.X, vVertex.Y, vVertex.Z)); //Writing vertex data

                        if (writeNormals)
                        {
                            Float3 vNormal = mesh.Normals[i];
                            LoadedFile.WriteLine(string.Format(CultureInfo.InvariantCulture, "vn {0} {1} {2}", vNormal.X, vNormal.Y, vNormal.Z)); //Writing vertex normals
                        }
                    }

                    //Write faces for each mesh (subset)
                    if (mesh.HasFaces)
                    {
                        for (int i = 0; i < mesh.Faces.Count; ++i)
                        {
                            //Write face index proper
                            Int3 face = mesh.Faces[i];
                            // Example: face (0, 1, 2) becomes "f 1//1 2//2 3//3" with normals, or
                            // "f 1 2 3" without.
                            LoadedFile.Write(writeNormals ? "f {0}//{0} {1}//{1} {2}//{2}" : "f {0} {1} {2}", face.x + 1, face.y + 1, face.z + 1);
                            //Valid for .obj files, same indices for vertex and normals

                            LoadedFile.WriteLine("");
                        }
                    }

                    // Strip faces are appended after any plain faces, so a mesh that has both
                    // writes both sets.
                    if (mesh.HasFacesStrip)
                    {
                        var facesFromStrip = MeshOperator.BuildFacesFromFacesStrip(mesh.FacesStrip);
                        for (var i = 0; i < facesFromStrip.Count; i++)
                        {
                            var face = facesFromStrip[i];
                            LoadedFile.Write(writeNormals ? "f {0}//{0} {1}//{1} {2}//{2}" : "f {0} {1} {2}", face.x + 1, face.y + 1, face.z + 1);
                            LoadedFile.WriteLine("");
                        }
                    }
                }

            }

            return true;
        }
    }
}
