/*
 * A glob body with no bytes: Write and Read do nothing, so only the header is sent.
 */
using System.IO;

namespace Daldarix.Common.Base.Net
{
	public class ZeroLengthBinaryStreamSerializable : IBinaryStreamSerializable
	{
		public void Write(BinaryWriter writer)
		{
			
		}

		public void Read(BinaryReader reader)
		{
			
		}
	}
}
