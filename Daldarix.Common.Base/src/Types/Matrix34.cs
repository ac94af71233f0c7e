using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Types
{
	/// <summary>
	/// Affine 3x4 matrix in row-vector convention: rows a, b and c are the images of the x, y and z
	/// axes and row d is the translation, so a point p maps to p.x*a + p.y*b + p.z*c + d. In a
	/// product m1 * m2, m1 is applied first.
	/// </summary>
	[TypeConverter(typeof(MatrixConverter))]
	[Serializable]
	public struct Matrix34
	{
		/// <summary>
		/// The public fields stay out of XML and the matching properties are written in their
		/// place, so each row is serialized once under A, B, C and D.
		/// </summary>
		[XmlIgnore]
		public Float3 a;
		[XmlElement]
		public Float3 A { get { return a; } set { a = value; } }
		[XmlIgnore]
		public Float3 b;
		[XmlElement]
		public Float3 B { get { return b; } set { b = value; } }
		[XmlIgnore]
		public Float3 c;
		[XmlElement]
		public Float3 C { get { return c; } set { c = value; } }
		[XmlIgnore]
		public Float3 d;
		[XmlElement]
		public Float3 D { get { return d; } set { d = value; } }

		public static Matrix34 Identity
		{
			get
			{
				return new Matrix34(
					new Float3( 1, 0, 0 ),
					new Float3( 0, 1, 0 ),
					new Float3( 0, 0, 1 ),
					new Float3( 0, 0, 0 ) );
			}
		}

		public Matrix34( Float3 a, Float3 b, Float3 c, Float3 d )
		{
			this.a = a;
			this.b = b;
			this.c = c;
			this.d = d;
		}

		/// <summary>
		/// Row by row: the first three values are row a, the last three the translation d.
		/// </summary>
		public Matrix34( float ax, float ay, float az,
										 float bx, float by, float bz,
										 float cx, float cy, float cz,
										 float dx, float dy, float dz )
		{
			a = new Float3( ax, ay, az );
			b = new Float3( bx, by, bz );
			c = new Float3( cx, cy, cz );
			d = new Float3( dx, dy, dz );
		}

		#region Products and transforms

		public static Matrix34 operator *( Matrix34 m1, Matrix34 m2 )
		{
			return Multiply( m1, m2 );
		}

		/// <summary>
		/// The implicit fourth column is (0,0,0,1), so the result's translation is m1's
		/// translation carried through m2's 3x3 part plus m2's own translation.
		/// </summary>
		public static Matrix34 Multiply( Matrix34 m1, Matrix34 m2 )
		{
			Matrix34 m;
			m.a = MultiplyRow( m1.a, m2 );
			m.b = MultiplyRow( m1.b, m2 );
			m.c = MultiplyRow( m1.c, m2 );
			m.d = m2.Transform( m1.d );
			return m;
		}

		private static Float3 MultiplyRow( Float3 row, Matrix34 m )
		{
			return new Float3(
				row.x * m.a.x + row.y * m.b.x + row.z * m.c.x,
				row.x * m.a.y + row.y * m.b.y + row.z * m.c.y,
				row.x * m.a.z + row.y * m.b.z + row.z * m.c.z );
		}

		/// <summary>
		/// Transforms a point, so the translation is applied.
		/// </summary>
		public Float3 Transform( Float3 input )
		{
			return new Float3(
				input.x * a.x + input.y * b.x + input.z * c.x + d.x,
				input.x * a.y + input.y * b.y + input.z * c.y + d.y,
				input.x * a.z + input.y * b.z + input.z * c.z + d.z );
		}

		/// <summary>
		/// The translation is weighted by w, which is kept.
		/// </summary>
		public Float4 Transform( Float4 input )
		{
			return new Float4(
				input.x * a.x + input.y * b.x + input.z * c.x + input.w * d.x,
				input.x * a.y + input.y * b.y + input.z * c.y + input.w * d.y,
				input.x * a.z + input.y * b.z + input.z * c.z + input.w * d.z,
				input.w );
		}

		/// <summary>
		/// Transforms a direction, so the translation is ignored.
		/// </summary>
		public Float3 Transform3x3( Float3 input )
		{
			return MultiplyRow( input, this );
		}

		#endregion

		#region Builders

		public static Matrix34 Translation( Float3 translation )
		{
			Matrix34 m = Identity;
			m.d = translation;
			return m;
		}

		public static Matrix34 Translation( float x, float y, float z )
		{
			return Translation( new Float3( x, y, z ) );
		}

		public static Matrix34 Scale( float scale )
		{
			return Scale( new Float3( scale, scale, scale ) );
		}

		public static Matrix34 Scale( Float3 scale )
		{
			return new Matrix34(
				new Float3( scale.x, 0, 0 ),
				new Float3( 0, scale.y, 0 ),
				new Float3( 0, 0, scale.z ),
				new Float3( 0, 0, 0 ) );
		}

		public static Matrix34 BuildScaleMatrix( float scale )
		{
			return Scale( scale );
		}

		/// <summary>
		/// Scales by scale along the unit direction axis through origin and leaves directions
		/// perpendicular to axis unchanged.
		/// </summary>
		public static Matrix34 ScaleOnAxis( Float3 axis, float scale, Float3 origin )
		{
			float k = scale - 1;
			Matrix34 m = new Matrix34(
				new Float3( 1 + k * axis.x * axis.x, k * axis.x * axis.y, k * axis.x * axis.z ),
				new Float3( k * axis.y * axis.x, 1 + k * axis.y * axis.y, k * axis.y * axis.z ),
				new Float3( k * axis.z * axis.x, k * axis.z * axis.y, 1 + k * axis.z * axis.z ),
				new Float3( 0, 0, 0 ) );
			return Translation( -origin ) * m * Translation( origin );
		}

		/// <summary>
		/// Scales matrix along the axes of basis, about the origin of basis: the product is
		/// matrix * inverse(B) * Scale(scale) * B with B the basis with unit-length axes.
		/// </summary>
		public static Matrix34 ScaleFromBasis( Matrix34 matrix, Float3 scale, Matrix34 basis )
		{
			return ScaleFromBasis( matrix, Scale( scale ), basis );
		}

		/// <summary>
		/// As above with the scale given as a matrix, applied in the frame of basis.
		/// </summary>
		public static Matrix34 ScaleFromBasis( Matrix34 matrix, Matrix34 scale, Matrix34 basis )
		{
			basis.Normalize();
			return matrix * basis.Invert() * scale * basis;
		}

		/// <summary>
		/// Positive radians turn x toward y about +z: with axis (0,0,1) and 90 degrees, a =
		/// (0,1,0). The axis is normalized; angles within 1e-8 of zero give Identity whatever the
		/// axis.
		/// </summary>
		public static Matrix34 Rotation( float radians, Float3 axis )
		{
			if (Math.Abs( radians ) < 1e-8f)
				return Identity;

			float cs = (float)Math.Cos( radians );
			float sn = (float)Math.Sin( radians );
			float t = 1 - cs;
			Float3 n = axis.Normalize();

			return new Matrix34(
				new Float3( t * n.x * n.x + cs, t * n.x * n.y + sn * n.z, t * n.x * n.z - sn * n.y ),
				new Float3( t * n.x * n.y - sn * n.z, t * n.y * n.y + cs, t * n.y * n.z + sn * n.x ),
				new Float3( t * n.x * n.z + sn * n.y, t * n.y * n.z - sn * n.x, t * n.z * n.z + cs ),
				new Float3( 0, 0, 0 ) );
		}

		public static Matrix34 BuildRotationMatrix( float radians, Float3 axis )
		{
			return Rotation( radians, axis );
		}

		public static Matrix34 RotationX( float radians )
		{
			float sn = (float)Math.Sin( radians );
			float cs = (float)Math.Cos( radians );
			return new Matrix34(
				new Float3( 1, 0, 0 ),
				new Float3( 0, cs, sn ),
				new Float3( 0, -sn, cs ),
				new Float3( 0, 0, 0 ) );
		}

		public static Matrix34 RotationY( float radians )
		{
			float sn = (float)Math.Sin( radians );
			float cs = (float)Math.Cos( radians );
			return new Matrix34(
				new Float3( cs, 0, -sn ),
				new Float3( 0, 1, 0 ),
				new Float3( sn, 0, cs ),
				new Float3( 0, 0, 0 ) );
		}

		public static Matrix34 RotationZ( float radians )
		{
			float sn = (float)Math.Sin( radians );
			float cs = (float)Math.Cos( radians );
			return new Matrix34(
				new Float3( cs, sn, 0 ),
				new Float3( -sn, cs, 0 ),
				new Float3( 0, 0, 1 ),
				new Float3( 0, 0, 0 ) );
		}

		public static Matrix34 BuildRotationMatrixX( float radians )
		{
			return RotationX( radians );
		}

		public static Matrix34 BuildRotationMatrixY( float radians )
		{
			return RotationY( radians );
		}

		/// <summary>
		/// Roll about z first, then pitch about x, then yaw about y; FactorYXZ gives the three
		/// angles back.
		/// </summary>
		public static Matrix34 RotationYawPitchRoll( float yaw, float pitch, float roll )
		{
			return RotationZ( roll ) * RotationX( pitch ) * RotationY( yaw );
		}

		/// <summary>
		/// Rotation about the axis through point: the point stays where it is.
		/// </summary>
		public static Matrix34 RotationAroundPoint( float radians, Float3 axis, Float3 point )
		{
			return Translation( -point ) * Rotation( radians, axis ) * Translation( point );
		}

		/// <summary>
		/// Applies rotation to start about point: start * Translation(-point) * rotation *
		/// Translation(point).
		/// </summary>
		public static Matrix34 RotateAroundPoint( Matrix34 start, Matrix34 rotation, Float3 point )
		{
			return start * Translation( -point ) * rotation * Translation( point );
		}

		/// <summary>
		/// Orthonormal frame whose a row is the unit direction; b is the part of +y (or of +z
		/// when direction is close to y) perpendicular to a, and c = a x b. The translation is
		/// zero.
		/// </summary>
		public static Matrix34 BuildOrthonormal( Float3 direction )
		{
			Float3 na = direction.Normalize();
			Float3 helper = Math.Abs( na.y ) > 0.999f ? new Float3( 0, 0, 1 ) : new Float3( 0, 1, 0 );
			Float3 nb = ( helper - na * Float3.Dot( na, helper ) ).Normalize();
			Float3 nc = Float3.Cross( na, nb );
			return new Matrix34( na, nb, nc, new Float3( 0, 0, 0 ) );
		}

		/// <summary>
		/// Camera matrix at eye looking at target: c points from target back to eye (the camera
		/// looks along -c), a = up x c and b = c x a, all unit length; d is eye. When eye and
		/// target coincide c is +z; an up parallel to the view is replaced by +z or +x.
		/// </summary>
		public static Matrix34 LookAt( Float3 eye, Float3 target, Float3 up )
		{
			Float3 back = eye - target;
			Float3 nc = back.Magnitude() > 0 ? back.Normalize() : new Float3( 0, 0, 1 );
			Float3 na = Float3.Cross( up, nc );
			if (na.Magnitude() < 1e-6f)
			{
				Float3 other = Math.Abs( nc.z ) < 0.9f ? new Float3( 0, 0, 1 ) : new Float3( 1, 0, 0 );
				na = Float3.Cross( other, nc );
			}
			na = na.Normalize();
			Float3 nb = Float3.Cross( nc, na );
			return new Matrix34( na, nb, nc, eye );
		}

		public static Matrix34 LookAt( Float3 eye, Float3 target )
		{
			return LookAt( eye, target, new Float3( 0, 1, 0 ) );
		}

		/// <summary>
		/// View matrix (world to camera) of LookAt: its orthonormal inverse.
		/// </summary>
		public static Matrix34 LookAtView( Float3 eye, Float3 target, Float3 up )
		{
			return InvertOrthonormal( LookAt( eye, target, up ) );
		}

		/// <summary>
		/// Camera matrix on a sphere around focus: distance back along its own c axis, oriented by
		/// twist about z, then incline about x, then azimuth about y, each angle negated. The
		/// five-part Decompose of the result gives -twist, -incline and -azimuth.
		/// </summary>
		public static Matrix34 PolarCamera( Float3 focus, float distance, float azimuth, float incline, float twist )
		{
			return Translation( 0, 0, distance ) * RotationZXY( -twist, -incline, -azimuth ) * Translation( focus );
		}

		/// <summary>
		/// Extrapolates matrix over time: it turns by rotation * time (axis times angle in
		/// radians) about its own position, then moves by velocity * time.
		/// </summary>
		public static Matrix34 AdvanceBy( Matrix34 matrix, Float3 velocity, Float3 rotation, float time )
		{
			Float3 turn = rotation * time;
			float angle = turn.Magnitude();
			Matrix34 result = matrix;
			if (angle > 0)
				result = matrix * RotationAroundPoint( angle, turn, matrix.d );
			result.d = result.d + velocity * time;
			return result;
		}

		private static Matrix34 RotationZXY( float z, float x, float y )
		{
			return RotationZ( z ) * RotationX( x ) * RotationY( y );
		}

		#endregion

		#region Compose and decompose

		/// <summary>
		/// Scale, then the rotation of Euler angles (z first, then x, then y), then translation.
		/// The three-part Decompose reverses it.
		/// </summary>
		public static Matrix34 Compose( Float3 translation, Float3 scale, Float3 rotation )
		{
			return Compose( translation, scale, rotation.z, rotation.x, rotation.y );
		}

		public static Matrix34 Compose( Float3 translation, Float3 scale, float rotationZ, float rotationX, float rotationY )
		{
			return Scale( scale ) * RotationZXY( rotationZ, rotationX, rotationY ) * Translation( translation );
		}

		public static Matrix34 Compose( Float3 translation, Float3 scale, Quaternion rotation )
		{
			return Scale( scale ) * rotation.ToMatrix34() * Translation( translation );
		}

		/// <summary>
		/// Assumes the matrix came from Compose, without shear. Scale is the length of each row; a
		/// mirror (negative determinant) is put into the y scale. Rotation holds the Euler angles
		/// x, y and z that Compose takes.
		/// </summary>
		public static void Decompose( Matrix34 matrix, out Float3 translation, out Float3 scale, out Float3 rotation )
		{
			float rz, rx, ry;
			Decompose( matrix, out translation, out scale, out rz, out rx, out ry );
			rotation = new Float3( rx, ry, rz );
		}

		public static void Decompose( Matrix34 matrix, out Float3 translation, out Float3 scale, out float rotationZ, out float rotationX, out float rotationY )
		{
			translation = matrix.d;
			scale = new Float3( matrix.a.Magnitude(), matrix.b.Magnitude(), matrix.c.Magnitude() );
			if (matrix.CalculateDeterminant() < 0)
				scale.y = -scale.y;

			Matrix34 r = matrix;
			r.a = SafeScale( r.a, scale.x );
			r.b = SafeScale( r.b, scale.y );
			r.c = SafeScale( r.c, scale.z );
			FactorZXY( r, out rotationZ, out rotationX, out rotationY );
		}

		private static Float3 SafeScale( Float3 row, float length )
		{
			return length != 0 ? row * ( 1 / length ) : row;
		}

		/// <summary>
		/// Euler angles of a rotation built as RotationYawPitchRoll: x is the pitch, y the yaw and
		/// z the roll, in radians.
		/// </summary>
		public static Float3 FactorYXZ( Matrix34 matrix )
		{
			float rz, rx, ry;
			FactorZXY( matrix, out rz, out rx, out ry );
			return new Float3( rx, ry, rz );
		}

		/// <summary>
		/// Angles of a pure rotation R = RotationZ(z) * RotationX(x) * RotationY(y). At x =
		/// ±pi/2 (gimbal lock) z is taken as 0 and the rest goes into y.
		/// </summary>
		private static void FactorZXY( Matrix34 r, out float z, out float x, out float y )
		{
			float sx = -r.c.y;
			if (sx > 1) sx = 1;
			if (sx < -1) sx = -1;
			x = (float)Math.Asin( sx );
			if (Math.Abs( sx ) < 0.99999f)
			{
				y = (float)Math.Atan2( r.c.x, r.c.z );
				z = (float)Math.Atan2( r.a.y, r.b.y );
			}
			else
			{
				z = 0;
				y = (float)Math.Atan2( -r.a.z, r.a.x );
			}
		}

		/// <summary>
		/// Rotation of the matrix as one vector: the axis scaled by the angle in radians (0 to pi),
		/// so a matrix without rotation gives the zero vector. Row lengths are divided out first.
		/// </summary>
		public static Float3 ToAxisAngleVector( Matrix34 matrix )
		{
			Matrix34 r = matrix;
			r.Normalize();
			float cosAngle = ( r.a.x + r.b.y + r.c.z - 1 ) * 0.5f;
			if (cosAngle > 1) cosAngle = 1;
			if (cosAngle < -1) cosAngle = -1;
			float angle = (float)Math.Acos( cosAngle );
			if (angle < 1e-6f)
				return new Float3( 0, 0, 0 );

			Float3 axis = new Float3( r.b.z - r.c.y, r.c.x - r.a.z, r.a.y - r.b.x );
			if (axis.Magnitude() < 1e-4f)
			{
				// Near a half turn the antisymmetric part vanishes; the axis is read from the
				// symmetric part instead, signs taken relative to its largest component.
				float xx = (float)Math.Sqrt( Math.Max( 0, ( r.a.x + 1 ) * 0.5f ) );
				float yy = (float)Math.Sqrt( Math.Max( 0, ( r.b.y + 1 ) * 0.5f ) );
				float zz = (float)Math.Sqrt( Math.Max( 0, ( r.c.z + 1 ) * 0.5f ) );
				if (xx >= yy && xx >= zz)
					axis = new Float3( xx, Math.Sign( r.a.y + r.b.x ) * yy, Math.Sign( r.a.z + r.c.x ) * zz );
				else if (yy >= zz)
					axis = new Float3( Math.Sign( r.a.y + r.b.x ) * xx, yy, Math.Sign( r.b.z + r.c.y ) * zz );
				else
					axis = new Float3( Math.Sign( r.a.z + r.c.x ) * xx, Math.Sign( r.b.z + r.c.y ) * yy, zz );
			}
			return axis.Normalize() * angle;
		}

		#endregion

		#region Inversion and normalization

		/// <summary>
		/// General affine inverse: the adjugate of the 3x3 part divided by its determinant, and
		/// the translation becomes -d times that inverse. A singular matrix gives Identity.
		/// </summary>
		public Matrix34 Invert()
		{
			float det = CalculateDeterminant();
			if (det == 0)
				return Identity;
			float inv = 1 / det;

			Matrix34 m = Adjoint3x3();
			m.a = m.a * inv;
			m.b = m.b * inv;
			m.c = m.c * inv;
			m.d = -m.Transform3x3( d );
			return m;
		}

		/// <summary>
		/// Adjugate (transposed cofactors) of the 3x3 part, with zero translation: the inverse
		/// times the determinant, defined for singular matrices too. Its transpose maps normals
		/// of a transformed surface.
		/// </summary>
		public Matrix34 Adjoint3x3()
		{
			return new Matrix34(
				new Float3( b.y * c.z - b.z * c.y, a.z * c.y - a.y * c.z, a.y * b.z - a.z * b.y ),
				new Float3( b.z * c.x - b.x * c.z, a.x * c.z - a.z * c.x, a.z * b.x - a.x * b.z ),
				new Float3( b.x * c.y - b.y * c.x, a.y * c.x - a.x * c.y, a.x * b.y - a.y * b.x ),
				new Float3( 0, 0, 0 ) );
		}

		/// <summary>
		/// Inverse of a rotation plus translation: the 3x3 part is transposed. Wrong for any scale
		/// or shear; Invert handles those.
		/// </summary>
		public static Matrix34 InvertOrthonormal( Matrix34 matrix )
		{
			Matrix34 m = Transpose( matrix );
			m.d = -m.Transform3x3( matrix.d );
			return m;
		}

		/// <summary>
		/// Only the 3x3 part is transposed and the translation is zeroed; for a pure rotation this
		/// gives its inverse.
		/// </summary>
		public static Matrix34 Transpose( Matrix34 m )
		{
			return new Matrix34(
				new Float3( m.a.x, m.b.x, m.c.x ),
				new Float3( m.a.y, m.b.y, m.c.y ),
				new Float3( m.a.z, m.b.z, m.c.z ),
				new Float3( 0, 0, 0 ) );
		}

		public float CalculateDeterminant()
		{
			return a.x * ( b.y * c.z - b.z * c.y )
					 - a.y * ( b.x * c.z - b.z * c.x )
					 + a.z * ( b.x * c.y - b.y * c.x );
		}

		/// <summary>
		/// Scales rows a, b and c to unit length; the translation is kept. Zero rows stay zero.
		/// </summary>
		public void Normalize()
		{
			a = SafeScale( a, a.Magnitude() );
			b = SafeScale( b, b.Magnitude() );
			c = SafeScale( c, c.Magnitude() );
		}

		/// <summary>
		/// Gram-Schmidt on the rows: a keeps its direction, b loses its part along a, and c
		/// becomes a x b, so the 3x3 part turns into a rotation. The translation is kept.
		/// </summary>
		public void Orthonormalize()
		{
			Float3 na = SafeScale( a, a.Magnitude() );
			Float3 nb = b - na * Float3.Dot( na, b );
			nb = SafeScale( nb, nb.Magnitude() );
			a = na;
			b = nb;
			c = Float3.Cross( na, nb );
		}

		/// <summary>
		/// Turns the orientation half a turn about its own x axis (b and c change sign); the
		/// position is kept.
		/// </summary>
		public Matrix34 RotateOrientation180AboutX()
		{
			return new Matrix34( a, -b, -c, d );
		}

		#endregion

		#region Conversions

		public Matrix33 ToMatrix33()
		{
			return new Matrix33( a.x, a.y, a.z,
													 b.x, b.y, b.z,
													 c.x, c.y, c.z );
		}

		/// <summary>
		/// Adds the fourth column (0,0,0,1), as the multiplication assumes.
		/// </summary>
		public Matrix44 ToMatrix44()
		{
			return new Matrix44(
				new Float4( a.x, a.y, a.z, 0 ),
				new Float4( b.x, b.y, b.z, 0 ),
				new Float4( c.x, c.y, c.z, 0 ),
				new Float4( d.x, d.y, d.z, 1 ) );
		}

		#endregion

		#region Comparison

		/// <summary>
		/// Every one of the twelve components differs by at most epsilon.
		/// </summary>
		public static bool Matches( Matrix34 m1, Matrix34 m2, float epsilon )
		{
			return RowMatches( m1.a, m2.a, epsilon ) && RowMatches( m1.b, m2.b, epsilon )
					&& RowMatches( m1.c, m2.c, epsilon ) && RowMatches( m1.d, m2.d, epsilon );
		}

		public bool Matches( Matrix34 other, float epsilon = 0.0001f )
		{
			return Matches( this, other, epsilon );
		}

		/// <summary>
		/// True when every element is 0, as in a matrix that was never set.
		/// </summary>
		public bool IsZero()
		{
			return this == default( Matrix34 );
		}

		public static bool MatchesExactly( Matrix34 m1, Matrix34 m2 )
		{
			return m1 == m2;
		}

		private static bool RowMatches( Float3 r1, Float3 r2, float epsilon )
		{
			return Math.Abs( r1.x - r2.x ) <= epsilon && Math.Abs( r1.y - r2.y ) <= epsilon && Math.Abs( r1.z - r2.z ) <= epsilon;
		}

		public static bool operator ==( Matrix34 m1, Matrix34 m2 )
		{
			return m1.a.x == m2.a.x && m1.a.y == m2.a.y && m1.a.z == m2.a.z
					&& m1.b.x == m2.b.x && m1.b.y == m2.b.y && m1.b.z == m2.b.z
					&& m1.c.x == m2.c.x && m1.c.y == m2.c.y && m1.c.z == m2.c.z
					&& m1.d.x == m2.d.x && m1.d.y == m2.d.y && m1.d.z == m2.d.z;
		}

		public static bool operator !=( Matrix34 m1, Matrix34 m2 )
		{
			return !( m1 == m2 );
		}

		public override bool Equals( object obj )
		{
			return obj is Matrix34 && this == (Matrix34)obj;
		}

		public override int GetHashCode()
		{
			return a.GetHashCode() ^ ( b.GetHashCode() * 17 ) ^ ( c.GetHashCode() * 31 ) ^ ( d.GetHashCode() * 47 );
		}

		#endregion

		public override string ToString()
		{
			return "(" + a + "), (" + b + "), (" + c + "), (" + d + ")";
		}
	}
}
