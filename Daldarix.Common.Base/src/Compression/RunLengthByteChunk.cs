/*
 * Wraps one element's bytes so the encoder can compare chunks by content. The constructor copies
 * the array, and Equals and GetHashCode both work on those bytes.
 */
using System;

namespace Daldarix.Common.Base.Compression;

public class RunLengthByteChunk
{
	public byte[] Data { get; set; }

	public RunLengthByteChunk(byte[] data)
	{
		Data = (byte[])data.Clone();
	}

	public override bool Equals(object obj)
	{
		if (!(obj is RunLengthByteChunk))
		{
			return false;
		}
		RunLengthByteChunk runLengthByteChunk = obj as RunLengthByteChunk;
		if (Data.Length != runLengthByteChunk.Data.Length)
		{
			return false;
		}
		for (int i = 0; i < Data.Length; i++)
		{
			if (Data[i] != runLengthByteChunk.Data[i])
			{
				return false;
			}
		}
		return true;
	}

	public override int GetHashCode()
	{
		int hash = 0;
		int count = Math.Min(4, Data.Length);
		for (int i = 0; i < count; i++)
		{
			// Packs up to the first four bytes, lowest first: {1, 2} gives 0x0201.
			hash |= Data[i] << i * 8;
		}
		return hash.GetHashCode();
	}
}
