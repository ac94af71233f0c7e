/*
 * Provides BinaryReader and BinaryWriter subclasses that reverse the byte order of every
 * multi-byte integer, so values written by PhotoshopWriter read back unchanged through
 * PhotoshopReader. It also defines a color mode enumeration. Strings use a one-byte length prefix
 * and ASCII text padded to a chosen multiple, and MoveToByteBoundary skips or pads to an
 * alignment. Floating-point, decimal, char and signed-byte members throw ApplicationException in
 * both classes, while single bytes and byte arrays pass through the base classes untouched. The
 * loaders create a new reader or writer per call over the same stream and never dispose it, so the
 * stream stays open.
 */
using System;
using System.IO;

namespace Daldarix.ImagePlugins.Photoshop
{
	/// <summary>
	/// Each member has an explicit number, so casting a stored integer yields the matching mode; 5
	/// and 6 are the two Unknown entries.
	/// </summary>
	public enum ColorMode
	{
		Bitmap = 0,
		Grayscale = 1,
		Indexed = 2,
		RGB = 3,
		CMYK = 4,
		Unknown = 5,
		Unknown2 = 6,
		Multichannel = 7,
		Duotone = 8,
		Lab = 9
	}


	public class PhotoshopReader : BinaryReader
	{
		#region Constructor...
		public PhotoshopReader (Stream stream) : base(stream) {}
		#endregion

		#region Read Overrides...
		public override short ReadInt16() 
		{
			// At end of stream ReadBytes returns fewer than two bytes, and BitConverter then
			// throws ArgumentException instead of EndOfStreamException.
			byte[] bytes = base.ReadBytes(2);
			SwapBytes(bytes);
			return BitConverter.ToInt16(bytes, 0);
		}

		/// <summary>
		/// Corrects problem with Big Endianness of Photoshop Format
		/// </summary>
		public override Int32 ReadInt32() 
		{
			byte[] bytes = base.ReadBytes(4);
			SwapBytes(bytes);
			return BitConverter.ToInt32(bytes, 0);
		}

		public override Int64 ReadInt64() 
		{
			byte[] bytes = base.ReadBytes(8);
			SwapBytes(bytes);
			return BitConverter.ToInt64(bytes, 0);
		}

		public override decimal ReadDecimal()
		{
			throw new ApplicationException("Not supported yet");
		}

		public override char ReadChar()
		{
			throw new ApplicationException("Not supported yet");
		}

		public override char[] ReadChars(int count)
		{
			throw new ApplicationException("Not supported yet");
		}

		public override double ReadDouble()
		{
			throw new ApplicationException("Not supported yet");
		}

		public override Single ReadSingle()
		{
			throw new ApplicationException("Not supported yet");
		}

		public override SByte ReadSByte()
		{
			throw new ApplicationException("Not supported yet");
		}

		public override UInt16 ReadUInt16() 
		{
			byte[] bytes = base.ReadBytes(2);
			SwapBytes(bytes);
			return BitConverter.ToUInt16(bytes, 0);
		}

		/// <summary>
		/// Corrects problem with Big Endianness of Photoshop Format
		/// </summary>
		public override UInt32 ReadUInt32() 
		{
			byte[] bytes = base.ReadBytes(4);
			SwapBytes(bytes);
			return BitConverter.ToUInt32(bytes, 0);
		}

		public override UInt64 ReadUInt64() 
		{
			byte[] bytes = base.ReadBytes(8);
			SwapBytes(bytes);
			return BitConverter.ToUInt64(bytes, 0);
		}
		#endregion

		#region Additional Read Methods...
		public string ReadPascalString() 
		{
			return ReadPascalString(2);
		}

		public string ReadPascalString(int padding) 
		{
			// The layout is a length byte followed by that many ASCII bytes. With padding 2 and
			// length 4, count starts at 5, so one filler byte is skipped to end on 6.
			int len = (int)base.ReadByte();
			string retVal = this.ReadString(len);

			int count = len + 1;
			while((count % padding) != 0) 
			{
				count++;
				base.ReadByte();
			}

			return retVal;
		}

		/// <summary>
		/// Bytes above 127 decode to '?' under Encoding.ASCII.
		/// </summary>
		public string ReadString(int byteCount)
		{
			return System.Text.Encoding.ASCII.GetString(base.ReadBytes(byteCount));
		}

		public void MoveToByteBoundary(int multiple) 
		{
			// The multiple must be nonzero or the modulo throws. At position 13 with multiple 4,
			// three bytes are skipped to reach 16.
			while(this.BaseStream.Position % multiple > 0) 
			{
				this.BaseStream.ReadByte();
			}
		}
		#endregion		

		#region Protected Methods...
		protected void SwapBytes(byte[] array) 
		{
			// Reverses the array in place by swapping each byte in the first half with its mirror.
			// An odd-length array keeps its middle byte where it is.
			for(long i = 0; i < array.Length / 2; i++) 
			{
				byte temp = array[i];
				array[i] = array[array.Length - i - 1];
				array[array.Length - i - 1] = temp;
			}
		}
		#endregion
	}

	public class PhotoshopWriter : BinaryWriter 
	{
		#region Constructor
		public PhotoshopWriter (Stream stream) :
				base(stream) {}
		#endregion
		
		#region Write Overrides...
		public override void Write(short value) 
		{
			byte[] bytes = BitConverter.GetBytes(value);
			SwapBytes(bytes);
			base.Write(bytes);
		}

		public override void Write(int value) 
		{
			byte[] bytes = BitConverter.GetBytes(value);
			SwapBytes(bytes);
			base.Write(bytes);
		}

		public override void Write(long value) 
		{
			byte[] bytes = BitConverter.GetBytes(value);
			SwapBytes(bytes);
			base.Write(bytes);
		}

		public override void Write(decimal value)
		{
			throw new ApplicationException("Not supported yet");
		}
		
		public override void Write(char value)
		{
			throw new ApplicationException("Not supported yet");
		}

		public override void Write(char[] chars)
		{
			throw new ApplicationException("Not supported yet");
		}

		public override void Write(char[] chars, int index, int count)
		{
			throw new ApplicationException("Not supported yet");
		}

		public override void Write(double value)
		{
			throw new ApplicationException("Not supported yet");
		}

		public override void Write(Single value)
		{
			throw new ApplicationException("Not supported yet");
		}

		public override void Write(SByte value)
		{
			throw new ApplicationException("Not supported yet");
		}

		public override void Write(UInt16 value)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			SwapBytes(bytes);
			base.Write(bytes);
		}

		public override void Write(UInt32 value) 
		{
			byte[] bytes = BitConverter.GetBytes(value);
			SwapBytes(bytes);
			base.Write(bytes);
		}

		public override void Write(UInt64 value) 
		{
			byte[] bytes = BitConverter.GetBytes(value);
			SwapBytes(bytes);
			base.Write(bytes);
		}
		#endregion

		#region Additional Write Methods...
		/// <summary>
		/// Replaces BinaryWriter's variable-length prefix with the one-byte prefix and two-byte
		/// padding that ReadPascalString() reads back.
		/// </summary>
		public override void Write(string value) 
		{
			this.Write(value, 2);
		}

		public void Write(string value, int padding) 
		{
			byte[] chars = System.Text.Encoding.ASCII.GetBytes(value);
			base.Write((byte) chars.Length);
			base.Write(chars); 

			// The prefix byte is counted too, so an empty string writes one prefix byte and, under
			// padding 2, one zero pad.
			int bytesWritten = chars.Length + 1;
			while((bytesWritten % padding) != 0) 
			{
				bytesWritten++;
				base.Write((byte) 0); 
			}
		}

		public void MoveToByteBoundary(int multiple) 
		{
			// The multiple must be nonzero. At position 10 with multiple 4, two zero bytes are
			// written.
			while(this.OutStream.Position % multiple > 0) 
			{
				this.OutStream.WriteByte(0);
			}
		}
		#endregion

		#region Protected Methods...
		protected void SwapBytes(byte[] array) 
		{
			for(long i = 0; i < array.Length / 2; i++) 
			{
				byte temp = array[i];
				array[i] = array[array.Length - i - 1];
				array[array.Length - i - 1] = temp;
			}
		}
		#endregion		
	}
}
