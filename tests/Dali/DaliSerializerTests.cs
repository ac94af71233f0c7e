/*
 * Writes DAL scene files with mixed text and raw binary, parses them with DaliSerializer and
 * writes them back. Each test owns a temporary folder, which Dispose tries to remove. The
 * round-trip tests parse a scene, write the tree, parse it again and compare both trees option by
 * option through AssertSameElement and AssertSameValue. Other tests cover a bad header, an unknown
 * element, include files left unloaded, and writing under a culture that uses comma decimals.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using com.daldarix.biparser.dalifile.dalelements;
using com.daldarix.biparser.dalifile.dalformat;
using com.daldarix.bipplatform;
using Xunit;

namespace Daldarix.Tests.Dali
{
	public class DaliSerializerTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "dali-" + Guid.NewGuid().ToString("N"));

		public DaliSerializerTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			try
			{
				Directory.Delete(dir, true);
			}
			catch (IOException)
			{
				// the parser keeps its input streams open for the blobs it hands out
			}
		}

		/// <summary>
		/// Eight header bytes, then words × 4 filler bytes of (i × 7) truncated to a byte. The word
		/// count sits in bytes 4 and 5, low byte first. Blob(300) gives 1208 bytes with blob[4] =
		/// 44 and blob[5] = 1, and Blob(2) gives 16 bytes.
		/// </summary>
		private static byte[] Blob(int words)
		{
			var blob = new byte[8 + words * 4];
			blob[0] = 1;
			blob[1] = 2;
			blob[2] = 3;
			blob[3] = (byte)'f';
			blob[4] = (byte)(words & 0xff);
			blob[5] = (byte)(words >> 8);
			for (int i = 8; i < blob.Length; i++)
				blob[i] = (byte)(i * 7);
			return blob;
		}

		/// <summary>
		/// Writes lens.dal beside the scene for the camera's include, then builds the scene in
		/// memory with the blob spliced raw into the points list, so the file is not plain text.
		/// The second instance's material, written with "!", is the one the tests expect to be
		/// procedural.
		/// </summary>
		private string WriteScene(string name, byte[] blob)
		{
			File.WriteAllText(Path.Combine(dir, "lens.dal"), "fov 45\nresolution 640 480\nregion 0 0 1 1\n");
			var ms = new MemoryStream();
			Action<string> text = s => { var b = Encoding.ASCII.GetBytes(s); ms.Write(b, 0, b.Length); };
			text("//---telbelix:dal:1---\n// test scene\n" +
				"settings {\n    searchpaths [ \"textures\", \"models/shared\" ]\n    cachedir \"cache\"\n    samples 16\n" +
				"    gamma 2.2\n    background 0.1 0.2 0.3 1\n    denoise on\n}\n" +
				"camera \"cam1\" {\n    #include \"lens.dal\"\n    transform 1 0 0 0 0 1 0 0 0 0 1 0 0 0 -5 1\n}\n" +
				"mesh \"cube\" {\n    points [ ");
			ms.Write(blob, 0, blob.Length);
			text(" ]\n    file \"cube.bin\"\n}\n" +
				"instance \"cube1\" {\n    mesh \"cube\"\n    transform 1 0 0 0 0 1 0 0 0 0 1 0 2 0 0.5 1\n" +
				"    material \"plastic\" {\n        \"color\" 0.8 0.1 0.1,\n        \"roughness\" 0.25,\n        \"texture\" \"wood.png\"\n    }\n" +
				"    visible off\n}\n" +
				"instance \"cube2\" {\n    material ! \"metal\" { \"color\" 0.9 0.9 0.9, \"ior\" 0.2 0.4 1.5 }\n}\n" +
				"output \"render.png\" \"png\" \"rgba\" {\n}\nrender\n");
			string path = Path.Combine(dir, name);
			File.WriteAllBytes(path, ms.ToArray());
			return path;
		}

		private static Element Parse(string path, bool loadIncludeFiles)
		{
			// The parse result wraps the root element, which GetValue unwraps.
			return (Element)new DaliSerializer().Parse(path, loadIncludeFiles).GetValue();
		}

		private static Element Child(Element parent, string name, int index = 0)
		{
			// index chooses among repeated options of the same name, and indexing past the last
			// one throws.
			return (Element)parent.GetOptions(name)[index].GetValue();
		}

		[Fact]
		public void ParseWriteParse_GivesTheSameTree()
		{
			byte[] blob = Blob(300);
			Element first = Parse(WriteScene("scene.dal", blob), true);

			// Top-level order is kept, including the repeated instance entries and the trailing
			// render.
			Assert.Equal(new[] { "settings", "camera", "mesh", "instance", "instance", "output", "render" },
				first.GetOptions().Select(o => o.GetName()).ToArray());
			Element camera = Child(first, "camera");
			Assert.Equal(45f, camera.GetSingleValue<float>("fov"));
			// The camera transform's fifteenth number, -5, lands at M[14].
			Assert.Equal(-5f, camera.GetSingleValue<Matrix>("transform").M[14]);
			// The binary points come back byte for byte.
			Assert.Equal(blob, Child(first, "mesh").GetSingleValue<BinaryBase>("points").GetBuffer());
			Element plastic = Child(Child(first, "instance", 0), "material");
			Assert.Equal("plastic", plastic.GetDefinition().GetName());
			Assert.False(plastic.GetIsProcedural());
			Assert.True(Child(Child(first, "instance", 1), "material").GetIsProcedural());

			string written = Path.Combine(dir, "written.dal");
			new DaliSerializer().Write(written, first);
			Element second = Parse(written, true);

			AssertSameElement(first, second);
		}

		[Fact]
		public void Parse_WrongHeader_ThrowsParserException()
		{
			string path = Path.Combine(dir, "header.dal");
			// Lacks the expected first line, and the parser reports that as an unknown member.
			File.WriteAllText(path, "DAL 2\nsettings {\n    samples 4\n}\n");

			var e = Assert.Throws<ParserException>(() => Parse(path, true));
			Assert.Contains("Unknown member", e.Message);
		}

		[Fact]
		public void Parse_UnknownElement_ThrowsParserException()
		{
			string path = Path.Combine(dir, "unknown.dal");
			File.WriteAllText(path, "//---telbelix:dal:1---\ncamera \"c\" {\n    fov 30\n    focus 3\n}\n");

			// The outer exception wraps the inner one that names the unknown element.
			var e = Assert.Throws<ParserException>(() => Parse(path, true));
			var inner = Assert.IsType<ParserException>(e.InnerException);
			Assert.Contains("Unknown element << focus", inner.Message);
		}

		[Fact]
		public void Parse_WithoutLoadingIncludes_KeepsTheIncludeAndWritesItBack()
		{
			Element first = Parse(WriteScene("scene.dal", Blob(2)), false);
			Element camera = Child(first, "camera");
			// With includes left unloaded, the include stays an option of the camera and its fov
			// never arrives.
			var include = camera.GetSingleValue<IncludeElement>("#include");
			Assert.Equal("lens.dal", include.GetSingleValue<PathItem>("path").GetPath());
			Assert.Empty(camera.GetOptions("fov"));

			string written = Path.Combine(dir, "written.dal");
			new DaliSerializer().Write(written, first);
			Assert.Contains("#include \"lens.dal\"", File.ReadAllText(written));
			// written.dal is in the same folder as lens.dal, so parsing it with includes loaded
			// resolves the include and brings back fov 45.
			Assert.Equal(45f, Child(Parse(written, true), "camera").GetSingleValue<float>("fov"));
		}

		[Fact]
		public void Write_UnderCommaDecimalCulture_WritesPointDecimals()
		{
			Element first = Parse(WriteScene("scene.dal", Blob(2)), true);
			string written = Path.Combine(dir, "written.dal");
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				// de-DE formats decimals with a comma, yet the written file must still say 2.2;
				// finally restores the thread's culture.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				new DaliSerializer().Write(written, first);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}

			Assert.Contains("gamma 2.2\n", File.ReadAllText(written));
			AssertSameElement(first, Parse(written, true));
		}

		private static void AssertSameElement(Element expected, Element actual)
		{
			Assert.Equal(expected.GetDefinition().GetName(), actual.GetDefinition().GetName());
			Assert.Equal(expected.GetId(), actual.GetId());
			Assert.Equal(expected.GetIsProcedural(), actual.GetIsProcedural());
			Assert.Equal(expected.GetOptions().Count, actual.GetOptions().Count);
			for (int i = 0; i < expected.GetOptions().Count; i++)
			{
				OptionValue e = expected.GetOptions()[i];
				OptionValue a = actual.GetOptions()[i];
				Assert.Equal(e.GetName(), a.GetName());
				Assert.Equal(e.GetDefinition().GetName(), a.GetDefinition().GetName());
				AssertSameValue(e.GetValue(), a.GetValue());
			}
		}

		private static void AssertSameValue(object expected, object actual)
		{
			Assert.Equal(expected.GetType(), actual.GetType());
			// Elements recurse, and vectors, matrices, paths and binaries are compared by their
			// contents.
			if (expected is Element)
				AssertSameElement((Element)expected, (Element)actual);
			else if (expected is Vector)
				Assert.Equal(((Vector)expected).V, ((Vector)actual).V);
			else if (expected is Matrix)
				Assert.Equal(((Matrix)expected).M, ((Matrix)actual).M);
			else if (expected is PathItem)
			{
				Assert.Equal(((PathItem)expected).GetPath(), ((PathItem)actual).GetPath());
				Assert.Equal(((PathItem)expected).GetKind(), ((PathItem)actual).GetKind());
			}
			else if (expected is BinaryBase)
				Assert.Equal(((BinaryBase)expected).GetBuffer(), ((BinaryBase)actual).GetBuffer());
			else if (!(expected is RenderInstruction))
				Assert.Equal(expected, actual);
		}
	}
}
