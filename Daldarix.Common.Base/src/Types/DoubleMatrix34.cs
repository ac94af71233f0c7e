/*
 * A double-precision 3x4 affine transform stored as four row vectors: a, b and c hold the 3x3
 * linear part and d the translation, and vectors are treated as rows multiplied on the left.
 * Public fields allow direct component writes, while the matching properties are what XML
 * serialization uses. Factory methods build identity, scale, translation and axis-angle rotation
 * matrices, Multiply composes two transforms, and conversion operators move values to and from the
 * single-precision Matrix34.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Types
{
	[TypeConverter(typeof(MatrixConverter))]
	[Serializable]
	public struct DoubleMatrix34
	{
		/// <summary>
		/// Each row is marked ignored so XML serialization writes it once, through its property,
		/// rather than twice.
		/// </summary>
		[XmlIgnore]
		public Double3 a;
		[XmlElement]
		public Double3 A { get { return a; } set { a = value; } }
		[XmlIgnore]
		public Double3 b;
		[XmlElement]
		public Double3 B { get { return b; } set { b = value; } }
		[XmlIgnore]
		public Double3 c;
		[XmlElement]
		public Double3 C { get { return c; } set { c = value; } }
		[XmlIgnore]
		public Double3 d;
		[XmlElement]
		public Double3 D { get { return d; } set { d = value; } }

		public static DoubleMatrix34 Identity
		{
			get
			{
				return new DoubleMatrix34(
					new Double3(1, 0, 0),
					new Double3(0, 1, 0),
					new Double3(0, 0, 1),
					new Double3(0, 0, 0));
			}
		}

		public DoubleMatrix34(Double3 a, Double3 b, Double3 c, Double3 d)
		{
			this.a = a;
			this.b = b;
			this.c = c;
			this.d = d;
		}

		public static implicit operator DoubleMatrix34(Matrix34 m)
		{
			return new DoubleMatrix34(new Double3(m.a), new Double3(m.b), new Double3(m.c), new Double3(m.d));
		}

		/// <summary>
		/// Explicit because every component is narrowed with a float cast, which drops precision
		/// and turns values beyond float range into infinity.
		/// </summary>
		public static explicit operator Matrix34(DoubleMatrix34 m)
		{
			return new Matrix34(
				new Float3( (float)m.a.x, (float)m.a.y, (float)m.a.z),
				new Float3( (float)m.b.x, (float)m.b.y, (float)m.b.z),
				new Float3( (float)m.c.x, (float)m.c.y, (float)m.c.z),
				new Float3( (float)m.d.x, (float)m.d.y, (float)m.d.z));
		}

		public override string ToString()
		{
			return "(" + a + "), (" + b + "), (" + c + "), (" + d + ")";
		}

		// Transforms 3d vector by 3x4 matrix
		public Double3 Transform(Double3 input)
		{
			Double3 result;
			// Row-vector form: x*a + y*b + z*c + d. For example, Translation((5,0,0)) applied to
			// (1,2,3) gives (6,2,3).
			result.x = input.x*a.x + input.y*b.x + input.z*c.x + d.x;
			result.y = input.x*a.y + input.y*b.y + input.z*c.y + d.y;
			result.z = input.x*a.z + input.y*b.z + input.z*c.z + d.z;

			return result;
		}

		// Transforms 3d vector by matrix without translation
		public Double3 Transform3x3(Double3 input)
		{
			Double3 result;
			// Skips d, so only the linear part acts, which suits directions rather than points.
			result.x = input.x*a.x + input.y*b.x + input.z*c.x ;
			result.y = input.x*a.y + input.y*b.y + input.z*c.y ;
			result.z = input.x*a.z + input.y*b.z + input.z*c.z ;

			return result;
		}

		// Transforms 4d vector by 3x4 matrix
		public Double3 Transform(Double4 input)
		{
			Double3 result;
			// w scales the translation row, so w = 1 matches Transform(Double3) and w = 0 matches
			// Transform3x3.
			result.x = input.x*a.x + input.y*b.x + input.z*c.x  + input.w*d.x;
			result.y = input.x*a.y + input.y*b.y + input.z*c.y  + input.w*d.y;
			result.z = input.x*a.z + input.y*b.z + input.z*c.z  + input.w*d.z;

			return result;
		}

		/// <summary>
		/// Order matters: transforming v by left * right equals transforming by left first and then
		/// by right.
		/// </summary>
		public static DoubleMatrix34 operator *(DoubleMatrix34 left, DoubleMatrix34 right)
		{
			return Multiply(left, right);
		}

		// Matrix multiply.
		public static DoubleMatrix34 Multiply(DoubleMatrix34 m1, DoubleMatrix34 m2)
		{
			DoubleMatrix34 m = default(DoubleMatrix34);
			// The 3x3 parts multiply as ordinary matrices, treating each matrix as having a fourth
			// column of (0,0,0,1).
			m.a.x = m1.a.x * m2.a.x + m1.a.y * m2.b.x + m1.a.z * m2.c.x;
			m.a.y = m1.a.x * m2.a.y + m1.a.y * m2.b.y + m1.a.z * m2.c.y;
			m.a.z = m1.a.x * m2.a.z + m1.a.y * m2.b.z + m1.a.z * m2.c.z;

			m.b.x = m1.b.x * m2.a.x + m1.b.y * m2.b.x + m1.b.z * m2.c.x;
			m.b.y = m1.b.x * m2.a.y + m1.b.y * m2.b.y + m1.b.z * m2.c.y;
			m.b.z = m1.b.x * m2.a.z + m1.b.y * m2.b.z + m1.b.z * m2.c.z;

			m.c.x = m1.c.x * m2.a.x + m1.c.y * m2.b.x + m1.c.z * m2.c.x;
			m.c.y = m1.c.x * m2.a.y + m1.c.y * m2.b.y + m1.c.z * m2.c.y;
			m.c.z = m1.c.x * m2.a.z + m1.c.y * m2.b.z + m1.c.z * m2.c.z;

			// m1's translation goes through m2's linear part, then m2's translation is added, so
			// the result equals (v*m1 + m1.d)*m2 + m2.d.
			m.d.x = m1.d.x * m2.a.x + m1.d.y * m2.b.x + m1.d.z * m2.c.x + m2.d.x;
			m.d.y = m1.d.x * m2.a.y + m1.d.y * m2.b.y + m1.d.z * m2.c.y + m2.d.y;
			m.d.z = m1.d.x * m2.a.z + m1.d.y * m2.b.z + m1.d.z * m2.c.z + m2.d.z;

			return m;
		}

        /// <summary>
        /// Only the 3x3 part is transposed and the translation is dropped. For a pure rotation,
        /// this gives the inverse rotation.
        /// </summary>
        public static DoubleMatrix34 Transpose(DoubleMatrix34 m)
        {
            DoubleMatrix34 trans;
            trans.a = new Double3(m.a.x, m.b.x, m.c.x);
            trans.b = new Double3(m.a.y, m.b.y, m.c.y);
            trans.c = new Double3(m.a.z, m.b.z, m.c.z);
            trans.d = new Double3(0, 0, 0);
            return trans;
        }

        public static DoubleMatrix34 Scale(Double3 scale)
        {
            // The starting value is overwritten by the four row assignments below, so it has no
            // effect on the result.
            DoubleMatrix34 m = new Matrix34();
            m.a = new Double3(scale.x, 0, 0);
            m.b = new Double3(0, scale.y, 0);
            m.c = new Double3(0, 0, scale.z);
            m.d = new Double3(0, 0, 0);
            return m;
        }
		
        public static DoubleMatrix34 Scale(double scale)
        {
            // Left unassigned on purpose: C# accepts the struct because every field is set before
            // it is returned.
            DoubleMatrix34 m;
            m.a = new Double3(scale, 0, 0);
            m.b = new Double3(0, scale, 0);
            m.c = new Double3(0, 0, scale);
            m.d = new Double3(0, 0, 0);
            return m;
        }

        public static DoubleMatrix34 Translation(Double3 trans)
        {
            // Starting from Identity keeps the linear part unchanged, so only the translation row
            // differs.
            DoubleMatrix34 i = DoubleMatrix34.Identity;
            i.d = trans;
            return i;
        }

        public static DoubleMatrix34 Rotation(double radians, Double3 axis)
        {
            double theta = radians;
            DoubleMatrix34 r;
            
            double c = Math.Cos(theta);
            double s = Math.Sin(theta);
            double t = 1 - c;
            // Normalizing the axis lets callers pass an axis of any nonzero length.
            Double3 naxis = Double3.Normalize(axis);

		    // Axis-angle formula. Example: 90 degrees about (0,0,1) gives c=0, s=1, t=1, so the
		    // rows are a=(0,1,0), b=(-1,0,0), c=(0,0,1), and Transform maps (1,0,0) to (0,1,0).
		    r.a = new Double3(
			    t*naxis.x*naxis.x + c,
			    t*naxis.x*naxis.y + s*naxis.z,
			    t*naxis.x*naxis.z - s*naxis.y);
		    r.b = new Double3(
			    t*naxis.x*naxis.y - s*naxis.z,
			    t*naxis.y*naxis.y + c,
			    t*naxis.y*naxis.z + s*naxis.x);
		    r.c = new Double3(
			    t*naxis.x*naxis.z + s*naxis.y,
			    t*naxis.y*naxis.z - s*naxis.x,
			    t*naxis.z*naxis.z + c);
            // The translation row is zero, so the rotation turns points about the origin.
            r.d = new Double3(0, 0, 0);
            
            return r;
        }
	}
}
