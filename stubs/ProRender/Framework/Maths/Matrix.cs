// Stand-in for the ProRender framework's 4x4 matrix (LANLETRA.ProRender.Framework.Maths.Matrix): row-vector convention as the product's matrices, so in a * b, a applies first.
using System.Linq;
using Daldarix.Common.Base.Types;

namespace LANLETRA.ProRender.Framework.Maths
{
    public class Matrix
    {
        /// <summary>
        /// Row-major elements; row 3 holds the translation.
        /// </summary>
        private readonly float[] M = new float[16];

        public Matrix()
        {
            M[0] = M[5] = M[10] = M[15] = 1f;
        }

        public Matrix(Matrix other)
        {
            other.M.CopyTo(M, 0);
        }

        public static Matrix Identity => new Matrix();

        public static Matrix FromViz(Matrix34 m) => FromRows(new Float4(m.a, 0f), new Float4(m.b, 0f), new Float4(m.c, 0f), new Float4(m.d, 1f));

        public static Matrix FromViz(Matrix44 m) => FromRows(m.a, m.b, m.c, m.d);

        public static Matrix FromViz(Matrix33 m) => FromRows(new Float4(m.a, 0f), new Float4(m.b, 0f), new Float4(m.c, 0f), new Float4(0f, 0f, 0f, 1f));

        private static Matrix FromRows(params Float4[] rows)
        {
            var result = new Matrix();
            for (int r = 0; r < 4; r++)
            {
                result.M[r * 4] = rows[r].x;
                result.M[r * 4 + 1] = rows[r].y;
                result.M[r * 4 + 2] = rows[r].z;
                result.M[r * 4 + 3] = rows[r].w;
            }
            return result;
        }

        public Matrix Transposed()
        {
            var result = new Matrix();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    result.M[c * 4 + r] = M[r * 4 + c];
            return result;
        }

        public Vector3 TransformPoint(Vector3 p) => Transform(p, 1f);

        public Vector3 TransformVector(Vector3 v) => Transform(v, 0f);

        private Vector3 Transform(Vector3 v, float w)
        {
            return new Vector3(
                v.X * M[0] + v.Y * M[4] + v.Z * M[8] + w * M[12],
                v.X * M[1] + v.Y * M[5] + v.Z * M[9] + w * M[13],
                v.X * M[2] + v.Y * M[6] + v.Z * M[10] + w * M[14]);
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            var result = new Matrix();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    result.M[r * 4 + c] = a.M[r * 4] * b.M[c] + a.M[r * 4 + 1] * b.M[4 + c] + a.M[r * 4 + 2] * b.M[8 + c] + a.M[r * 4 + 3] * b.M[12 + c];
            return result;
        }

        public override bool Equals(object obj) => obj is Matrix other && M.SequenceEqual(other.M);

        public override int GetHashCode() => M.Aggregate(17, (h, f) => h * 31 + f.GetHashCode());
    }
}
