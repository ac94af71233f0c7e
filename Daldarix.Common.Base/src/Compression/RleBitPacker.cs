/*
 * Packs and unpacks byte arrays as a run-length stream of fixed-size elements. Pack gets fragments
 * from the shared RunLengthByteEncoder and writes each one as a header byte followed by element
 * bytes. Unpack reads that stream back. A header below 128 means header+1 literal elements follow.
 * A header above 128 means one element follows and is repeated (header ^ 0xFF) + 2 times.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Daldarix.Common.Base.Compression;

public class RleBitPacker
{
	private const int packRepetitionThreshold = 3;

	private const int maxSequenceLength = 128;

	private static bool doubleCheckPacks = false;

	/// <summary>
	/// All Pack calls share this encoder, so each call overwrites its BytesPerElement before
	/// encoding.
	/// </summary>
	private static readonly RunLengthByteEncoder runLengthByteEncoder = new RunLengthByteEncoder(packRepetitionThreshold, maxSequenceLength, 1);

	public static byte[] Pack(byte[] data, int bytesPerElement)
	{
		runLengthByteEncoder.BytesPerElement = bytesPerElement;
		List<RunLengthFragment<RunLengthByteChunk>> fragments = runLengthByteEncoder.Encode(data);
		List<byte> packed = new List<byte>();
		foreach (RunLengthFragment<RunLengthByteChunk> fragment in fragments)
		{
			if (fragment.RepetitionCount > 1)
			{
				// A repeat header is the negated count minus one: 3 repeats give -2, which is
				// stored as 254.
				packed.Add((byte)(-(fragment.RepetitionCount - 1)));
			}
			else
			{
				// A literal header is the element count minus one, so 5 literal elements write 4.
				packed.Add((byte)(fragment.Objects.Count - 1));
			}
			foreach (RunLengthByteChunk chunk in fragment.Objects)
			{
				packed.AddRange(chunk.Data);
			}
		}
		byte[] result = new byte[packed.Count];
		packed.CopyTo(result);
		if (doubleCheckPacks)
		{
			doubleCheckPacks = false;
			Unpack(result, bytesPerElement);
			doubleCheckPacks = true;
		}
		return result;
	}

	public static byte[] Unpack(byte[] data, int bytesPerElement)
	{
		try
		{
			ArrayList output = new ArrayList();
			int position = 0;
			while (position < data.Length)
			{
				int header = data[position++];
				if (header < 128)
				{
					for (int i = 0; i < header + 1; i++)
					{
						for (int j = 0; j < bytesPerElement; j++)
						{
							output.Add(data[position++]);
						}
					}
				}
				else
				{
					// A header of exactly 128 carries no data and is skipped.
					if (header <= 128)
					{
						continue;
					}
					// This undoes the repeat header: 254 ^ 0xFF = 1, and adding 2 gives 3 copies,
					// which matches what Pack wrote.
					header ^= 0xFF;
					header += 2;
					byte[] element = new byte[bytesPerElement];
					for (int k = 0; k < bytesPerElement; k++)
					{
						element[k] = data[position++];
					}
					for (int l = 0; l < header; l++)
					{
						for (int m = 0; m < bytesPerElement; m++)
						{
							output.Add(element[m]);
						}
					}
				}
			}
			byte[] result = new byte[output.Count];
			output.CopyTo(result);
			return result;
		}
		catch (Exception innerException)
		{
			// A read past the end of truncated input surfaces here, wrapped in
			// ApplicationException.
			throw new ApplicationException("Need more specific error", innerException);
		}
	}

	private static bool ByteArraysAreEqual(byte[] one, byte[] two)
	{
		if (one.Length != two.Length)
		{
			return false;
		}
		for (int i = 0; i < one.Length; i++)
		{
			if (one[i] != two[i])
			{
				return false;
			}
		}
		return true;
	}
}
