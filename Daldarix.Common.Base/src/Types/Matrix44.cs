using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Types
{
	/// <summary>
	/// 4x4 matrix in row-vector convention like Matrix34: a point p maps to p.x*a + p.y*b +
	/// p.z*c + p.w*d, and in a product m1 * m2, m1 is applied first. Projections follow the
	/// right-handed Direct3D layout: the camera looks along -z, clip w is -z and depth runs from 0
	/// at the near plane to 1 at the far plane.
	/// </summary>
	[TypeConverter(typeof(MatrixConverter))]
	[Serializable]
	public struct Matrix44
	{
		[XmlIgnore]
		public Float4 a;
		[XmlElement]
		public Float4 A { get { return a; } set { a = value; } }
		[XmlIgnore]
		public Float4 b;
		[XmlElement]
		public Float4 B { get { return b; } set { b = value; } }
		[XmlIgnore]
		public Float4 c;
		[XmlElement]
		public Float4 C { get { return c; } set { c = value; } }
		[XmlIgnore]
		public Float4 d;
		[XmlElement]
		public Float4 D { get { return d; } set { d = value; } }

		public static Matrix44 Identity
		{
			get
			{
				return new Matrix44(
					new Float4( 1, 0, 0, 0 ),
					new Float4( 0, 1, 0, 0 ),
					new Float4( 0, 0, 1, 0 ),
					new Float4( 0, 0, 0, 1 ) );
			}
		}

		public Matrix44( Float4 a, Float4 b, Float4 c, Float4 d )
		{
			this.a = a;
			this.b = b;
			this.c = c;
			this.d = d;
		}

		/// <summary>
		/// Row by row: the first four values are row a.
		/// </summary>
		public Matrix44( float ax, float ay, float az, float aw,
										 float bx, float by, float bz, float bw,
										 float cx, float cy, float cz, float cw,
										 float dx, float dy, float dz, float dw )
		{
			a = new Float4( ax, ay, az, aw );
			b = new Float4( bx, by, bz, bw );
			c = new Float4( cx, cy, cz, cw );
			d = new Float4( dx, dy, dz, dw );
		}

		public static Matrix44 operator *( Matrix44 m1, Matrix44 m2 )
		{
			return Multiply( m1, m2 );
		}

		public static Matrix44 Multiply( Matrix44 m1, Matrix44 m2 )
		{
			Matrix44 m;
			m.a = m2.Transform( m1.a );
			m.b = m2.Transform( m1.b );
			m.c = m2.Transform( m1.c );
			m.d = m2.Transform( m1.d );
			return m;
		}

		/// <summary>
		/// The affine m1 (applied first) is widened with the column (0,0,0,1).
		/// </summary>
		public static Matrix44 Multiply( Matrix34 m1, Matrix44 m2 )
		{
			return Multiply( m1.ToMatrix44(), m2 );
		}

		public Float4 Transform( Float4 input )
		{
			return new Float4(
				input.x * a.x + input.y * b.x + input.z * c.x + input.w * d.x,
				input.x * a.y + input.y * b.y + input.z * c.y + input.w * d.y,
				input.x * a.z + input.y * b.z + input.z * c.z + input.w * d.z,
				input.x * a.w + input.y * b.w + input.z * c.w + input.w * d.w );
		}

		public static Matrix44 Transpose( Matrix44 m )
		{
			return new Matrix44(
				new Float4( m.a.x, m.b.x, m.c.x, m.d.x ),
				new Float4( m.a.y, m.b.y, m.c.y, m.d.y ),
				new Float4( m.a.z, m.b.z, m.c.z, m.d.z ),
				new Float4( m.a.w, m.b.w, m.c.w, m.d.w ) );
		}

		/// <summary>
		/// Drops the fourth column; any projective part is lost.
		/// </summary>
		public Matrix34 ToMatrix34()
		{
			return ToMatrix34( this );
		}

		public static Matrix34 ToMatrix34( Matrix44 m )
		{
			return new Matrix34(
				new Float3( m.a.x, m.a.y, m.a.z ),
				new Float3( m.b.x, m.b.y, m.b.z ),
				new Float3( m.c.x, m.c.y, m.c.z ),
				new Float3( m.d.x, m.d.y, m.d.z ) );
		}

		/// <summary>
		/// Perspective projection with vertical field of view vFov (radians). offsetX and offsetY
		/// shift the image in normalized device units; skew adds skew times y to x.
		/// </summary>
		public static Matrix44 PerspectiveFov( float vFov, float aspectRatio, float nearPlane, float farPlane,
																					 float offsetX = 0, float offsetY = 0, float skew = 0 )
		{
			float yScale = 1 / (float)Math.Tan( vFov * 0.5f );
			float xScale = yScale / aspectRatio;
			float depth = farPlane / ( nearPlane - farPlane );

			return new Matrix44(
				xScale, 0, 0, 0,
				skew * yScale, yScale, 0, 0,
				-offsetX, -offsetY, depth, -1,
				0, 0, nearPlane * depth, 0 );
		}

		/// <summary>
		/// Orthographic projection; height is half the visible height, so y from -height to
		/// height lands on -1 to 1, and x likewise with height * aspectRatio.
		/// </summary>
		public static Matrix44 OrthoProjection( float height, float aspectRatio, float nearPlane, float farPlane )
		{
			float range = 1 / ( nearPlane - farPlane );
			return new Matrix44(
				1 / ( height * aspectRatio ), 0, 0, 0,
				0, 1 / height, 0, 0,
				0, 0, range, 0,
				0, 0, nearPlane * range, 1 );
		}

		/// <summary>
		/// Applied after a projection: the window center ± crop (normalized device units) is
		/// stretched onto the whole -1..1 range, e.g. a small crop zooms onto a picking region.
		/// </summary>
		public static Matrix44 GetPostProjectionShiftOffsetMatrix( Float2 center, Float2 crop )
		{
			return new Matrix44(
				1 / crop.x, 0, 0, 0,
				0, 1 / crop.y, 0, 0,
				0, 0, 1, 0,
				-center.x / crop.x, -center.y / crop.y, 0, 1 );
		}

		public override string ToString()
		{
			return "(" + a + "), (" + b + "), (" + c + "), (" + d + ")";
		}
	}
}
