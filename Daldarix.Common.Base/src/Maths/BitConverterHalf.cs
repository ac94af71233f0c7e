using System;

namespace Daldarix.Common.Base.Maths
{
	/// <summary>
	/// Converts between 32-bit floats and IEEE 754 half precision (16-bit) values stored as two
	/// little-endian bytes.
	/// </summary>
	public static class BitConverterHalf
	{
		public static byte[] GetBytes( float value )
		{
			ushort half = ToHalf( value );
			return new byte[2] { (byte)( half & 0xFF ), (byte)( half >> 8 ) };
		}

		public static float ToSingle( byte[] value, int startIndex )
		{
			if (value == null)
				throw new ArgumentNullException( "value" );
			if (startIndex < 0 || startIndex + 1 >= value.Length)
				throw new ArgumentOutOfRangeException( "startIndex" );

			return ToSingle( (ushort)( value[ startIndex ] | ( value[ startIndex + 1 ] << 8 ) ) );
		}

		public static float ToSingle( ushort half )
		{
			int sign = ( half >> 15 ) & 0x1;
			int exponent = ( half >> 10 ) & 0x1F;
			int mantissa = half & 0x3FF;

			int bits;
			if (exponent == 0)
			{
				if (mantissa == 0)
				{
					bits = sign << 31;
				}
				else
				{
					// Subnormal half: shift the mantissa up until its leading bit becomes the
					// implicit one of a normal float.
					exponent = 127 - 15 + 1;
					while (( mantissa & 0x400 ) == 0)
					{
						mantissa <<= 1;
						exponent--;
					}
					mantissa &= 0x3FF;
					bits = ( sign << 31 ) | ( exponent << 23 ) | ( mantissa << 13 );
				}
			}
			else if (exponent == 0x1F)
			{
				// Infinity keeps a zero mantissa, NaN keeps its payload.
				bits = ( sign << 31 ) | ( 0xFF << 23 ) | ( mantissa << 13 );
			}
			else
			{
				bits = ( sign << 31 ) | ( ( exponent - 15 + 127 ) << 23 ) | ( mantissa << 13 );
			}

			return BitConverter.ToSingle( BitConverter.GetBytes( bits ), 0 );
		}

		private static ushort ToHalf( float value )
		{
			int bits = BitConverter.ToInt32( BitConverter.GetBytes( value ), 0 );
			int sign = ( bits >> 16 ) & 0x8000;
			int exponent = ( ( bits >> 23 ) & 0xFF ) - 127 + 15;
			int mantissa = bits & 0x7FFFFF;

			if (( ( bits >> 23 ) & 0xFF ) == 0xFF)
			{
				// Infinity stays infinity; any NaN becomes a quiet NaN.
				return (ushort)( sign | 0x7C00 | ( mantissa != 0 ? 0x200 : 0 ) );
			}
			if (exponent >= 0x1F)
			{
				// Too large for half precision.
				return (ushort)( sign | 0x7C00 );
			}
			if (exponent <= 0)
			{
				if (exponent < -10)
				{
					// Too small even for a subnormal half.
					return (ushort)sign;
				}
				// Subnormal half: add the implicit leading one, then shift and round to nearest.
				mantissa |= 0x800000;
				int shift = 14 - exponent;
				int rounded = ( mantissa + ( 1 << ( shift - 1 ) ) ) >> shift;
				return (ushort)( sign | rounded );
			}

			// Round to nearest; a carry out of the mantissa correctly bumps the exponent.
			int result = sign | ( exponent << 10 ) | ( mantissa >> 13 );
			if (( mantissa & 0x1000 ) != 0)
				result++;
			return (ushort)result;
		}
	}
}
