/*
 * Holds a DDS file header as plain public fields and moves it to and from a binary stream. Read
 * and Write process the fields in file order, little-endian, delegating the pixel format block to
 * DdsPixelFormat in the middle. Size reports the header's byte length for filling in m_size.
 */
using System.IO;

namespace Daldarix.Common.Image.DdsSquish
{
	/// <summary>
	/// The 124-byte header that follows the "DDS " signature.
	/// </summary>
	public class DdsHeader
	{
		public uint m_size;
		public uint m_headerFlags;
		public uint m_height;
		public uint m_width;
		public uint m_pitchOrLinearSize;
		public uint m_depth;
		public uint m_mipMapCount;
		public uint m_reserved1_0;
		public uint m_reserved1_1;
		public uint m_reserved1_2;
		public uint m_reserved1_3;
		public uint m_reserved1_4;
		public uint m_reserved1_5;
		public uint m_reserved1_6;
		public uint m_reserved1_7;
		public uint m_reserved1_8;
		public uint m_reserved1_9;
		public uint m_reserved1_10;
		/// <summary>
		/// Created up front so Read and Write can fill or emit it in place without a null check.
		/// </summary>
		public DdsPixelFormat m_pixelFormat = new DdsPixelFormat();
		public uint m_surfaceFlags;
		public uint m_cubemapFlags;
		public uint m_reserved2_0;
		public uint m_reserved2_1;
		public uint m_reserved2_2;

		/// <summary>
		/// 18 leading fields of 4 bytes give 72, plus the 32-byte pixel format, plus 5 trailing
		/// fields of 4 bytes give 20, totalling 124.
		/// </summary>
		public uint Size()
		{
			return (18 * 4) + m_pixelFormat.Size() + (5 * 4);
		}

		/// <summary>
		/// The read order has to match the field order in the file exactly; moving a line shifts
		/// every later field.
		/// </summary>
		public void Read(BinaryReader input)
		{
			m_size = input.ReadUInt32();
			m_headerFlags = input.ReadUInt32();
			m_height = input.ReadUInt32();
			m_width = input.ReadUInt32();
			m_pitchOrLinearSize = input.ReadUInt32();
			m_depth = input.ReadUInt32();
			m_mipMapCount = input.ReadUInt32();
			m_reserved1_0 = input.ReadUInt32();
			m_reserved1_1 = input.ReadUInt32();
			m_reserved1_2 = input.ReadUInt32();
			m_reserved1_3 = input.ReadUInt32();
			m_reserved1_4 = input.ReadUInt32();
			m_reserved1_5 = input.ReadUInt32();
			m_reserved1_6 = input.ReadUInt32();
			m_reserved1_7 = input.ReadUInt32();
			m_reserved1_8 = input.ReadUInt32();
			m_reserved1_9 = input.ReadUInt32();
			m_reserved1_10 = input.ReadUInt32();
			m_pixelFormat.Read(input);
			m_surfaceFlags = input.ReadUInt32();
			m_cubemapFlags = input.ReadUInt32();
			m_reserved2_0 = input.ReadUInt32();
			m_reserved2_1 = input.ReadUInt32();
			m_reserved2_2 = input.ReadUInt32();
		}

		/// <summary>
		/// Mirrors Read field for field; m_size is written as stored, so a new header needs it set
		/// to Size() first.
		/// </summary>
		public void Write(BinaryWriter output)
		{
			output.Write(m_size);
			output.Write(m_headerFlags);
			output.Write(m_height);
			output.Write(m_width);
			output.Write(m_pitchOrLinearSize);
			output.Write(m_depth);
			output.Write(m_mipMapCount);
			output.Write(m_reserved1_0);
			output.Write(m_reserved1_1);
			output.Write(m_reserved1_2);
			output.Write(m_reserved1_3);
			output.Write(m_reserved1_4);
			output.Write(m_reserved1_5);
			output.Write(m_reserved1_6);
			output.Write(m_reserved1_7);
			output.Write(m_reserved1_8);
			output.Write(m_reserved1_9);
			output.Write(m_reserved1_10);
			m_pixelFormat.Write(output);
			output.Write(m_surfaceFlags);
			output.Write(m_cubemapFlags);
			output.Write(m_reserved2_0);
			output.Write(m_reserved2_1);
			output.Write(m_reserved2_2);
		}
	}
}
