using System;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.ImportExport.GltfExporter
{
    /// <summary>
    /// Mutable rotation type. Operators return new instances, but the From* methods overwrite this
    /// one in place. Fields are stored X, Y, Z, W, yet the four-float constructor takes W first.
    /// </summary>
    public class Quaternion
    {

        public float X;

        public float Y;

        public float Z;

        public float W;

        /// <summary>
        /// All four parts are zero, which is not a rotation. The identity rotation is (W=1, 0, 0,
        /// 0), as in IDENTITY.
        /// </summary>
        public Quaternion()
        {
            //leave it all 0 just faster instantiation than using constructors to set 0 values
            X = 0;
            Y = 0;
            Z = 0;
            W = 0;
        }

        /// <summary>
        /// Argument order is w, x, y, z, so new Quaternion(1, 0, 0, 0) is the identity.
        /// </summary>
        public Quaternion(float w, float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
        public Quaternion(Matrix34 rot)
        {
            FromRotationMatrix(rot);
        }

        public Quaternion(float rfAngle, Float3 rkAxis)
        {
            FromAngleAxis(rfAngle, rkAxis);
        }

        public Quaternion(Float3 xaxis, Float3 yaxis, Float3 zaxis)
        {
            FromAxes(xaxis, yaxis, zaxis);
        }

        /// <summary>
        /// Reads the 3x3 rotation in A, B, C and ignores any translation. Worked example: the
        /// identity matrix has trace 3, so fRoot = 2, W = 1, then fRoot = 0.25 and X = Y = Z = 0.
        /// </summary>
        public void FromRotationMatrix(Matrix34 kRot)
        {
            // Algorithm in Ken Shoemake's article in 1987 SIGGRAPH course notes
            // article "Quaternion Calculus and Fast Animation".

            float fTrace = kRot.A[0] + kRot.B[1] + kRot.C[2];
            float fRoot;

            // With a positive trace, W is the largest part. Dividing by 4w therefore never divides
            // by a small number.
            if (fTrace > 0.0f)
            {
                // |w| > 1/2, may as well choose w > 1/2
                fRoot = (float)System.Math.Sqrt(fTrace + 1.0f);  // 2w
                W = 0.5f * fRoot;
                fRoot = 0.5f / fRoot;  // 1/(4w)
                X = (kRot.C[1] - kRot.B[2]) * fRoot;
                Y = (kRot.A[2] - kRot.C[0]) * fRoot;
                Z = (kRot.B[0] - kRot.A[1]) * fRoot;
            }
            else
            {
                // |w| <= 1/2
                int[] s_iNext = new int[] { 1, 2, 0 };
                int i = 0;
                // Picks the largest diagonal entry so the square root is as large as possible.
                // This keeps 0.5 / fRoot from blowing up.
                if (kRot.B[1] > kRot.A[0])
                    i = 1;
                if (kRot.C[2] > kRot[i][i])
                    i = 2;
                int j = s_iNext[i];
                int k = s_iNext[j];

                fRoot = (float)System.Math.Sqrt(kRot[i][i] - kRot[j][j] - kRot[k][k] + 1.0f);
                int[] axes = new int[] { 0, 1, 2 };
                // The indexer maps 0, 1, 2 to X, Y, Z, so i, j, k choose vector parts. W is set
                // directly.
                this[axes[i]] = 0.5f * fRoot;
                fRoot = 0.5f / fRoot;
                W = (kRot[k][j] - kRot[j][k]) * fRoot;
                this[axes[j]] = (kRot[j][i] + kRot[i][j]) * fRoot;
                this[axes[k]] = (kRot[k][i] + kRot[i][k]) * fRoot;
            }
        }

        /// <summary>
        /// Fills only the 3x3 part of kRot. It is a pure rotation only when this quaternion has
        /// unit length; otherwise it also scales.
        /// </summary>
        public void ToRotationMatrix(ref Matrix34 kRot)
        {
            float fTx = X + X;
            float fTy = Y + Y;
            float fTz = Z + Z;
            float fTwx = fTx * W;
            float fTwy = fTy * W;
            float fTwz = fTz * W;
            float fTxx = fTx * X;
            float fTxy = fTy * X;
            float fTxz = fTz * X;
            float fTyy = fTy * Y;
            float fTyz = fTz * Y;
            float fTzz = fTz * Z;

            // matrix has no translation information and is of the form
            //   |           |
            //   |   3x3     |   0
            //   |  rotation |
            //   |           |
            //   |-----------|
            //   |           |
            //   | 0  0  0   |   1
            //   |           |
            kRot.A[0] = 1.0f - (fTyy + fTzz);
            kRot.A[1] = fTxy - fTwz;
            kRot.A[2] = fTxz + fTwy;
            kRot.B[0] = fTxy + fTwz;
            kRot.B[1] = 1.0f - (fTxx + fTzz);
            kRot.B[2] = fTyz - fTwx;
            kRot.C[0] = fTxz - fTwy;
            kRot.C[1] = fTyz + fTwx;
            kRot.C[2] = 1.0f - (fTxx + fTyy);
        }

        /// <summary>
        /// The angle is in radians, and the axis is not normalised here. Worked example: an angle
        /// of pi about (0, 0, 1) gives W = 0 and Z = 1.
        /// </summary>
        public void FromAngleAxis(float rfAngle, Float3 rkAxis)
        {
            // assert:  axis[] is unit length
            //
            // The quaternion representing the rotation is
            //   q = cos(A/2)+sin(A/2)*(x*i+y*j+z*k)

            float fHalfAngle = 0.5f * rfAngle;
            float fSin = (float)System.Math.Sin(fHalfAngle);
            W = (float)System.Math.Cos(fHalfAngle);
            X = fSin * rkAxis.X;
            Y = fSin * rkAxis.Y;
            Z = fSin * rkAxis.Z;
        }

        /// <summary>
        /// Expects a unit quaternion, because Acos(W) is NaN when |W| &gt; 1. The angle comes out
        /// in [0, 2*pi].
        /// </summary>
        public void ToAngleAxis(ref float rfAngle, ref Float3 rkAxis)
        {
            // The quaternion representing the rotation is
            //   q = cos(A/2)+sin(A/2)*(x*i+y*j+z*k)

            float fSqrLength = X * X + Y * Y + Z * Z;
            if (fSqrLength > 0.0)
            {
                rfAngle = 2.0f * (float)System.Math.Acos(W);
                float fInvLength = 1.0f / (float)System.Math.Sqrt(fSqrLength);
                rkAxis.X = X * fInvLength;
                rkAxis.Y = Y * fInvLength;
                rkAxis.Z = Z * fInvLength;
            }
            else
            {
                // angle is 0 (mod 2*pi), so any axis will do
                rfAngle = 0.0f;
                rkAxis.X = 1.0f;
                rkAxis.Y = 0.0f;
                rkAxis.Z = 0.0f;
            }
        }

        /// <summary>
        /// Each array entry becomes one matrix column, so at least three entries are required. The
        /// axes should be orthonormal.
        /// </summary>
        public void FromAxes(Float3[] akAxis)
        {
            Matrix34 kRot;
            kRot = new Matrix34();

            for (int iCol = 0; iCol < 3; iCol++)
            {
                kRot.A[iCol] = akAxis[iCol].X;
                kRot.B[iCol] = akAxis[iCol].Y;
                kRot.C[iCol] = akAxis[iCol].Z;
            }

            FromRotationMatrix(kRot);
        }

        public void FromAxes(Float3 xaxis, Float3 yaxis, Float3 zaxis)
        {
            Matrix34 kRot;
            kRot = new Matrix34();

            kRot.A[0] = xaxis.X;
            kRot.B[0] = xaxis.Y;
            kRot.C[0] = xaxis.Z;
            kRot.A[1] = yaxis.X;
            kRot.B[1] = yaxis.Y;
            kRot.C[1] = yaxis.Z;
            kRot.A[2] = zaxis.X;
            kRot.B[2] = zaxis.Y;
            kRot.C[2] = zaxis.Z;

            FromRotationMatrix(kRot);
        }

        /// <summary>
        /// Matches column 0 of the matrix that ToRotationMatrix builds.
        /// </summary>
        public Float3 xAxis()
        {
            float fTx = 2.0f * X;
            float fTy = 2.0f * Y;
            float fTz = 2.0f * Z;
            float fTwy = fTy * W;
            float fTwz = fTz * W;
            float fTxy = fTy * X;
            float fTxz = fTz * X;
            float fTyy = fTy * Y;
            float fTzz = fTz * Z;

            return new Float3
            (
                1.0f - (fTyy + fTzz), // column 0
                fTxy + fTwz,          // column 1
                fTxz - fTwy           // column 2
            );
        }

        public Float3 yAxis()
        {
            float fTx = 2.0f * X;
            float fTy = 2.0f * Y;
            float fTz = 2.0f * Z;
            float fTwx = fTx * W;
            float fTwz = fTz * W;
            float fTxx = fTx * X;
            float fTxy = fTy * X;
            float fTyz = fTz * Y;
            float fTzz = fTz * Z;

            return new Float3
            (
                fTxy - fTwz,
                1.0f - (fTxx + fTzz),
                fTyz + fTwx
            );
        }

        public Float3 zAxis()
        {
            float fTx = 2.0f * X;
            float fTy = 2.0f * Y;
            float fTz = 2.0f * Z;
            float fTwx = fTx * W;
            float fTwy = fTy * W;
            float fTxx = fTx * X;
            float fTxz = fTz * X;
            float fTyy = fTy * Y;
            float fTyz = fTz * Y;

            return new Float3
            (
                fTxz + fTwy,
                fTyz - fTwx,
                1.0f - (fTxx + fTyy)
            );
        }

        /// <summary>
        /// Each returned axis is one column of the matrix from ToRotationMatrix.
        /// </summary>
        public void ToAxes(ref Float3 xaxis, ref Float3 yaxis, ref Float3 zaxis)
        {
            Matrix34 kRot;
            kRot = new Matrix34();

            ToRotationMatrix(ref kRot);

            xaxis.X = kRot[0][0];
            xaxis.Y = kRot[1][0];
            xaxis.Z = kRot[2][0];

            yaxis.X = kRot[0][1];
            yaxis.Y = kRot[1][1];
            yaxis.Z = kRot[2][1];

            zaxis.X = kRot[0][2];
            zaxis.Y = kRot[1][2];
            zaxis.Z = kRot[2][2];
        }

        public static Quaternion operator +(Quaternion a, Quaternion rkQ)
        {
            return new Quaternion
            (
                a.W + rkQ.W,
                a.X + rkQ.X,
                a.Y + rkQ.Y,
                a.Z + rkQ.Z
            );
        }

        public static Quaternion operator -(Quaternion a, Quaternion rkQ)
        {
            return new Quaternion
            (
                a.W - rkQ.W,
                a.X - rkQ.X,
                a.Y - rkQ.Y,
                a.Z - rkQ.Z
            );
        }

        /// <summary>
        /// Hamilton product. With unit quaternions, (a * b) * v rotates v by b first and then by a.
        /// </summary>
        public static Quaternion operator *(Quaternion a, Quaternion rkQ)
        {
            // NOTE:  Multiplication is not generally commutative, so in most
            // cases p*q != q*p.
            return new Quaternion
            (
                  a.W * rkQ.W - a.X * rkQ.X - a.Y * rkQ.Y - a.Z * rkQ.Z,
                  a.W * rkQ.X + a.X * rkQ.W + a.Y * rkQ.Z - a.Z * rkQ.Y,
                  a.W * rkQ.Y + a.Y * rkQ.W + a.Z * rkQ.X - a.X * rkQ.Z,
                  a.W * rkQ.Z + a.Z * rkQ.W + a.X * rkQ.Y - a.Y * rkQ.X
           );
        }



        public static Quaternion operator *(Quaternion a, float fScalar)
        {
            return new Quaternion
            (
                fScalar * a.W,
                fScalar * a.X,
                fScalar * a.Y,
                fScalar * a.Z
            );
        }

        /// <summary>
        /// Having both operand orders lets Slerp write coefficient * quaternion.
        /// </summary>
        public static Quaternion operator *(float fScalar, Quaternion rkQ)
        {
            return new Quaternion
            (
                fScalar * rkQ.W,
                fScalar * rkQ.X,
                fScalar * rkQ.Y,
                fScalar * rkQ.Z
            );
        }

        public static Quaternion operator -(Quaternion a)
        {
            return new Quaternion(-a.W, -a.X, -a.Y, -a.Z);
        }

        /// <summary>
        /// For unit quaternions this is the cosine of half the angle between them. A negative value
        /// means -rkQ is the nearer representation.
        /// </summary>
        public float Dot(Quaternion rkQ)
        {
            return W * rkQ.W + X * rkQ.X + Y * rkQ.Y + Z * rkQ.Z;
        }

        public float Norm()
        {
            return (float)System.Math.Sqrt(W * W + X * X + Y * Y + Z * Z);
        }

        /// <summary>
        /// Gets the inverse of this quaternion, guards against division by zero.
        /// NOTE: This function is denoted by a hat rather than by a negative exponent.
        /// The inverse of Q is Q-hat
        /// </summary>
        public Quaternion Inverse()
        {
            // Uses the squared length, because the inverse is the conjugate divided by |q|^2.
            // Worked example: (2, 0, 0, 0) inverts to (0.5, 0, 0, 0).
            float fNorm = W * W + X * X + Y * Y + Z * Z;
            if (fNorm > 0.0)
            {
                float fInvNorm = 1.0f / fNorm;
                return new Quaternion
                (
                    W * fInvNorm,
                    -X * fInvNorm,
                    -Y * fInvNorm,
                    -Z * fInvNorm
                );
            }
            else
            {
                return Quaternion.ZERO;
            }
        }

        /// <summary>
        /// Shared threshold for Exp, Log, Slerp and SlerpExtraSpins. Changing it affects all four.
        /// </summary>
        public static float msEpsilon = 1e-03f;

        /// <summary>
        /// gets the inverse of this quaternion, assuming the quaternion is a unit quaternion.
        /// </summary>
        public Quaternion UnitInverse()
        {
            // Plain conjugate. It equals Inverse() only when the length is 1.
            return new Quaternion
            (
                W,
                -X,
                -Y,
                -Z
            );
        }

        /// <summary>
        /// Treats (X, Y, Z) as angle * axis. Below msEpsilon, sin(a)/a is taken as 1 to avoid
        /// dividing by almost zero. Worked example: W = 0 and Z = pi/2 give W = 0 and Z = 1.
        /// </summary>
        public Quaternion Exp()
        {
            float fAngle = (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);
            float fSin = (float)System.Math.Sin(fAngle);

            Quaternion kResult = new Quaternion();
            kResult.W = (float)System.Math.Exp(W) * (float)System.Math.Cos(fAngle);

            if (System.Math.Abs(fAngle) >= msEpsilon)
            {
                float fCoeff = (float)System.Math.Exp(W) * (fSin / fAngle);
                kResult.X = fCoeff * X;
                kResult.Y = fCoeff * Y;
                kResult.Z = fCoeff * Z;
            }
            else
            {
                kResult.X = (float)System.Math.Exp(W) * X;
                kResult.Y = (float)System.Math.Exp(W) * Y;
                kResult.Z = (float)System.Math.Exp(W) * Z;
            }

            return kResult;
        }

        /// <summary>
        /// Meant for unit quaternions, so the real part of the result is always 0. When |W| &gt;= 1
        /// or sin is tiny, the vector part is returned unchanged, since angle/sin tends to 1.
        /// </summary>
        public Quaternion Log()
        {
            Quaternion kResult = new Quaternion();
            kResult.W = 0.0f;

            if (System.Math.Abs(W) < 1.0f)
            {
                float fAngle = (float)System.Math.Atan2((float)System.Math.Sqrt(X * X + Y * Y + Z * Z), W);
                float fSin = (float)System.Math.Sin(fAngle);
                if (System.Math.Abs(fSin) >= msEpsilon)
                {
                    float fCoeff = fAngle / fSin;
                    kResult.X = fCoeff * X;
                    kResult.Y = fCoeff * Y;
                    kResult.Z = fCoeff * Z;
                    return kResult;
                }
            }

            kResult.X = X;
            kResult.Y = Y;
            kResult.Z = Z;

            return kResult;
        }

        /// <summary>
        /// Computes v + 2w(q x v) + 2 q x (q x v). This is a rotation only for a unit quaternion.
        /// </summary>
        public static Float3 operator *(Quaternion a, Float3 v)
        {
            // nVidia SDK implementation
            Float3 uv, uuv;
            Float3 qvec = new Float3(a.X, a.Y, a.Z);
            uv = Float3.Cross(qvec, v);
            uuv = Float3.Cross(qvec, uv);
            uv *= (2.0f * a.W);
            uuv *= 2.0f;

            return v + uv + uuv;
        }

        public static Quaternion ZERO = new Quaternion(0, 0, 0, 0);

        public static Quaternion IDENTITY = new Quaternion(1, 0, 0, 0);

        private bool equals(Quaternion rhs, float tolerance)
        {
            float fCos = Dot(rhs);
            // 2cos^2 - 1 squares away the sign, so q and -q compare as equal.
            float angle = (float)System.Math.Acos(2.0f * fCos * fCos - 1.0f);
            return (System.Math.Abs(angle) <= tolerance);
        }

        /*!
        @remarks
            Performs Spherical linear interpolation between two quaternions, and returns the result.
            Slerp has the proprieties of performing the interpolation at constant velocity, and
            being torque-minimal (unless shortestPath=false). However, it's NOT commutative,
            which means q1.Slerp(q2) does not necessarily equals q2.Slerp(q1).
        @return
            Interpolated quaternion
        @param t
            Interpolation factor (between 0.0 and 1.0)

        @param rkP
            First quaternion

        @param rkQ
            Second quaternion

        @param shortestPath
            Whether to use the shortest path
        */
        /// <summary>
        /// spherical linear interpolation
        /// </summary>
        /// <param name="fT">percentage between Quaternions</param>
        /// <param name="rkP">The Start Quaternion</param>
        /// <param name="rkQ">The End Quaternion</param>
        /// <param name="shortest">The shortest rotation is calculated if true</param>
        /// <returns>The interpolated quaternion at percent fT</returns>
        public Quaternion Slerp(float fT, Quaternion rkP, Quaternion rkQ, bool shortestPath = true)
        {
            // Instance method that reads none of this instance's fields.
            float fCos = rkP.Dot(rkQ);
            Quaternion rkT;

            // Do we need to invert rotation?
            if (fCos < 0.0f && shortestPath)
            {
                fCos = -fCos;
                rkT = -rkQ;
            }
            else
            {
                rkT = rkQ;
            }

            // When the inputs are nearly parallel, sin is close to 0 and 1/fSin would explode. The
            // normalised linear blend is used instead.
            if (System.Math.Abs(fCos) < 1 - msEpsilon)
            {
                // Standard case (slerp)
                float fSin = (float)System.Math.Sqrt(1 - fCos * fCos);
                float fAngle = (float)System.Math.Atan2(fSin, fCos);
                float fInvSin = 1.0f / fSin;
                float fCoeff0 = (float)System.Math.Sin((1.0f - fT) * fAngle) * fInvSin;
                float fCoeff1 = (float)System.Math.Sin(fT * fAngle) * fInvSin;
                return fCoeff0 * rkP + fCoeff1 * rkT;
            }
            else
            {
                // There are two situations:
                // 1. "rkP" and "rkQ" are very close (fCos ~= +1), so we can do a linear
                //    interpolation safely.
                // 2. "rkP" and "rkQ" are almost inverse of each other (fCos ~= -1), there
                //    are an infinite number of possibilities interpolation. but we haven't
                //    have method to fix this case, so just use linear interpolation here.
                Quaternion t = (1.0f - fT) * rkP + fT * rkT;
                // taking the complement requires renormalisation
                t.normalise();
                return t;
            }
        }

        /// <summary>
        /// spherical linear interpolation
        /// </summary>
        /// <param name="fT">percentage between Quaternions</param>
        /// <param name="rkP">The Start Quaternion</param>
        /// <param name="rkQ">The End Quaternion</param>
        /// <param name="iExtraSpins">The rotation to get to rkQ will be add 2*PI*iExtraSpins.</param>
        /// <returns>The interpolated quaternion at percent fT</returns>
        public Quaternion SlerpExtraSpins(float fT, Quaternion rkP, Quaternion rkQ, int iExtraSpins)
        {
            float fCos = rkP.Dot(rkQ);
            // No shortest-path flip is done here, and the inputs must be unit so that Acos stays
            // defined.
            float fAngle = (float)System.Math.Acos(fCos);

            if (System.Math.Abs(fAngle) < msEpsilon)
                return rkP;

            float fSin = (float)System.Math.Sin(fAngle);
            // Each extra spin adds pi in quaternion space, which is a full 2*pi turn of the
            // rotation.
            float fPhase = (float)System.Math.PI * iExtraSpins * fT;
            float fInvSin = 1.0f / fSin;
            float fCoeff0 = (float)System.Math.Sin((1.0f - fT) * fAngle - fPhase) * fInvSin;
            float fCoeff1 = (float)System.Math.Sin(fT * fAngle + fPhase) * fInvSin;
            return fCoeff0 * rkP + fCoeff1 * rkQ;
        }

        // setup for spherical quadratic interpolation
        public void Intermediate(Quaternion rkQ0, Quaternion rkQ1, Quaternion rkQ2, ref Quaternion rkA, ref Quaternion rkB)
        {
            // assert:  q0, q1, q2 are unit quaternions

            Quaternion kQ0inv = rkQ0.UnitInverse();
            Quaternion kQ1inv = rkQ1.UnitInverse();
            Quaternion rkP0 = kQ0inv * rkQ1;
            Quaternion rkP1 = kQ1inv * rkQ2;
            Quaternion kArg = 0.25f * (rkP0.Log() - rkP1.Log());
            Quaternion kMinus = -kArg;

            rkA = rkQ1 * kArg.Exp();
            rkB = rkQ1 * kMinus.Exp();
        }

        public Quaternion Squad(float fT, Quaternion rkP, Quaternion rkA, Quaternion rkB, Quaternion rkQ, bool shortestPath)
        {
            // The weight 2t(1 - t) is 0 at both ends and 0.5 at t = 0.5, so the control points
            // pull hardest mid-segment.
            float fSlerpT = 2.0f * fT * (1.0f - fT);
            Quaternion kSlerpP = Slerp(fT, rkP, rkQ, shortestPath);
            Quaternion kSlerpQ = Slerp(fT, rkA, rkB, true);
            return Slerp(fSlerpT, kSlerpP, kSlerpQ, true);
        }

        /// <summary>
        /// Normalizes this quaternion, and returns the previous length.
        /// </summary>
        public float normalise()
        {
            // A zero quaternion gives len 0, an infinite factor and NaN components.
            float len = Norm();
            float factor = 1.0f / len;
            X *= factor;
            Y *= factor;
            Z *= factor;
            W *= factor;
            return len;

        }

        /// <summary>
        /// Returns the roll angle.
        /// </summary>
        /// <remarks>
        /// Roll angle is defined as the angle between the Y-axis of the coordinate system
        /// and projection of external Y-axis (rotated quaternion) to the XY-plane of the coordinate system.
        /// External X and Y axis define an plane, normal of which has representation in the coordinate system
        /// with the vector which components are values of the quaternion. If this plane is parallel to the
        /// XY-plane of the coordinate system and external Y axis is turned upwards the roll angle is positive and
        /// approaches PI/2 as the external Y approaches its Z component which is parallel to the Z axis
        /// of the coordinate system. Similarly, if the external Y is turned downwards the roll angle is negative
        /// and approaches -PI/2 as the external Y approaches its -Z component which is parallel to the -Z axis
        /// of the coordinate system.
        /// </remarks>
        /// <param name="reprojectAxis">flag to reproject roll angle on the Z.Y plane</param>
        public float getRoll(bool reprojectAxis)
        {
            if (reprojectAxis)
            {
                // roll = atan2(localx.y, localx.x)
                // pick parts of xAxis() implementation that we need
                float fTy = 2.0f * Y;
                float fTz = 2.0f * Z;
                float fTwz = fTz * W;
                float fTxy = fTy * X;
                float fTyy = fTy * Y;
                float fTzz = fTz * Z;

                return (float)System.Math.Atan2(fTxy + fTwz, 1.0f - (fTyy + fTzz));
            }
            else
            {
                // Result lies in (-pi, pi].
                return (float)System.Math.Atan2(2 * (X * Y + W * Z), W * W + X * X - Y * Y - Z * Z);
            }
        }

        /// <summary>
        /// Returns the pitch angle
        /// </summary>
        /// <remarks>Pitch angle is defined as the angle between the Z-axis of the coordinate system and projection 
        /// of external Z-axis (rotated quaternion) to the ZY-plane of the coordinate system
        /// </remarks>
        /// <param name="reprojectAxis">flag to reproject pitch angle on the X.Z plane</param>
        public float getPitch(bool reprojectAxis)
        {
            if (reprojectAxis)
            {
                // pitch = atan2(localy.z, localy.y)
                // pick parts of yAxis() implementation that we need
                float fTx = 2.0f * X;
                float fTz = 2.0f * Z;
                float fTwx = fTx * W;
                float fTxx = fTx * X;
                float fTyz = fTz * Y;
                float fTzz = fTz * Z;

                return (float)System.Math.Atan2(fTyz + fTwx, 1.0f - (fTxx + fTzz));
            }
            else
            {
                // internal version
                return (float)System.Math.Atan2(2 * (Y * Z + W * X), W * W - X * X - Y * Y + Z * Z);
            }
        }

        /// <summary>
        /// Returns the yaw angle
        /// </summary>
        /// <remarks>Yaw angle is defined as the angle between the Z-axis of the coordinate system and 
        /// projection of external Z-axis (rotated quaternion) to the ZY-plane of the coordinate system
        /// </remarks>
        /// <param name="reprojectAxis">flag to reproject yaw angle on the X.Z plane</param>
        public float getYaw(bool reprojectAxis)
        {
            if (reprojectAxis)
            {
                // yaw = atan2(localz.x, localz.z)
                // pick parts of zAxis() implementation that we need
                float fTx = 2.0f * X;
                float fTy = 2.0f * Y;
                float fTz = 2.0f * Z;
                float fTwy = fTy * W;
                float fTxx = fTx * X;
                float fTxz = fTz * X;
                float fTyy = fTy * Y;

                return (float)System.Math.Atan2(fTxz + fTwy, 1.0f - (fTxx + fTyy));

            }
            else
            {
                // internal version
                return (float)System.Math.Asin(-2 * (X * Z - W * Y));
            }
        }

        /// <summary>
        /// Not constant speed like Slerp, but the result is always renormalised.
        /// </summary>
        public Quaternion nlerp(float fT, Quaternion rkP, Quaternion rkQ, bool shortestPath)
        {
            Quaternion result;
            float fCos = rkP.Dot(rkQ);
            if (fCos < 0.0f && shortestPath)
            {
                result = rkP + fT * (-rkQ - rkP);
            }
            else
            {
                result = rkP + fT * (rkQ - rkP);
            }
            result.normalise();
            return result;
        }

        /// <summary>
        /// Any index other than 0, 1 or 2, including negatives, reads or writes W.
        /// </summary>
        public float this[int i]
        {
            get
            {
                if (i == 0)
                {
                    return this.X;
                }
                else if (i == 1)
                {
                    return this.Y;
                }
                else if (i == 2)
                {
                    return this.Z;
                }
                else
                {
                    return this.W;
                }
            }
            set
            {
                if (i == 0)
                {
                    this.X = value;
                }
                else if (i == 1)
                {
                    this.Y = value;
                }
                else if (i == 2)
                {
                    this.Z = value;
                }
                else
                {
                    this.W = value;
                }
            }
        }

    };
}
