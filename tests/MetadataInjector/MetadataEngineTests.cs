/*
 * Checks two MetadataEngine outputs on a TestMp4 file: the atom tree from ReadMetadata as written
 * out by SaveAtomHierarchyTextFile, and the fields FielAtom reads from its raw bytes. Each
 * instance uses its own temporary folder, which Dispose deletes.
 */
using System;
using System.IO;
using Daldarix.MetadataInjector.Engine;
using Daldarix.MetadataInjector.Models;
using Daldarix.MetadataInjector.Models.Atoms.VideoSampleDescriptor.Extensions;
using Xunit;

namespace Daldarix.Tests.MetadataInjector
{
	public class MetadataEngineTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "mp4-" + Guid.NewGuid().ToString("N"));

		public MetadataEngineTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void SaveAtomHierarchyTextFile_WritesIndentedAtomTree()
		{
			var source = Path.Combine(_dir, "in.mp4");
			File.WriteAllBytes(source, TestMp4.Build(moovFirst: true));
			var text = Path.Combine(_dir, "atoms.txt");
			var engine = new MetadataEngine();

			// The result is cast to FileReference to reach its parsed Atoms list.
			var reference = (FileReference)engine.ReadMetadata(source);
			engine.SaveAtomHierarchyTextFile(text, reference.Atoms);

			// Each level of depth adds three spaces, and a container also gets its child count;
			// the "url " type keeps its trailing space, which is why two spaces come before its
			// size.
			Assert.Equal(new[]
			{
				"ftyp (32 bytes)",
				"moov (604 bytes) - 2 Atoms",
				"   mvhd (108 bytes)",
				"   trak (488 bytes) - 2 Atoms",
				"      tkhd (92 bytes)",
				"      mdia (388 bytes) - 3 Atoms",
				"         mdhd (32 bytes)",
				"         hdlr (45 bytes)",
				"         minf (303 bytes) - 3 Atoms",
				"            vmhd (20 bytes)",
				"            dinf (36 bytes) - 1 Atoms",
				"               dref (28 bytes) - 1 Atoms",
				"                  url  (12 bytes)",
				"            stbl (239 bytes) - 5 Atoms",
				"               stsd (127 bytes) - 1 Atoms",
				"                  avc1 (111 bytes) - 1 Atoms",
				"                     avcC (25 bytes)",
				"               stts (24 bytes)",
				"               stsc (28 bytes)",
				"               stsz (28 bytes)",
				"               stco (24 bytes)",
				"mdat (24 bytes)"
			}, File.ReadAllLines(text));
		}

		[Fact]
		public void FielExtension_ReadsOneByteFieldCountAndDetails()
		{
			// Data holds the whole atom, an 8-byte header followed by the body, so Fields and
			// Details come from bytes 8 and 9, giving 2 and 14.
			var fiel = new FielAtom(null) { Data = new byte[] { 0, 0, 0, 10, (byte)'f', (byte)'i', (byte)'e', (byte)'l', 2, 14 } };

			Assert.Equal(2, fiel.Fields);
			Assert.Equal(14, fiel.Details);
		}
	}
}
