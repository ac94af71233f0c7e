/*
 * Drives Injector end to end on small MP4 files from TestMp4. InjectSphericalMetadata reads a
 * source file and returns a reference that holds the injected spherical uuid atom, and SaveFile
 * writes that reference to another path. Output is checked byte by byte with TestMp4's own parser
 * rather than the injector's reader, apart from one round trip through ReadMetadataFromFile. xUnit
 * creates a new instance for each test, so each test works in its own temporary folder, created in
 * the constructor and deleted with its contents in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Daldarix.MetadataInjector;
using Daldarix.MetadataInjector.Exceptions;
using Daldarix.MetadataInjector.Models.Atoms.UuidExtensions;
using Xunit;

namespace Daldarix.Tests.MetadataInjector
{
	public class InjectorTests : IDisposable
	{
		/// <summary>
		/// The expected 16 bytes of the uuid atom's extended type, compared right after its 8-byte
		/// header.
		/// </summary>
		private static readonly byte[] SphericalGuid = { 0xff, 0xcc, 0x82, 0x63, 0xf8, 0x55, 0x4a, 0x93, 0x88, 0x14, 0x58, 0x7a, 0x02, 0x52, 0x1f, 0xdd };
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "mp4-" + Guid.NewGuid().ToString("N"));

		public InjectorTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// Writes the bytes into this test's folder and returns the full path.
		/// </summary>
		private string Write(string name, byte[] bytes)
		{
			var path = Path.Combine(_dir, name);
			File.WriteAllBytes(path, bytes);
			return path;
		}

		/// <summary>
		/// Builds a fresh instance on every call, so the round-trip check compares two separately
		/// created values and passes only if every field set here is read back.
		/// </summary>
		private static SphericalUuidExtension.SphericalMetadata Metadata() => new SphericalUuidExtension.SphericalMetadata
		{
			Spherical = true,
			Stitched = true,
			StitchingSoftware = "Daldarix Tests",
			ProjectionType = ProjectionType.equirectangular,
			StereoMode = StereoMode.topbottom
		};

		[Fact]
		public void InjectAndSave_PutsSphericalAtomInVideoTrackAndMovesChunkOffsets()
		{
			var input = TestMp4.Build(moovFirst: true);
			var source = Write("in.mp4", input);
			var dest = Path.Combine(_dir, "out.mp4");
			var injector = new Injector();

			injector.SaveFile(dest, injector.InjectSphericalMetadata(source, Metadata()));

			var output = File.ReadAllBytes(dest);
			// Find walks moov, then trak, then uuid; the size of the uuid atom is the number of
			// bytes added to the file.
			var uuid = TestMp4.Find(output, "moov", "trak", "uuid");
			Assert.NotNull(uuid);
			var inserted = uuid.Item2;
			Assert.Equal(input.Length + inserted, output.Length);
			// moov comes before mdat and grows by the whole atom, so every later byte moves by the
			// same amount.
			Assert.Equal(TestMp4.Find(input, "moov").Item2 + inserted, TestMp4.Find(output, "moov").Item2);
			Assert.Equal(SphericalGuid, output.Skip(uuid.Item1 + 8).Take(16).ToArray());
			// The XML starts 24 bytes into the atom, after the 8-byte header and the 16-byte uuid,
			// and fills the rest of it.
			var xml = Encoding.UTF8.GetString(output, uuid.Item1 + 24, inserted - 24);
			Assert.Contains("<rdf:SphericalVideo", xml);
			Assert.Contains("<GSpherical:Spherical>true</GSpherical:Spherical>", xml);
			Assert.Contains("<GSpherical:StereoMode>top-bottom</GSpherical:StereoMode>", xml);

			var before = TestMp4.ChunkOffsets(input);
			var after = TestMp4.ChunkOffsets(output);
			// Each stco entry must move by the inserted size; with a 604-byte moov, the first
			// offset goes from 644 to 644 plus that size.
			Assert.Equal(before.Select(o => o + (uint)inserted), after);
			// Reading at the new offset must give the second chunk's bytes, which shows the
			// offsets still point at the data.
			Assert.Equal(TestMp4.Chunks[1], output.Skip((int)after[1]).Take(TestMp4.Chunks[1].Length).ToArray());
			var mdat = TestMp4.Find(output, "mdat");
			Assert.Equal(TestMp4.Payload, output.Skip(mdat.Item1 + 8).Take(mdat.Item2 - 8).ToArray());

			var reread = injector.ReadMetadataFromFile(dest).FindChildAtomsOfType<SphericalUuidExtension>().Single();
			Assert.Equal(Metadata(), reread.Metadata);
		}

		[Fact]
		public void Inject_WithMdatBeforeMoov_LeavesChunkOffsets()
		{
			// With mdat ahead of moov, growing moov moves no media data, so the offsets stay as
			// they were written.
			var input = TestMp4.Build(moovFirst: false);
			var source = Write("in.mp4", input);
			var dest = Path.Combine(_dir, "out.mp4");
			var injector = new Injector();

			injector.SaveFile(dest, injector.InjectSphericalMetadata(source, Metadata()));

			var output = File.ReadAllBytes(dest);
			Assert.NotNull(TestMp4.Find(output, "moov", "trak", "uuid"));
			Assert.Equal(TestMp4.ChunkOffsets(input), TestMp4.ChunkOffsets(output));
			Assert.Equal(TestMp4.Chunks[0], output.Skip((int)TestMp4.ChunkOffsets(output)[0]).Take(TestMp4.Chunks[0].Length).ToArray());
		}

		[Fact]
		public void Inject_FileWithoutMoov_ThrowsStructureError()
		{
			var source = Write("broken.mp4", TestMp4.BuildWithoutMoov());

			// The file holds only ftyp and mdat, and the exception names vmhd as its atom.
			var ex = Assert.Throws<MetadataStructureException>(() => new Injector().InjectSphericalMetadata(source, Metadata()));

			Assert.Equal("vmhd", ex.Atom);
		}

		[Fact]
		public void Inject_FileNotNamedMp4_ThrowsInvalidFiletype()
		{
			// The contents are a valid MP4 and only the name differs, so the file type is judged
			// by the name.
			var source = Write("movie.avi", TestMp4.Build(moovFirst: true));

			Assert.Throws<InvalidFiletypeException>(() => new Injector().InjectSphericalMetadata(source, Metadata()));
		}

		[Fact]
		public void Save_OverSourceFile_IsRefused()
		{
			var source = Write("in.mp4", TestMp4.Build(moovFirst: true));
			var injector = new Injector();
			var reference = injector.InjectSphericalMetadata(source, Metadata());

			// An upper-cased path still counts as the source file, so the path comparison ignores
			// case.
			Assert.Throws<NotSupportedException>(() => injector.SaveFile(source.ToUpperInvariant(), reference));
		}

		[Fact]
		public void Save_OverSourceFileByAnotherPath_IsRefused()
		{
			var source = Write("in.mp4", TestMp4.Build(moovFirst: true));
			var injector = new Injector();
			var reference = injector.InjectSphericalMetadata(source, Metadata());

			// A path through "." resolves to the source file, and the refused save leaves the
			// source bytes unchanged.
			Assert.Throws<NotSupportedException>(() => injector.SaveFile(Path.Combine(_dir, ".", "in.mp4"), reference));
			Assert.Equal(TestMp4.Build(moovFirst: true), File.ReadAllBytes(source));
		}

		[Fact]
		public void Inject_FileWithTrailingBytes_StillInjects()
		{
			// Four zero bytes after the last atom are too short to form an atom header.
			var source = Write("in.mp4", TestMp4.Build(moovFirst: true).Concat(new byte[4]).ToArray());
			var dest = Path.Combine(_dir, "out.mp4");
			var injector = new Injector();

			injector.SaveFile(dest, injector.InjectSphericalMetadata(source, Metadata()));

			Assert.NotNull(TestMp4.Find(File.ReadAllBytes(dest), "moov", "trak", "uuid"));
		}
	}
}
