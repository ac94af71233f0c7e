/*
 * Reads and writes a length-prefixed layer mask record. The record is a 32-bit length, a
 * four-integer rectangle, a default color byte and a flags byte, followed by either two padding
 * bytes or an extended section. The extended section holds two more bytes and a second rectangle.
 * Load accepts only the lengths 0, 20 and 36. Save picks the layout from includeExtendedData and
 * measures it with a trial write to a MemoryStream before writing the prefix.
 */
using System;
using System.IO;

namespace Daldarix.ImagePlugins.Photoshop
{
	internal class LayerMask
	{
		#region Member Variables...
		internal Int32 top;
		internal Int32 left;
		internal Int32 bottom;
		internal Int32 right;
		internal byte defaultColor;
		internal byte flags;
		// extended data
		internal bool includeExtendedData;
		internal byte realFlags;
		internal byte realUserMaskBackground;
		internal Int32 top2;
		internal Int32 left2;
		internal Int32 bottom2;
		internal Int32 right2;
		#endregion
		
		#region Load and Save Methods...
		internal static LayerMask Load(Stream stream)
		{
			PhotoshopReader reader = new PhotoshopReader(stream);
			Int32 length = reader.ReadInt32();

			// Length 20 is 16 rectangle bytes, 2 bytes of color and flags, and 2 padding bytes.
			// Length 36 swaps the padding for 2 more bytes plus a second 16-byte rectangle.
			switch(length)
			{
				case 0:
				case 20:
				case 36:
				{
					if(length == 0)
					{
						return null;
					}

					LayerMask lm = new LayerMask();
					lm.includeExtendedData = (length == 36);

					lm.top = reader.ReadInt32();
					lm.left = reader.ReadInt32();
					lm.bottom = reader.ReadInt32();
					lm.right = reader.ReadInt32();
					lm.defaultColor = reader.ReadByte();
					lm.flags = reader.ReadByte();
					if(lm.includeExtendedData)
					{
						lm.realFlags = reader.ReadByte();
						lm.realUserMaskBackground = reader.ReadByte();
						lm.top2 = reader.ReadInt32();
						lm.bottom2 = reader.ReadInt32();
						lm.left2 = reader.ReadInt32();
						lm.right2 = reader.ReadInt32();
					}
					else
					{
						reader.ReadBytes(2); 
					}

					return lm;
				}
				default:
					// Any other length throws after the four length bytes have been read, leaving
					// the stream positioned just past the prefix.
					throw new ApplicationException("Layer Mask Data Size not valid value");
			}
		}

		internal void Save(Stream stream) 
		{
			PhotoshopWriter writer = new PhotoshopWriter(stream);
			Int32 length = GetDataLength();
			writer.Write(length);
			SaveData(stream);
		}
		
		protected void SaveData(Stream stream) 
		{
			PhotoshopWriter writer = new PhotoshopWriter(stream);
			writer.Write(top);
			writer.Write(left);
			writer.Write(bottom);
			writer.Write(right);
			writer.Write(defaultColor);
			writer.Write(flags);
			if(includeExtendedData)
			{
				writer.Write(realFlags);
				writer.Write(realUserMaskBackground);
				writer.Write(top2);
				writer.Write(bottom2);
				writer.Write(left2);
				writer.Write(right2);
			}
			else
			{
				// These two zero bytes make the short layout measure 20, the value Load expects
				// for a mask without extended data.
				writer.Write((short)0);
			}
		}

		protected Int32 GetDataLength() 
		{
			MemoryStream stream = new MemoryStream();
			SaveData(stream);
			return (Int32)stream.Position;
		}
		#endregion		
	}
}
