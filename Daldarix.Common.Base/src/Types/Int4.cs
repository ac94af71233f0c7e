/*
 * Four public ints with no methods or XML attributes of their own.
 */
using System;

namespace Daldarix.Common.Base.Types
{
	[Serializable]
	public struct Int4
	{
		public int x;
		public int y;
		public int z;
		public int w;
	}
}
