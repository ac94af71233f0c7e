/*
 * Represents an affine 3D transform as four Float3 rows: A, B and C are the images of the X, Y and
 * Z axes and D is the translation, as Transform computes x*A + y*B + z*C + D. Points are row
 * vectors multiplied on the left, so in m1 * m2 the transform m1 is applied first. Translation,
 * scale and rotation builders feed that product, Compose and Decompose convert to and from
 * translation, XYZ angles and scale, and the inversion and transform helpers read the same row
 * layout.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Daldarix.Exchange.Common.Types
{
	[DataContract]
	[Serializable]
	public struct Matrix34
	{
		[DataMember]
		public Float3 A;

		[DataMember]
		public Float3 B;

		[DataMember]
		public Float3 C;

		[DataMember]
		public Float3 D;

		/// <summary>
		/// Filled once by the static constructor; since the struct is a value type, Identity hands
		/// out a copy each time.
		/// </summary>
		private static readonly Matrix34 identity;

		public int Count
		{
			get
			{
				return 4;
			}
		}

		/// <summary>
		/// Indices 0 to 3 map to A to D. Reading any other index returns a zero vector, while
		/// writing one throws IndexOutOfRangeException.
		/// </summary>
		public Float3 this[int i]
		{
			get
			{
				Float3 result = new Float3(0f, 0f, 0f);
				switch (i)
				{
				case 0:
					result = A;
					break;
				case 1:
					result = B;
					break;
				case 2:
					result = C;
					break;
				case 3:
					result = D;
					break;
				}
				return result;
			}
			set
			{
				switch (i)
				{
				case 0:
					A = value;
					break;
				case 1:
					B = value;
					break;
				case 2:
					C = value;
					break;
				case 3:
					D = value;
					break;
				default:
					throw new IndexOutOfRangeException();
				}
			}
		}

		public static Matrix34 Identity
		{
			get
			{
				return identity;
			}
		}

		static Matrix34()
		{
			identity.A = Float3.PositiveAxisX;
			identity.B = Float3.PositiveAxisY;
			identity.C = Float3.PositiveAxisZ;
			identity.D = Float3.Origin;
		}

		/// <summary>
		/// Treats both operands as 4x4 matrices with an implicit last column (0,0,0,1), so the 3x3
		/// parts multiply normally and the new D is m1.D run through m2 plus m2.D. Example:
		/// translation (1,0,0) times scale 2 gives D = (2,0,0).
		/// </summary>
		public static Matrix34 operator *(Matrix34 m1, Matrix34 m2)
		{
			Matrix34 result = default(Matrix34);
			result.A.X = m1.A.X * m2.A.X + m1.A.Y * m2.B.X + m1.A.Z * m2.C.X;
			result.A.Y = m1.A.X * m2.A.Y + m1.A.Y * m2.B.Y + m1.A.Z * m2.C.Y;
			result.A.Z = m1.A.X * m2.A.Z + m1.A.Y * m2.B.Z + m1.A.Z * m2.C.Z;
			result.B.X = m1.B.X * m2.A.X + m1.B.Y * m2.B.X + m1.B.Z * m2.C.X;
			result.B.Y = m1.B.X * m2.A.Y + m1.B.Y * m2.B.Y + m1.B.Z * m2.C.Y;
			result.B.Z = m1.B.X * m2.A.Z + m1.B.Y * m2.B.Z + m1.B.Z * m2.C.Z;
			result.C.X = m1.C.X * m2.A.X + m1.C.Y * m2.B.X + m1.C.Z * m2.C.X;
			result.C.Y = m1.C.X * m2.A.Y + m1.C.Y * m2.B.Y + m1.C.Z * m2.C.Y;
			result.C.Z = m1.C.X * m2.A.Z + m1.C.Y * m2.B.Z + m1.C.Z * m2.C.Z;
			result.D.X = m1.D.X * m2.A.X + m1.D.Y * m2.B.X + m1.D.Z * m2.C.X + m2.D.X;
			result.D.Y = m1.D.X * m2.A.Y + m1.D.Y * m2.B.Y + m1.D.Z * m2.C.Y + m2.D.Y;
			result.D.Z = m1.D.X * m2.A.Z + m1.D.Y * m2.B.Z + m1.D.Z * m2.C.Z + m2.D.Z;
			return result;
		}

		public static Matrix34 Scale(Matrix34 matrix, float scalar)
		{
			return Scale(matrix, new Float3(scalar, scalar, scalar));
		}

		/// <summary>
		/// The scale is applied after matrix, so it also scales the translation already held in D.
		/// </summary>
		public static Matrix34 Scale(Matrix34 matrix, Float3 scalar)
		{
			return matrix * BuildScaleMatrix(scalar);
		}

		public static Matrix34 BuildTranslationMatrix(Float3 trans)
		{
			Matrix34 identity = Identity;
			identity.D = trans;
			return identity;
		}

		/// <summary>
		/// For positive angles this turns Y toward Z: the B row, the image of Y, is (0, cos, sin).
		/// The Y and Z builders follow the same pattern, turning Z toward X and X toward Y.
		/// </summary>
		public static Matrix34 BuildRotationMatrixX(float angle)
		{
			float sin = (float)Math.Sin(angle);
			float cos = (float)Math.Cos(angle);
			return new Matrix34
			{
				A = new Float3(1f, 0f, 0f),
				B = new Float3(0f, cos, sin),
				C = new Float3(0f, 0f - sin, cos),
				D = new Float3(0f, 0f, 0f)
			};
		}

		public static Matrix34 BuildRotationMatrixY(float angle)
		{
			float sin = (float)Math.Sin(angle);
			float cos = (float)Math.Cos(angle);
			return new Matrix34
			{
				A = new Float3(cos, 0f, 0f - sin),
				B = new Float3(0f, 1f, 0f),
				C = new Float3(sin, 0f, cos),
				D = new Float3(0f, 0f, 0f)
			};
		}

		public static Matrix34 BuildRotationMatrixZ(float angle)
		{
			float sin = (float)Math.Sin(angle);
			float cos = (float)Math.Cos(angle);
			return new Matrix34
			{
				A = new Float3(cos, sin, 0f),
				B = new Float3(0f - sin, cos, 0f),
				C = new Float3(0f, 0f, 1f),
				D = new Float3(0f, 0f, 0f)
			};
		}

		/// <summary>
		/// Axis-angle rotation laid out for row vectors, which reduces to BuildRotationMatrixX/Y/Z
		/// for the unit axes. The axis is normalized, so its length has no effect; angles under
		/// 1e-8 return Identity before normalizing, which also covers a zero axis then.
		/// </summary>
		public static Matrix34 BuildRotationMatrix(float radians, Float3 axis)
		{
			if (Math.Abs(radians) < 1E-08f)
			{
				return Identity;
			}
			Matrix34 result = default(Matrix34);
			float cos = (float)Math.Cos(radians);
			float sin = (float)Math.Sin(radians);
			float oneMinusCos = 1f - cos;
			Float3 unitAxis = Float3.Normalize(axis);
			result.A = new Float3(oneMinusCos * unitAxis.X * unitAxis.X + cos, oneMinusCos * unitAxis.X * unitAxis.Y + sin * unitAxis.Z, oneMinusCos * unitAxis.X * unitAxis.Z - sin * unitAxis.Y);
			result.B = new Float3(oneMinusCos * unitAxis.X * unitAxis.Y - sin * unitAxis.Z, oneMinusCos * unitAxis.Y * unitAxis.Y + cos, oneMinusCos * unitAxis.Y * unitAxis.Z + sin * unitAxis.X);
			result.C = new Float3(oneMinusCos * unitAxis.X * unitAxis.Z + sin * unitAxis.Y, oneMinusCos * unitAxis.Y * unitAxis.Z - sin * unitAxis.X, oneMinusCos * unitAxis.Z * unitAxis.Z + cos);
			result.D = Float3.Origin;
			return result;
		}

		/// <summary>
		/// X is applied first, then Y, then Z, because points multiply from the left.
		/// </summary>
		public static Matrix34 BuildRotationMatrixXYZ(Float3 angles)
		{
			return BuildRotationMatrixX(angles.X) * BuildRotationMatrixY(angles.Y) * BuildRotationMatrixZ(angles.Z);
		}

		public static Matrix34 BuildScaleMatrix(float scalar)
		{
			return BuildScaleMatrix(new Float3(scalar, scalar, scalar));
		}

		public static Matrix34 BuildScaleMatrix(Float3 scalar)
		{
			return new Matrix34
			{
				A = new Float3(scalar.X, 0f, 0f),
				B = new Float3(0f, scalar.Y, 0f),
				C = new Float3(0f, 0f, scalar.Z),
				D = new Float3(0f, 0f, 0f)
			};
		}

		/// <summary>
		/// Scales, then rotates, then translates, so the translation is unaffected by scale or
		/// rotation.
		/// </summary>
		public static Matrix34 Compose(Float3 translation, Float3 rotation, Float3 scaling)
		{
			return BuildScaleMatrix(scaling) * BuildRotationMatrixXYZ(rotation) * BuildTranslationMatrix(translation);
		}

		/// <summary>
		/// Scale is taken as the row lengths. A negative determinant is assigned to Y by negating
		/// its scale, so dividing B by it leaves a proper rotation for FactorXYZ. Example: rows
		/// (2,0,0), (0,-3,0), (0,0,1) give scaling (2,-3,1) and rotation (0,0,0).
		/// </summary>
		public static void Decompose(Matrix34 matrix, out Float3 translation, out Float3 rotation, out Float3 scaling)
		{
			translation = matrix.D;
			matrix.D = Float3.Origin;
			float determinant = CalculateDeterminant(matrix);
			scaling = new Float3(matrix.A.Magnitude(), matrix.B.Magnitude(), matrix.C.Magnitude());
			if (determinant < 0f)
			{
				scaling.Y = 0f - scaling.Y;
			}
			Matrix34 unscaled = matrix;
			unscaled.A = Float3.Scale(unscaled.A, 1f / scaling.X);
			unscaled.B = Float3.Scale(unscaled.B, 1f / scaling.Y);
			unscaled.C = Float3.Scale(unscaled.C, 1f / scaling.Z);
			rotation = FactorXYZ(unscaled);
		}

		/// <summary>
		/// Cofactor inverse: each X, Y and Z column of the inverted 3x3 part is a set of 2x2 minors
		/// times 1/determinant, and the new D is -D run through that inverse. A singular matrix
		/// returns Identity. Example: scale 2 with translation (4,0,0) inverts to scale 0.5 with
		/// translation (-2,0,0).
		/// </summary>
		public static Matrix34 BuildInvertedMatrix(Matrix34 matrix)
		{
			float minorX = Det22(matrix.B.Y, matrix.B.Z, matrix.C.Y, matrix.C.Z);
			float minorY = Det22(matrix.B.X, matrix.B.Z, matrix.C.X, matrix.C.Z);
			float minorZ = Det22(matrix.B.X, matrix.B.Y, matrix.C.X, matrix.C.Y);
			float determinant = matrix.A.X * minorX - matrix.A.Y * minorY + matrix.A.Z * minorZ;
			if (determinant == 0f)
			{
				return Identity;
			}
			determinant = 1f / determinant;
			float ax = minorX * determinant;
			float bx = (0f - minorY) * determinant;
			float cx = minorZ * determinant;
			float dx = 0f - (matrix.D.X * ax + matrix.D.Y * bx + matrix.D.Z * cx);
			minorX = Det22(matrix.A.Y, matrix.A.Z, matrix.C.Y, matrix.C.Z);
			minorY = Det22(matrix.A.X, matrix.A.Z, matrix.C.X, matrix.C.Z);
			minorZ = Det22(matrix.A.X, matrix.A.Y, matrix.C.X, matrix.C.Y);
			float ay = (0f - minorX) * determinant;
			float by = minorY * determinant;
			float cy = (0f - minorZ) * determinant;
			float dy = 0f - (matrix.D.X * ay + matrix.D.Y * by + matrix.D.Z * cy);
			minorX = Det22(matrix.A.Y, matrix.A.Z, matrix.B.Y, matrix.B.Z);
			minorY = Det22(matrix.A.X, matrix.A.Z, matrix.B.X, matrix.B.Z);
			minorZ = Det22(matrix.A.X, matrix.A.Y, matrix.B.X, matrix.B.Y);
			float az = minorX * determinant;
			float bz = (0f - minorY) * determinant;
			float cz = minorZ * determinant;
			float dz = 0f - (matrix.D.X * az + matrix.D.Y * bz + matrix.D.Z * cz);
			return new Matrix34
			{
				A = new Float3(ax, ay, az),
				B = new Float3(bx, by, bz),
				C = new Float3(cx, cy, cz),
				D = new Float3(dx, dy, dz)
			};
		}

		/// <summary>
		/// Determinant of the 2x2 matrix with rows (ax, ay) and (bx, by).
		/// </summary>
		private static float Det22(float ax, float ay, float bx, float by)
		{
			return ax * by - ay * bx;
		}

		/// <summary>
		/// Correct only when A, B and C are orthonormal, meaning pure rotation plus translation.
		/// The 3x3 part is transposed, and each new D component is -D dotted with the matching
		/// original row, which equals -D rotated by the transpose.
		/// </summary>
		public static Matrix34 BuildOrthonormallyInvertedMatrix(Matrix34 matrix)
		{
			Matrix34 result = default(Matrix34);
			Float3 negatedTranslation = new Float3(0f - matrix.D.X, 0f - matrix.D.Y, 0f - matrix.D.Z);
			result.D.X = Float3.Dot(negatedTranslation, matrix.A);
			result.D.Y = Float3.Dot(negatedTranslation, matrix.B);
			result.D.Z = Float3.Dot(negatedTranslation, matrix.C);
			result.A.X = matrix.A.X;
			result.A.Y = matrix.B.X;
			result.A.Z = matrix.C.X;
			result.B.X = matrix.A.Y;
			result.B.Y = matrix.B.Y;
			result.B.Z = matrix.C.Y;
			result.C.X = matrix.A.Z;
			result.C.Y = matrix.B.Z;
			result.C.Z = matrix.C.Z;
			return result;
		}

		/// <summary>
		/// Keeps the direction of A, derives B from C x A and then C from A x B, so the values in
		/// the original B are not used. D stays zero, so any translation is dropped.
		/// </summary>
		public static Matrix34 BuildOrthonormalizedMatrix(Matrix34 matrix)
		{
			Matrix34 result = default(Matrix34);
			result.A = Float3.Normalize(matrix.A);
			result.B = Float3.Normalize(Float3.Cross(matrix.C, result.A));
			result.C = Float3.Normalize(Float3.Cross(result.A, result.B));
			return result;
		}

		/// <summary>
		/// Removes per-axis scale by normalizing each row but keeps translation; shear between rows
		/// remains.
		/// </summary>
		public static Matrix34 BuildNormalizedMatrix(Matrix34 matrix)
		{
			return new Matrix34
			{
				A = Float3.Normalize(matrix.A),
				B = Float3.Normalize(matrix.B),
				C = Float3.Normalize(matrix.C),
				D = matrix.D
			};
		}

		/// <summary>
		/// Passes only when every pair of normalized rows has an absolute dot product below 1e-4,
		/// so scaled rows still count as orthogonal and D is not checked.
		/// </summary>
		public static bool IsOrthogonal(Matrix34 matrix)
		{
			bool result = true;
			Matrix34 normalized = BuildNormalizedMatrix(matrix);
			return ((((result ? 1 : 0) & ((Math.Abs(Float3.Dot(normalized.A, normalized.B)) < 0.0001f) ? 1 : 0)) & ((Math.Abs(Float3.Dot(normalized.B, normalized.C)) < 0.0001f) ? 1 : 0)) & ((Math.Abs(Float3.Dot(normalized.A, normalized.C)) < 0.0001f) ? 1 : 0)) != 0;
		}

		public static bool IsIdentity(Matrix34 m)
		{
			return m.A.Equals(Float3.PositiveAxisX) && m.B.Equals(Float3.PositiveAxisY) && m.C.Equals(Float3.PositiveAxisZ) && m.D.Equals(Float3.Origin);
		}

		/// <summary>
		/// Inverse of BuildRotationMatrixXYZ, returning (x, y, z) radians where y = asin(-A.Z). At y
		/// = ±pi/2 (gimbal lock) the Z angle is fixed at 0 and all of the remaining rotation goes
		/// into X.
		/// </summary>
		public static Float3 FactorXYZ(Matrix34 matrix)
		{
			float angleY = (float)Math.Asin(0f - matrix.A.Z);
			float angleX;
			float angleZ;
			// Asin returns values in [-pi/2, pi/2], so the gimbal branches run only when the
			// float-rounded angle reaches a bound, as happens when A.Z is -1 or 1.
			if (angleY < Math.PI / 2.0)
			{
				if (angleY > -Math.PI / 2.0)
				{
					// With cos Y cancelling in each ratio, B.Z over C.Z yields X and A.Y over A.X
					// yields Z.
					angleX = (float)Math.Atan2(matrix.B.Z, matrix.C.Z);
					angleZ = (float)Math.Atan2(matrix.A.Y, matrix.A.X);
				}
				else
				{
					angleX = (float)Math.Atan2(0f - matrix.B.X, matrix.B.Y);
					angleZ = 0f;
				}
			}
			else
			{
				angleX = (float)Math.Atan2(matrix.B.X, matrix.B.Y);
				angleZ = 0f;
			}
			return new Float3(angleX, angleY, angleZ);
		}

		public static Float3 Transform(Matrix34 matrix, Float3 input)
		{
			return new Float3(0f, 0f, 0f)
			{
				X = input.X * matrix.A.X + input.Y * matrix.B.X + input.Z * matrix.C.X + matrix.D.X,
				Y = input.X * matrix.A.Y + input.Y * matrix.B.Y + input.Z * matrix.C.Y + matrix.D.Y,
				Z = input.X * matrix.A.Z + input.Y * matrix.B.Z + input.Z * matrix.C.Z + matrix.D.Z
			};
		}

		/// <summary>
		/// Direction form: D is ignored, so only the 3x3 part applies.
		/// </summary>
		public static Float3 Transform3x3(Matrix34 matrix, Float3 input)
		{
			return new Float3(0f, 0f, 0f)
			{
				X = input.X * matrix.A.X + input.Y * matrix.B.X + input.Z * matrix.C.X,
				Y = input.X * matrix.A.Y + input.Y * matrix.B.Y + input.Z * matrix.C.Y,
				Z = input.X * matrix.A.Z + input.Y * matrix.B.Z + input.Z * matrix.C.Z
			};
		}

		/// <summary>
		/// W passes through unchanged, and D is added whatever W holds.
		/// </summary>
		public static Float4 Transform(Matrix34 matrix, Float4 input)
		{
			return new Float4(0f, 0f, 0f, input.W)
			{
				X = input.X * matrix.A.X + input.Y * matrix.B.X + input.Z * matrix.C.X + matrix.D.X,
				Y = input.X * matrix.A.Y + input.Y * matrix.B.Y + input.Z * matrix.C.Y + matrix.D.Y,
				Z = input.X * matrix.A.Z + input.Y * matrix.B.Z + input.Z * matrix.C.Z + matrix.D.Z
			};
		}

		public static Float4 Transform3x3(Matrix34 matrix, Float4 input)
		{
			return new Float4(0f, 0f, 0f, input.W)
			{
				X = input.X * matrix.A.X + input.Y * matrix.B.X + input.Z * matrix.C.X,
				Y = input.X * matrix.A.Y + input.Y * matrix.B.Y + input.Z * matrix.C.Y,
				Z = input.X * matrix.A.Z + input.Y * matrix.B.Z + input.Z * matrix.C.Z
			};
		}

		/// <summary>
		/// Determinant of the 3x3 part only; D has no effect. A negative value marks a mirroring
		/// transform, which Decompose relies on.
		/// </summary>
		public static float CalculateDeterminant(Matrix34 matrix)
		{
			return matrix.A.X * (matrix.B.Y * matrix.C.Z + matrix.C.Y * (0f - matrix.B.Z)) - matrix.B.X * (matrix.A.Y * matrix.C.Z + matrix.C.Y * (0f - matrix.A.Z)) + matrix.C.X * (matrix.A.Y * matrix.B.Z + matrix.B.Y * (0f - matrix.A.Z));
		}

		/// <summary>
		/// Builds a camera-to-world transform: C points from the target back to the camera, so the
		/// view runs along -C, and D holds the camera position. When position and target coincide,
		/// +Z is used as C.
		/// </summary>
		public static Matrix34 LookAt(Float3 cameraPosition, Float3 cameraTarget, Float3 cameraUpVector)
		{
			Float3 zAxis;
			Float3 toCamera = new Float3(cameraPosition.X - cameraTarget.X, cameraPosition.Y - cameraTarget.Y, cameraPosition.Z - cameraTarget.Z);
			if (toCamera.Equals(Float3.Origin))
			{
				zAxis = Float3.PositiveAxisZ;
			}
			else
			{
				zAxis = Float3.Normalize(toCamera);
			}
			// An up vector parallel to the view direction would give a zero cross product, so -Z
			// is used in its place, or +Y when the view direction itself lies along Z.
			if (Math.Abs(Float3.Dot(zAxis, cameraUpVector)) >= 0.999999f)
			{
				cameraUpVector = Float3.NegativeAxisZ;
				if (Math.Abs(Float3.Dot(zAxis, cameraUpVector)) >= 0.999999f)
				{
					cameraUpVector = Float3.PositiveAxisY;
				}
			}
			Float3 xAxis = Float3.Normalize(Float3.Cross(cameraUpVector, zAxis));
			// Needs no normalizing, since the cross product of two perpendicular unit vectors
			// already has unit length.
			Float3 yAxis = Float3.Cross(zAxis, xAxis);
			return new Matrix34
			{
				A = xAxis,
				B = yAxis,
				C = zAxis,
				D = cameraPosition
			};
		}

		/// <summary>
		/// Adds the implicit fourth column, 0 for rows A, B and C and 1 for D, keeping the
		/// row-vector layout.
		/// </summary>
		public Matrix44 ToMatrix44()
		{
			return new Matrix44
			{
				A = new Float4(A.X, A.Y, A.Z, 0f),
				B = new Float4(B.X, B.Y, B.Z, 0f),
				C = new Float4(C.X, C.Y, C.Z, 0f),
				D = new Float4(D.X, D.Y, D.Z, 1f)
			};
		}

		public bool Equals(Matrix34 obj)
		{
			if (!(obj is Matrix34))
			{
				return false;
			}
			Matrix34 matrix = obj;
			if (!A.Equals(matrix.A))
			{
				return false;
			}
			if (!B.Equals(matrix.B))
			{
				return false;
			}
			if (!C.Equals(matrix.C))
			{
				return false;
			}
			if (!D.Equals(matrix.D))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// D is left out of the hash, so matrices differing only in translation share a hash code
		/// while Equals still tells them apart.
		/// </summary>
		public override int GetHashCode()
		{
			return A.GetHashCode() + 17 * (B.GetHashCode() + 17 * C.GetHashCode());
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("A = ");
			stringBuilder.Append(A.ToString());
			stringBuilder.Append(", B = ");
			stringBuilder.Append(B.ToString());
			stringBuilder.Append(", C = ");
			stringBuilder.Append(C.ToString());
			stringBuilder.Append(", D = ");
			stringBuilder.Append(D.ToString());
			return stringBuilder.ToString();
		}
	}
}
