/*
 * Converts between the project's own vector, matrix, colour and quaternion types and their SharpDX
 * counterparts. Matrices map row by row: rows A, B, C and D become M1x through M4x. Matrix34's D
 * row takes the translation slots M41 to M43, and the fourth column is fixed to 0, 0, 0, 1. Going
 * back, ToMatrix34 accepts only matrices whose first three rows end in zero and otherwise returns
 * the identity. Quaternion conversions go through SharpDX, via a rotation matrix in one direction
 * and an axis and angle in the other.
 */
using Daldarix.Common.Base.Types;
using Matrix = SharpDX.Matrix;
using Vector3 = SharpDX.Vector3;
using Vector4 = SharpDX.Vector4;

namespace Daldarix.Common.Graphics.Types
{
    public static class ExtensionMethods
    {
        public static Vector3 ToVector3( this Float3 float3 )
        {
            return new Vector3(float3.X, float3.Y, float3.Z);
        }

        /// <summary>
        /// W is set to 1, so under a row-vector transform the matrix's translation row applies to
        /// the result.
        /// </summary>
        public static Vector4 ToVector4(this Float3 float3)
        {
            return new Vector4(float3.X
                        , float3.Y
                        , float3.Z
                        , 1.0f);
        }

        public static Float3 ToFloat3(this Vector3 vector3)
        {
            return new Float3(vector3.X, vector3.Y, vector3.Z);
        }

        /// <summary>
        /// Places the 2D value on the z = 0 plane with W = 1.
        /// </summary>
        public static Vector4 ToVector4(this Float2 float2)
        {
            return new Vector4(float2.X, float2.Y, 0, 1.0f);
        }


        public static Vector4 ToVector4(this Float4 float4)
        {
            return new Vector4(float4.X
                        , float4.Y
                        , float4.Z
                        , float4.W);
        }



        public static Float4 ToFloat4( this Vector4 vector4 )
        {
            return new Float4(vector4.X, vector4.Y, vector4.Z, vector4.W);
        }
        /// <summary>
        /// Copies X, Y, Z and W in that order, so W stays last in the Float4.
        /// </summary>
        public static Float4 ToFloat4(this SharpDX.Quaternion quaternion)
        {
            return new Float4(quaternion.X, quaternion.Y, quaternion.Z, quaternion.W);
        }
        /// <summary>
        /// A, B and C fill the upper 3×3 and the rest is the identity, so the result carries no
        /// translation.
        /// </summary>
        public static Matrix ToMatrix( this Matrix33 matrix33 )
        {
            return new Matrix
                        {
                            M11 = matrix33.A.X
                            ,M12 = matrix33.A.Y
                            ,M13 = matrix33.A.Z
                            ,M14 = 0f
                            ,M21 = matrix33.B.X
                            ,M22 = matrix33.B.Y
                            ,M23 = matrix33.B.Z
                            ,M24 = 0f
                            ,M31 = matrix33.C.X
                            ,M32 = matrix33.C.Y
                            ,M33 = matrix33.C.Z
                            ,M34 = 0f
                            ,M41 = 0f
                            ,M42 = 0f
                            ,M43 = 0f
                            ,M44 = 1f
                        };
        }
        public static Matrix ToMatrix(this Matrix44 matrix44)
        {
            return new Matrix
            {
                M11 = matrix44.A.X
                ,M12 = matrix44.A.Y
                ,M13 = matrix44.A.Z
                ,M14 = matrix44.A.W
                ,M21 = matrix44.B.X
                ,M22 = matrix44.B.Y
                ,M23 = matrix44.B.Z
                ,M24 = matrix44.B.W
                ,M31 = matrix44.C.X
                ,M32 = matrix44.C.Y
                ,M33 = matrix44.C.Z
                ,M34 = matrix44.C.W
                ,M41 = matrix44.D.X
                ,M42 = matrix44.D.Y
                ,M43 = matrix44.D.Z
                ,M44 = matrix44.D.W
            };
        }

        /// <summary>
        /// Reverses ToMatrix(Matrix44): each SharpDX row fills the row field at the same position.
        /// </summary>
        public static Matrix44 ToMatrix44(this Matrix matrix)
        {
            var result = new Matrix44();
            result.a.Set(matrix.M11, matrix.M12, matrix.M13, matrix.M14);
            result.b.Set(matrix.M21, matrix.M22, matrix.M23, matrix.M24);
            result.c.Set(matrix.M31, matrix.M32, matrix.M33, matrix.M34);
            result.d.Set(matrix.M41, matrix.M42, matrix.M43, matrix.M44);
            return result;
        }

        /// <summary>
        /// Keeps only the upper 3×3, dropping the fourth row and column, translation included.
        /// </summary>
        public static Matrix33 ToMatrix33(this Matrix matrix)
        {
            var result = new Matrix33();
            result.a.Set(matrix.M11, matrix.M12, matrix.M13);
            result.b.Set(matrix.M21, matrix.M22, matrix.M23);
            result.c.Set(matrix.M31, matrix.M32, matrix.M33);
            return result;
        }

        /// <summary>
        /// D becomes the translation row M41–M43, so a point with W = 1 multiplied by this matrix
        /// is moved by D; ToMatrix34(Matrix) reverses the mapping.
        /// </summary>
        public static Matrix ToMatrix(this Matrix34 matrix34)
        {
            return new Matrix
            {
                M11 = matrix34.A.X
                ,M12 = matrix34.A.Y
                ,M13 = matrix34.A.Z
                ,M14 = 0f
                ,M21 = matrix34.B.X
                ,M22 = matrix34.B.Y
                ,M23 = matrix34.B.Z
                ,M24 = 0f
                ,M31 = matrix34.C.X
                ,M32 = matrix34.C.Y
                ,M33 = matrix34.C.Z
                ,M34 = 0f
                ,M41 = matrix34.D.X
                ,M42 = matrix34.D.Y
                ,M43 = matrix34.D.Z
                ,M44 = 1f
            };
        }

        /// <summary>
        /// Exactly the transpose of ToMatrix(Matrix34): A to D become columns, translation lands in
        /// M14, M24 and M34, and the bottom row is 0, 0, 0, 1.
        /// </summary>
        public static Matrix ToMatrixTranspose(this Matrix34 matrix34)
        {
            return new Matrix
            {
                M11 = matrix34.A.X
                ,M12 = matrix34.B.X
                ,M13 = matrix34.C.X
                ,M14 = matrix34.D.X
                ,M21 = matrix34.A.Y
                ,M22 = matrix34.B.Y
                ,M23 = matrix34.C.Y
                ,M24 = matrix34.D.Y
                ,M31 = matrix34.A.Z
                ,M32 = matrix34.B.Z
                ,M33 = matrix34.C.Z
                ,M34 = matrix34.D.Z
                ,M41 = 0f
                ,M42 = 0f
                ,M43 = 0f
                ,M44 = 1f
            };
        }

        /// <summary>
        /// M44 is not checked. Any nonzero M14, M24 or M34 yields Matrix34.Identity rather than an
        /// exception, so a rejected matrix and a true identity give the same result.
        /// </summary>
        public static Matrix34 ToMatrix34( this Matrix matrix )
        {
            if (matrix.M14 !=0.0 || matrix.M24 != 0.0 || matrix.M34!=0.0)
            {
                return Matrix34.Identity;
            }

            var matrix34 = new Matrix34();
            matrix34.a.Set(matrix.M11,matrix.M12, matrix.M13);
            matrix34.b.Set(matrix.M21, matrix.M22, matrix.M23);
            matrix34.c.Set(matrix.M31, matrix.M32, matrix.M33);
            matrix34.d.Set(matrix.M41, matrix.M42, matrix.M43);
            return matrix34;
        }

        /// <summary>
        /// Each byte channel goes through Colors.ByteToFloat, and alpha is fixed at 1.
        /// </summary>
        public static Vector4 ToVector4( this Color3 color3 )
        {
            return new Vector4( Colors.ByteToFloat(color3.R), Colors.ByteToFloat(color3.G), Colors.ByteToFloat(color3.B), 1.0f );
        }

        public static Vector4 ToVector4( this Color3F color3f )
        {
            return new Vector4( color3f.R, color3f.G, color3f.B, 1.0f );
        }

        /// <summary>
        /// Unlike the Color3 overload, alpha comes from the colour's own A byte.
        /// </summary>
        public static Vector4 ToVector4( this Color4 color4 )
        {
            return new Vector4( Colors.ByteToFloat(color4.R), Colors.ByteToFloat(color4.G), Colors.ByteToFloat(color4.B), Colors.ByteToFloat(color4.A) );
        }

        public static Vector4 ToVector4( this Color4F color4f )
        {
            return new Vector4( color4f.R, color4f.G, color4f.B, color4f.A );
        }

        /// <summary>
        /// The rotation goes through a 4×4 SharpDX matrix and SharpDX.Quaternion.RotationMatrix,
        /// and is converted to the project Quaternion before normalizing.
        /// </summary>
        public static Quaternion ToQuaternion(this Matrix34 matrix)
        {
            return Quaternion.Normalize(
                        ToQuaternion(SharpDX.Quaternion.RotationMatrix( ToMatrix(matrix) ))      // Normalization probably not needed.
                        );

        }
        
        /// <summary>
        /// Plain component copy in X, Y, Z, W order; the inverse of
        /// ToQuaternion(SharpDX.Quaternion).
        /// </summary>
        public static SharpDX.Quaternion ToDXQuaternion( this Quaternion quaternion )
        {
            return new SharpDX.Quaternion( quaternion.X, quaternion.Y, quaternion.Z, quaternion.W );
        }

        public static Quaternion ToQuaternion(this SharpDX.Quaternion quaternion)
        {
            return new Quaternion( quaternion.X, quaternion.Y, quaternion.Z, quaternion.W );
        }

        /// <summary>
        /// Goes through an axis and angle: SharpDX builds a rotation matrix from the quaternion's
        /// Axis and Angle, and ToMatrix34(Matrix) turns it into a Matrix34 whose D row comes from
        /// M41 to M43.
        /// </summary>
        public static Matrix34 ToMatrix34(this Quaternion quaternion)
        {
            var dxQuaternion = ToDXQuaternion( quaternion );

            SharpDX.Matrix matrix;
            var axis = dxQuaternion.Axis;
            SharpDX.Matrix.RotationAxis( ref axis, dxQuaternion.Angle, out matrix );

            return ToMatrix34(matrix);
        }
    }
}
