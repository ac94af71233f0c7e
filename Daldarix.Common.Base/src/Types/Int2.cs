/*
 * An integer pair that round-trips through text. ToString writes "x, y" in invariant form, and
 * Parse and TryParse read it back. The fields are hidden from XmlSerializer and the X and Y
 * properties are written instead.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Daldarix.Common.Base.Types
{
	[Serializable]
	public struct Int2
	{
		[XmlIgnore]
		public int x;
		[XmlElement]
		public int X { get { return x; } set { x = value; } }
		[XmlIgnore]
		public int y;
		[XmlElement]
		public int Y { get { return y; } set { y = value; } }

		public static Int2 Zero { get { return new Int2(0, 0); } }

		/// <summary>
		/// x times y, e.g. the pixel count of a resolution.
		/// </summary>
		public int Area { get { return x * y; } }

		public Int2(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// Reads the form ToString writes, "x, y".
		/// </summary>
		public static Int2 Parse(string s)
		{
			Int2 result;
			if (!TryParse(s, out result))
			{
				throw new FormatException("Not an Int2: '" + s + "'");
			}
			return result;
		}

		public static bool TryParse(string s, out Int2 result)
		{
			// result is set to zero first so it is defined on every false return.
			result = Zero;
			if (s == null)
			{
				return false;
			}
			string[] parts = s.Split(',');
			int parsedX;
			int parsedY;
			// Exactly one comma is required, and spaces around each number are trimmed. So " 3 ,
			// 4" parses as (3, 4), while "3,4,5", "3" and "3;4" fail. NumberStyles.Integer also
			// accepts a sign, e.g. "-1, 2".
			if (parts.Length != 2
				|| !int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsedX)
				|| !int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsedY))
			{
				return false;
			}
			result = new Int2(parsedX, parsedY);
			return true;
		}

		/// <summary>
		/// Integer division of both components.
		/// </summary>
		public static Int2 operator /(Int2 v, int d)
		{
			// Truncates toward zero, so (7, -7) / 2 is (3, -3). A divisor of 0 throws
			// DivideByZeroException.
			return new Int2(v.x / d, v.y / d);
		}

		public static bool operator ==(Int2 a, Int2 b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(Int2 a, Int2 b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Int2 && this == (Int2)obj;
		}

		public override int GetHashCode()
		{
			// Multiplication binds before ^, so this is (x * 397) ^ y; for example, (1, 0) hashes
			// to 397.
			return x * 397 ^ y;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", x, y);
		}
	}
}
