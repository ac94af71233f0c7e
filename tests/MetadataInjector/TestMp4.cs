/*
 * Build assembles ftyp, moov and mdat from nested byte arrays in either atom order, and computes
 * moov's stco chunk offsets from where mdat's payload will land. Find, ChunkOffsets and ReadU32
 * parse the result back as big-endian boxes, so tests can check injector output without depending
 * on the injector's reader. Atom and FullAtom prefix each body with its size and type, and U16 and
 * U32 write every number big-endian.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Daldarix.Tests.MetadataInjector
{
	/// <summary>
	/// Assembles a small MP4 (one avc1 video track, two chunks in mdat) and reads atoms back out of
	/// raw bytes, independently of the code under test.
	/// </summary>
	internal static class TestMp4
	{
		/// <summary>
		/// Two chunks of 10 and 6 bytes; their lengths feed stsz and the second stco entry.
		/// </summary>
		public static readonly byte[][] Chunks =
		{
			new byte[] { 0, 0, 0, 6, 0x65, 0x88, 0x84, 0x00, 0x21, 0x7F },
			new byte[] { 0, 0, 0, 2, 0x41, 0x9A }
		};

		public static byte[] Payload => Chunks.SelectMany(c => c).ToArray();

		public static byte[] Build(bool moovFirst)
		{
			var ftyp = Atom("ftyp", Ascii("isom"), U32(0x200), Ascii("isomiso2avc1mp41"));
			var mdat = Atom("mdat", Payload);
			// The moov length does not depend on the offset values, so it is built once to learn it.
			var moovLength = Moov(0).Length;
			// The first chunk follows ftyp, then moov when it comes first, then mdat's 8-byte
			// header: 32 + 604 + 8 = 644 with moov first, and 32 + 8 = 40 otherwise.
			var firstChunk = ftyp.Length + (moovFirst ? moovLength : 0) + 8;
			var moov = Moov((uint)firstChunk);
			return moovFirst ? Concat(ftyp, moov, mdat) : Concat(ftyp, mdat, moov);
		}

		public static byte[] BuildWithoutMoov()
		{
			// The same kind of ftyp and mdat but no moov, for the missing-structure case.
			return Concat(Atom("ftyp", Ascii("isom"), U32(0x200), Ascii("isom")), Atom("mdat", Payload));
		}

		private static byte[] Moov(uint firstChunk)
		{
			var mvhd = FullAtom("mvhd", U32(0), U32(0), U32(1000), U32(80), U32(0x10000), U16(0x100), new byte[10], Matrix(), new byte[24], U32(2));
			var tkhd = FullAtom("tkhd", U32(0), U32(0), U32(1), U32(0), U32(80), new byte[8], U16(0), U16(0), U16(0), U16(0), Matrix(), U32(64 << 16), U32(32 << 16));
			var mdhd = FullAtom("mdhd", U32(0), U32(0), U32(25), U32(2), U16(0x55C4), U16(0));
			var hdlr = FullAtom("hdlr", U32(0), Ascii("vide"), new byte[12], Ascii("VideoHandler\0"));
			var vmhd = FullAtom("vmhd", U16(0), U16(0), U16(0), U16(0));
			// Byte 11 is the last byte of the full-atom flags, after the 8-byte header and the
			// version byte, so this sets the lowest flag bit.
			vmhd[11] = 1;
			var dinf = Atom("dinf", FullAtom("dref", U32(1), Atom("url ", new byte[] { 0, 0, 0, 1 })));
			var avcC = Atom("avcC", new byte[] { 1, 66, 0xC0, 30, 0xFF, 0xE1 }, U16(4), new byte[] { 0x67, 0x42, 0xC0, 0x1E }, new byte[] { 1 }, U16(2), new byte[] { 0x68, 0xCE });
			// A 32-byte name field that holds a length byte of 4 followed by the text.
			var name = new byte[32];
			name[0] = 4;
			Encoding.ASCII.GetBytes("test").CopyTo(name, 1);
			var avc1 = Atom("avc1", new byte[6], U16(1), U16(0), U16(0), U32(0), U32(0), U32(0), U16(64), U16(32), U32(0x480000), U32(0x480000), U32(0), U16(1), name, U16(0x18), U16(0xFFFF), avcC);
			var stsd = FullAtom("stsd", U32(1), avc1);
			var stts = FullAtom("stts", U32(1), U32(2), U32(1));
			var stsc = FullAtom("stsc", U32(1), U32(1), U32(1), U32(1));
			var stsz = FullAtom("stsz", U32(0), U32(2), U32((uint)Chunks[0].Length), U32((uint)Chunks[1].Length));
			// Two offsets: the first chunk's, and that one plus the 10 bytes of the first chunk.
			var stco = FullAtom("stco", U32(2), U32(firstChunk), U32(firstChunk + (uint)Chunks[0].Length));
			var stbl = Atom("stbl", stsd, stts, stsc, stsz, stco);
			var minf = Atom("minf", vmhd, dinf, stbl);
			var mdia = Atom("mdia", mdhd, hdlr, minf);
			var trak = Atom("trak", tkhd, mdia);
			return Atom("moov", mvhd, trak);
		}

		/// <summary>
		/// Follows a path of box types from the top level; returns the start of the box found and
		/// its size, or null. Only plain containers may appear on the way.
		/// </summary>
		public static Tuple<int, int> Find(byte[] file, params string[] path)
		{
			int start = 0, end = file.Length;
			Tuple<int, int> found = null;
			foreach (var type in path)
			{
				found = null;
				// The loop needs a full 8-byte header, so fewer trailing bytes end the scan
				// without an error.
				for (var pos = start; pos + 8 <= end;)
				{
					var size = (int)ReadU32(file, pos);
					// A size under 8, or one that runs past the enclosing box, means these bytes
					// do not form a box sequence.
					if (size < 8 || pos + size > end)
						throw new InvalidDataException($"Bad box size {size} at {pos}");
					if (Encoding.ASCII.GetString(file, pos + 4, 4) == type)
					{
						found = Tuple.Create(pos, size);
						break;
					}
					pos += size;
				}
				if (found == null)
					return null;
				// The next type is searched for only inside the body of the box just found.
				start = found.Item1 + 8;
				end = found.Item1 + found.Item2;
			}
			return found;
		}

		public static uint[] ChunkOffsets(byte[] file)
		{
			var stco = Find(file, "moov", "trak", "mdia", "minf", "stbl", "stco");
			// The entry count comes after the 8-byte header and 4 bytes of version and flags;
			// entries start at 16, four bytes each.
			var count = ReadU32(file, stco.Item1 + 12);
			return Enumerable.Range(0, (int)count).Select(i => ReadU32(file, stco.Item1 + 16 + 4 * i)).ToArray();
		}

		public static uint ReadU32(byte[] b, int pos)
		{
			// Big-endian: the first byte is the most significant.
			return (uint)(b[pos] << 24 | b[pos + 1] << 16 | b[pos + 2] << 8 | b[pos + 3]);
		}

		private static byte[] Atom(string type, params byte[][] parts)
		{
			var body = Concat(parts);
			// The size counts the 8-byte header as well as the body.
			return Concat(U32((uint)body.Length + 8), Ascii(type), body);
		}

		private static byte[] FullAtom(string type, params byte[][] parts)
		{
			// Prepends four zero bytes for version and flags.
			return Atom(type, new[] { new byte[4] }.Concat(parts).ToArray());
		}

		private static byte[] Matrix()
		{
			return Concat(U32(0x10000), U32(0), U32(0), U32(0), U32(0x10000), U32(0), U32(0), U32(0), U32(0x40000000));
		}

		private static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);

		private static byte[] U16(int v) => new[] { (byte)(v >> 8), (byte)v };

		private static byte[] U32(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

		private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
	}
}
