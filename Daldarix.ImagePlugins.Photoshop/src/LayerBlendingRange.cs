/*
 * Reads and writes a length-prefixed block of blending ranges: a 32-bit length, one gray range,
 * then channel ranges until that length is used up. Each range is four source bytes followed by
 * four destination bytes. To save, the ranges are first written to a scratch MemoryStream to
 * measure the block. That measured length is written as the prefix, and then the ranges are
 * written again to the real stream.
 */
using System;
using System.IO;
using System.Collections;

namespace Daldarix.ImagePlugins.Photoshop
{
	internal class LayerBlendingRange
	{
		internal ArrayList channelSourceRanges = new ArrayList();
		internal ChannelSourceRange graySourceRange;
	
		
		#region Load and Save Methods...
		internal static LayerBlendingRange Load(Stream stream)
		{
			LayerBlendingRange lbr = new LayerBlendingRange();
			PhotoshopReader reader = new PhotoshopReader(stream);

			Int32 length = reader.ReadInt32();

			// A zero length means there is no block, so the caller gets null instead of an empty
			// object, though the four length bytes have already been consumed.
			if(length == 0)
			{
				return null;
			}

			// The stream must support Position. With length 40, the gray range takes 8 bytes and
			// the loop then adds four channel ranges.
			long endPos = stream.Position + length;
			lbr.graySourceRange = ChannelSourceRange.Load(stream);
			while(stream.Position < endPos)
			{
				lbr.channelSourceRanges.Add(ChannelSourceRange.Load(stream));
			}

			return lbr;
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
			this.graySourceRange.Save(stream);
			foreach(ChannelSourceRange csr in this.channelSourceRanges)
			{
				csr.Save(stream);
			}
		}

		protected Int32 GetDataLength() 
		{
			MemoryStream stream = new MemoryStream();
			SaveData(stream);
			return (Int32)stream.Position;
		}
		#endregion	

		#region ChannelSourceRange Class...
		internal class ChannelSourceRange
		{
			internal byte[] source;
			internal byte[] dest;
			
			internal static ChannelSourceRange Load(Stream stream)
			{
				ChannelSourceRange csr = new ChannelSourceRange();
				PhotoshopReader reader = new PhotoshopReader(stream);

				// ReadBytes returns a shorter array at end of stream instead of throwing, which is
				// why the length check below is needed.
				csr.source = reader.ReadBytes(4);
				csr.dest = reader.ReadBytes(4);

				if(csr.source.Length != 4 || csr.dest.Length != 4)
				{
					throw new EndOfStreamException("Layer Blending Range data is truncated");
				}

				return csr;
			}

			internal bool Save(Stream stream)
			{
				PhotoshopWriter writer = new PhotoshopWriter(stream);
				writer.Write(source);
				writer.Write(dest);
				return true;
			}
		}
		#endregion
	}
}
