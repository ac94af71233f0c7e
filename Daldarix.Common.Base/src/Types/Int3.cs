/*
 * Three ints. XmlSerializer skips the fields and writes the X, Y and Z properties, which read and
 * write the fields, so each component appears once.
 */
using System;
using System.Xml.Serialization;

namespace Daldarix.Common.Base.Types
{
	[Serializable]
	public struct Int3
	{
		[XmlIgnore]
		public int x;
		[XmlElement]
		public int X { get { return x; } set { x = value; } }
		[XmlIgnore]
		public int y;
		[XmlElement]
		public int Y { get { return y; } set { y = value; } }
		[XmlIgnore]
		public int z;
		[XmlElement]
		public int Z { get { return z; } set { z = value; } }

		public Int3(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}
}
