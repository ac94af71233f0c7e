/*
 * Applies a transform matrix to a mesh and, when switching handedness, negates every normal
 * afterwards. A null mesh, or one lacking vertices or faces, is left unchanged. The whole call is
 * timed by a FunctionTimer that ends when the using block exits.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Geometry
{
    public static class MeshTranslator
    {
        public static void TranslateMesh(IMesh mesh, Matrix34 translationMatrix, bool switchHandedness)
        {
            using (FunctionTimer test = new FunctionTimer("MeshTranslator.TranslateMesh"))
            {
                if (mesh == null)
                {
                    return;
                }

                if (!mesh.HasVertices || !mesh.HasFaces)
                {
                    return;
                }

                mesh.Transform(translationMatrix);


                // Runs after Transform, so the flip applies to whatever normals the transform
                // left.
                if (mesh.HasNormals && switchHandedness)
                {
                    for (int i = 0; i < mesh.Normals.Count; i++)
                    {
                        mesh.Normals[i] = mesh.Normals[i].Negate();
                    }
                }
            }
        }
    }
}
