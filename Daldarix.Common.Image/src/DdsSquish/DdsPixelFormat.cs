/*
 * Describes a DDS pixel format and moves it to and from a binary stream. Initialise fills the
 * fields for a chosen DdsFileFormat, either through SetFourCC for compressed formats or through
 * SetRgb for uncompressed ones with explicit channel masks. Read and Write handle the eight 4-byte
 * fields in file order.
 */
using System.IO;

namespace Daldarix.Common.Image.DdsSquish
{
	/// <summary>
	/// The 32-byte pixel format block of a DDS header.
	/// </summary>
	public class DdsPixelFormat
	{
		/// <summary>
		/// Flag bits that are ORed together into m_flags.
		/// </summary>
		private const uint DDPF_ALPHAPIXELS = 0x00000001;
		private const uint DDPF_FOURCC = 0x00000004;
		private const uint DDPF_RGB = 0x00000040;

		public uint m_size;
		public uint m_flags;
		public uint m_fourCC;
		public uint m_rgbBitCount;
		public uint m_rBitMask;
		public uint m_gBitMask;
		public uint m_bBitMask;
		public uint m_aBitMask;

		public uint Size()
		{
			// Eight uint fields of 4 bytes each, 32 bytes.
			return 8 * 4;
		}

		/// <summary>
		/// Fills in the flags, FourCC, bit count and masks that describe the given format.
		/// </summary>
		public void Initialise(DdsFileFormat fileFormat)
		{
			m_size = Size();
			// Formats not listed here leave the flags, FourCC and masks holding their earlier
			// values; only m_size is set.
			switch (fileFormat)
			{
				case DdsFileFormat.DDS_FORMAT_DXT1:
					SetFourCC("DXT1");
					break;
				case DdsFileFormat.DDS_FORMAT_DXT3:
					SetFourCC("DXT3");
					break;
				case DdsFileFormat.DDS_FORMAT_DXT5:
					SetFourCC("DXT5");
					break;
				case DdsFileFormat.DDS_FORMAT_A8R8G8B8:
					// A 32-bit pixel with alpha in the top byte and red, green, blue in the bytes
					// below it.
					SetRgb(DDPF_RGB | DDPF_ALPHAPIXELS, 32, 0x00ff0000, 0x0000ff00, 0x000000ff, 0xff000000);
					break;
				case DdsFileFormat.DDS_FORMAT_X8R8G8B8:
					SetRgb(DDPF_RGB, 32, 0x00ff0000, 0x0000ff00, 0x000000ff, 0x00000000);
					break;
				case DdsFileFormat.DDS_FORMAT_A8B8G8R8:
					SetRgb(DDPF_RGB | DDPF_ALPHAPIXELS, 32, 0x000000ff, 0x0000ff00, 0x00ff0000, 0xff000000);
					break;
				case DdsFileFormat.DDS_FORMAT_X8B8G8R8:
					SetRgb(DDPF_RGB, 32, 0x000000ff, 0x0000ff00, 0x00ff0000, 0x00000000);
					break;
				case DdsFileFormat.DDS_FORMAT_A1R5G5B5:
					// A 16-bit pixel: 5 bits each for red, green and blue, with the top bit as
					// alpha.
					SetRgb(DDPF_RGB | DDPF_ALPHAPIXELS, 16, 0x00007c00, 0x000003e0, 0x0000001f, 0x00008000);
					break;
				case DdsFileFormat.DDS_FORMAT_A4R4G4B4:
					SetRgb(DDPF_RGB | DDPF_ALPHAPIXELS, 16, 0x00000f00, 0x000000f0, 0x0000000f, 0x0000f000);
					break;
				case DdsFileFormat.DDS_FORMAT_R8G8B8:
					SetRgb(DDPF_RGB, 24, 0x00ff0000, 0x0000ff00, 0x000000ff, 0x00000000);
					break;
				case DdsFileFormat.DDS_FORMAT_R5G6B5:
					SetRgb(DDPF_RGB, 16, 0x0000f800, 0x000007e0, 0x0000001f, 0x00000000);
					break;
			}
		}

		private void SetFourCC(string fourCC)
		{
			m_flags = DDPF_FOURCC;
			// Packs four characters with the first in the lowest byte; for "DXT1", 'D' lands in
			// bits 0 to 7 and '1' in bits 24 to 31. The string needs at least four characters.
			m_fourCC = (uint)(fourCC[0] | (fourCC[1] << 8) | (fourCC[2] << 16) | (fourCC[3] << 24));
			// The bit count and masks are cleared so values from an earlier RGB setup do not
			// linger.
			m_rgbBitCount = 0;
			m_rBitMask = m_gBitMask = m_bBitMask = m_aBitMask = 0;
		}

		private void SetRgb(uint flags, uint bitCount, uint rMask, uint gMask, uint bMask, uint aMask)
		{
			m_flags = flags;
			// The FourCC is cleared so it cannot be mistaken for a compressed format.
			m_fourCC = 0;
			m_rgbBitCount = bitCount;
			m_rBitMask = rMask;
			m_gBitMask = gMask;
			m_bBitMask = bMask;
			m_aBitMask = aMask;
		}

		public void Read(BinaryReader input)
		{
			m_size = input.ReadUInt32();
			m_flags = input.ReadUInt32();
			m_fourCC = input.ReadUInt32();
			m_rgbBitCount = input.ReadUInt32();
			m_rBitMask = input.ReadUInt32();
			m_gBitMask = input.ReadUInt32();
			m_bBitMask = input.ReadUInt32();
			m_aBitMask = input.ReadUInt32();
		}

		public void Write(BinaryWriter output)
		{
			output.Write(m_size);
			output.Write(m_flags);
			output.Write(m_fourCC);
			output.Write(m_rgbBitCount);
			output.Write(m_rBitMask);
			output.Write(m_gBitMask);
			output.Write(m_bBitMask);
			output.Write(m_aBitMask);
		}
	}
}
