/*
 * Reads and writes the format through a table of serializer units keyed by definition name, built
 * once in the constructor. All reading goes through a HierarchicalBufferSet: this class offers
 * byte primitives (peek, read, skip, markers) and token readers for numbers, words, quoted strings
 * and binary blobs. The units call back into these while parsing. Parse pushes the file's stream
 * and hands control to the "root" unit, and Push layers an include file's buffer on top. Markers
 * follow a fixed protocol: GetMarker at a start point, then either Discard to keep what was
 * consumed or Return to rewind to the marker. Writing creates a BipStreamWriter and delegates to
 * the matching unit.
 */
using System;
using System.Collections.Generic;
using com.daldarix.bipplatform;
using com.daldarix.bipdef;
using com.daldarix.biparser.dalifile;
using com.daldarix.biparser.dalifile.dalelements;

namespace com.daldarix.biparser.dalifile.dalformat
{
	public class DaliSerializer
	{
		/// <summary>
		/// Punctuation bytes of the format, shared as constants with the units.
		/// </summary>
		public const byte Comma = (byte) ',';
		public const byte Exponent = (byte) 'e';
		public const byte Forward = (byte) '/';
		public const byte LeftBrace = (byte) '{';
		public const byte LeftSquare = (byte) '[';
		public const byte Minus = (byte) '-';
		public const byte Pling = (byte) '!';
		public const byte Plus = (byte) '+';
		public const byte Point = (byte) '.';
		public const byte Quote = (byte) '"';
		public const byte RightBrace = (byte) '}';
		public const byte RightSquare = (byte) ']';


		/// <summary>
		/// Keyed by definition name. AddParser uses Dictionary.Add, so registering two units with
		/// the same name throws ArgumentException.
		/// </summary>
		private readonly Dictionary<string, ItemSerializerUnit> parsers;
		private readonly Stack<Buffer> buffers = new Stack<Buffer>();
		/// <summary>
		/// Units for definitions that are not built in, kept so they can be initialised in a second
		/// pass.
		/// </summary>
		private readonly List<GenericSerializerUnitBase> genericParsers = new List<GenericSerializerUnitBase>();
		private IFileLoader loader;
		/// <summary>
		/// Set on every Parse call and read by units through GetLoadIncludeFiles.
		/// </summary>
		private bool loadIncludeFiles = false;
		/// <summary>
		/// This buffer set has no loader; it is replaced by the loader constructor or by the first
		/// Parse.
		/// </summary>
		private HierarchicalBufferSet bufferset = new HierarchicalBufferSet();
		private Dictionary<string, Definition> definitions;
		private string header;

		public string Header
		{
			set
			{
				this.header = value;
			}
			get { return header; }
		}

		/// <summary>
		/// Built-in types get fixed units, looked up by name in definitions; a missing name throws
		/// KeyNotFoundException. Every other definition gets a RootSerializerUnit, an
		/// OutputSerializerUnit or a GenericSerializerUnit, depending on its name.
		/// </summary>
		public DaliSerializer()
		{
			DefinitionManager definitionManager = new DefinitionManager();
			definitions = definitionManager.GetDefinitions();
			parsers = new Dictionary<string, ItemSerializerUnit>();
			AddParser(parsers, new OptionSerializerUnit(this, definitions["optionList"]));
			AddParser(parsers, new IntSerializerUnit(this, definitions["int"]));
			AddParser(parsers, new FloatSerializerUnit(this, definitions["float"]));
			AddParser(parsers, new VectorSerializerUnit(this, definitions["vector2"], 2));
			AddParser(parsers, new VectorSerializerUnit(this, definitions["vector3"], 3));
			AddParser(parsers, new VectorSerializerUnit(this, definitions["vector4"], 4));
			AddParser(parsers, new VectorSerializerUnit(this, definitions["colorrgb"], 3));
			AddParser(parsers, new VectorSerializerUnit(this, definitions["colorrgba"], 4));
			AddParser(parsers, new MatrixSerializerUnit(this, definitions["matrix"]));
			AddParser(parsers, new StringSerializerUnit(this, definitions["string"]));
			AddParser(parsers, new SwitchSerializerUnit(this, definitions["switch"]));
			AddParser(parsers, new PathListArraySerializerUnit(this, definitions["pathlist"]));
			AddParser(parsers, new PathSerializerUnit(this, definitions["path"]));
			AddParser(parsers, new PathSerializerUnit(this, PathItemKind.Texture, definitions["tpath"]));
			AddParser(parsers, new PathSerializerUnit(this, PathItemKind.Cache, definitions["cpath"]));
			AddParser(parsers, new PathSerializerUnit(this, PathItemKind.Output, definitions["opath"]));
			AddParser(parsers, new PathSerializerUnit(this, PathItemKind.Binary, definitions["bpath"]));
			AddParser(parsers, new PathSerializerUnit(this, PathItemKind.Include, definitions["ipath"]));

			AddParser(parsers, new IncludeSerializerUnit(this, definitions["#include"]));
			AddParser(parsers, new BinarySerializerUnit(this, definitions["blob"]));
			AddParser(parsers, new RenderInstructionSerializerUnit(this, definitions["renderInstruction"]));

			foreach (Definition definition in definitions.Values)
			{
				if (!definition.GetIsBuiltIn())
				{
					GenericSerializerUnitBase unit;
					if (definition.GetName().Equals("root"))
					{
						unit = new RootSerializerUnit(this, definition);
					}
					else if (definition.GetName().Equals("output"))
					{
						unit = new OutputSerializerUnit(this, definition);
					}
					else
					{
						unit = new GenericSerializerUnit(this, definition);
					}
					unit.SetIsElement(definition.GetIsElement());
					AddParser(parsers, unit);
					genericParsers.Add(unit);
				}
			}
			// Init runs only after every unit is in parsers and genericParsers, so whatever Init
			// does sees the full registry.
			foreach (GenericSerializerUnitBase genericUnit in genericParsers)
			{
				genericUnit.Init();
			}
		}

		/// <summary>
		/// With a loader set here, Parse keeps this buffer set instead of creating a rooted loader.
		/// </summary>
		public DaliSerializer(IFileLoader loader) :
			this()
		{
			this.loader = loader;
			bufferset = new HierarchicalBufferSet(loader);
		}

		public Definition GetDefinition(string what)
		{
			return definitions[what];
		}

		public int PeekNextByte()
		{
			return bufferset.PeekNextByte();
		}

		private BinaryBase GetBinary(IMarker mark, int length)
		{
			return bufferset.GetBinary(mark, length);
		}


		public void SkipByte()
		{
			bufferset.ReadByte();
		}

		public IMarker GetMarker()
		{
			return bufferset.GetMarker();
		}

		public int GetCurrentByte()
		{
			return bufferset.GetCurrentByte();
		}

		public int ReadByte()
		{
			return bufferset.ReadByte();
		}

		public bool GetEOF()
		{
			return bufferset.GetEOF();
		}

		public string GetCurrentForError()
		{
			return bufferset.GetCurrentForError();
		}

		public List<GenericSerializerUnitBase> GetGenericParsers()
		{
			return genericParsers;
		}

		public bool GetLoadIncludeFiles()
		{
			return loadIncludeFiles;
		}

		private void AddParser(Dictionary<string, ItemSerializerUnit> parsers,
		                               ItemSerializerUnit serializerUnit)
		{
			parsers.Add(serializerUnit.GetDefinition().GetName(), serializerUnit);
		}

		/// <summary>
		/// Without a loader, Parse creates one rooted at the first path it is given; later Parse
		/// calls on the same instance reuse it. The file's stream becomes the top buffer, and the
		/// root unit parses with no parent element.
		/// </summary>
		public TypedValue Parse(String path, bool loadIncludeFiles)
		{
			this.loadIncludeFiles = loadIncludeFiles;
			if (loader == null)
			{
				loader = StreamProvider.CreateRootedFileLoader(path);
                bufferset = new HierarchicalBufferSet(loader);
			}
			var stream = StreamProvider.OpenStream(path);
			bufferset.PushBuffer(stream);
			var rootUnit = (RootSerializerUnit) parsers["root"];
		    return rootUnit.Parse(null);
		}

		/// <summary>
		/// Same as Parse(path, loadIncludeFiles), but also hands the opened stream back to the
		/// caller.
		/// </summary>
		public TypedValue Parse(String path, out IStream stream, bool loadIncludeFiles)
		{
			this.loadIncludeFiles = loadIncludeFiles;
			if (loader == null)
			{
                loader = StreamProvider.CreateRootedFileLoader(path);
                bufferset = new HierarchicalBufferSet(loader);
			}
			stream = StreamProvider.OpenStream(path);
			bufferset.PushBuffer(stream);
			var rootUnit = (RootSerializerUnit) parsers["root"];
		    return rootUnit.Parse(null);
		}
		
		/// <summary>
		/// Output starts with a fixed marker line, then the header property, then the root unit's
		/// rendering of el. The writer is flushed and closed here.
		/// </summary>
		public void Write(String path, Element el) {
   		   	
			var outStream = new BipStreamWriter(path, " ");
		    var rootUnit = (RootSerializerUnit) GetParser("root");
		    outStream.WriteLine("//---telbelix:dal:1---");
            outStream.WriteLine(header);
		    rootUnit.Write(outStream, el);
		    outStream.Flush();
		    outStream.Close();
		}

        /// <summary>
        /// Writes a single option through the unit of its containing element. That unit must be a
        /// GenericSerializerUnit; a container whose definition has no unit at all makes GetParser
        /// throw KeyNotFoundException first.
        /// </summary>
        public void Write(String path, OptionValue value) {
		    Element element = value.GetContainer();
		    ItemSerializerUnit itemUnit = GetParser(element.GetDefinition().GetName());
		    var genericUnit = itemUnit as GenericSerializerUnit;
		    if (genericUnit == null) {
		        throw ErrorUtils.CreateArgError("value is not part of a generic element");
		    }

		    var outStream = new BipStreamWriter(path, " ");
            outStream.SetNewLine("\n");
		    genericUnit.WriteValue(outStream, value);
		    outStream.Close();
		}

		/// <summary>
		/// The final SkipByte consumes the newline itself, so the next read starts on the following
		/// line.
		/// </summary>
		public void NextLine()
		{
			while (!GetEOF() &&  GetCurrentByte() != '\n')
			{
				SkipByte();
			}
            SkipByte();
		}

		/// <summary>
		/// Reads the longest run of characters accepted by IsNumberChar and parses it. For example,
		/// "1.5e3," yields the text "1.5e3" and stops on the comma.
		/// </summary>
		public float ReadFloat()
		{
			AdvanceToNonSpace();
			IMarker mark = GetMarker();
			int c;
			while (true)
			{
				c = GetCurrentByte();
				if (!IsNumberChar(c)) break;
				AdvanceSingleCharacter();
			}
			string s = EncodeBytesToAsciiFromIndexToCurrent(mark);
			mark.Discard();
			return StringUtils.ParseFloat(s);
		}

		/// <summary>
		/// Unlike SkipByte, this also calls CheckBuffer after moving on.
		/// </summary>
		public void AdvanceSingleCharacter()
		{
			SkipByte();
            CheckBuffer();
		}

		private bool CheckBuffer()
		{
			return bufferset.CheckBuffer();
		}

		/// <summary>
		/// Any accepted character other than a digit or a sign marks the token as a float; "2.6"
		/// goes through ParseFloat and MiscUtils.Round, while "42" goes through ParseInt. If no
		/// number characters are found, or parsing throws FormatException, the text is read again
		/// as a word: "on" gives 1, "off" gives 0, anything else throws.
		/// </summary>
		public int ReadInt()
		{
			AdvanceToNonSpace();
			IMarker mark = GetMarker();
			bool isFloat = false;
			try
			{
				while (true)
				{
					int current = GetCurrentByte();
					if (!IsNumberChar(current)) break;
					AdvanceSingleCharacter();
					if (!(current >= '0' && current <= '9' || current == '+' || current == '-')) isFloat = true;
				}
				string s = EncodeBytesToAsciiFromIndexToCurrent(mark);
				if (isFloat)
				{
					float value = StringUtils.ParseFloat(s);
					int intValue = MiscUtils.Round(value);
					mark.Discard();
					return intValue;
				}
				if (!string.IsNullOrEmpty(s))
				{
					int value = StringUtils.ParseInt(s);
					mark.Discard();
					return value;
				}
			}
			catch (FormatException) 
			{
				// Rewinds to the start of the token so ReadWord sees it again from the start.
				mark.Return();
			}
			string w = ReadWord();
			w = StringUtils.Trim(w, " ");
			if (w.Equals("on"))
			{
				return 1;
			}
			if (w.Equals("off"))
			{
				return 0;
			}
			throw new FormatException("Cannot parse integer");
		}


		/// <summary>
		/// Skips bytes from 4 up to space. Bytes 0 to 3 are never skipped, which leaves the 1, 2, 3
		/// header that ReadBinary expects in place.
		/// </summary>
		public void AdvanceToNonSpace()
		{
			while (!GetEOF() && (GetCurrentByte() <= ' ' && GetCurrentByte() > 3))
			{
				SkipByte();
                CheckBuffer();
			}
		}

		/// <summary>
		/// Trims quotes again on top of ReadQuotedString's own trim.
		/// </summary>
		public string ReadTrimmedQuotedString()
		{
			string result = ReadQuotedString();
			return StringUtils.Trim(result, "\"");
		}
		
		/// <summary>
		/// Must start on a double quote, or an error is thrown. The first following double quote
		/// ends the string, and the returned text has its quotes trimmed.
		/// </summary>
		public string ReadQuotedString()
		{
			if (GetCurrentByte() != '\"')
			{
				throw CreateError("Expected double-quote character");
			}
			IMarker mark = GetMarker();
			SkipByte();
			while (GetCurrentByte() != '\"')
			{
				SkipByte();
			}
			SkipByte();
			string s = EncodeBytesToAsciiFromIndexToCurrent(mark);
			mark.Discard();
			return StringUtils.Trim(s, "\"");
		}

		/// <summary>
		/// Consumes everything up to and including the first byte equal to b, then any whitespace
		/// after it.
		/// </summary>
		public void ReadPast(byte b)
		{
			int next;
			do
			{
				next = ReadByte();
			} while (next != b);
			AdvanceToNonSpace();
		}

		/// <summary>
		/// The error text includes a readable position and the current input, so the message points
		/// at where parsing stopped.
		/// </summary>
		public ParserException CreateError(String s, params object[] args)
		{
			String pos = GetPositionName();
			String current = GetCurrentForError();
			return ErrorUtils.CreateAppError(s, pos, current, args);
		}
		
		public Exception CreateError(Exception e, string s, params object[] args)
		{
			string pos = GetPositionName();
			string current = GetCurrentForError();
			return ErrorUtils.CreateAppError(e, s, pos, current, args);
		}
		
		/// <summary>
		/// The marker exists only to get a readable position name, and is discarded straight away.
		/// </summary>
		private string GetPositionName()
		{
			IMarker mark = GetMarker();
			string pos = mark.GetHumanReadableName();
			mark.Discard();
			return pos;
		}

		/// <summary>
		/// Consumes the byte and the whitespace after it only when it matches; on a mismatch
		/// nothing is consumed.
		/// </summary>
		public bool Match(byte b)
		{
			if (GetCurrentByte() == b)
			{
				SkipByte();
				AdvanceToNonSpace();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Accepts bytes strictly between '!' and '}' except the comma. Space, '!', '}', '~' and
		/// control bytes end the word; '{' does not. For example, "on}" gives "on".
		/// </summary>
		public string ReadWord()
		{
			IMarker mark = GetMarker();
			while (GetCurrentByte() > '!' && GetCurrentByte() < '}' && GetCurrentByte() != ',')
			{
				SkipByte();
			}
			string s = EncodeBytesToAsciiFromIndexToCurrent(mark);
			mark.Discard();
			return s;
		}

		private String EncodeBytesToAsciiFromIndexToCurrent(IMarker marker)
		{
			byte[] data = GetDataToCurrent(marker);
			return StringUtils.EncodeBytesToAscii(data, 0, data.Length);

		}

		private byte[] GetDataToCurrent(IMarker marker)
		{
			return bufferset.GetDataToCurrent(marker);
		}


		/// <summary>
		/// Signs and exponent letters are accepted anywhere in a token, so "1-2" is read as one
		/// token and left to the parse call to accept or reject.
		/// </summary>
		private static bool IsNumberChar(int c)
		{
			switch (c)
			{
				case '+':
				case '-':
				case '.':
				case 'e':
				case 'E':
				case '0':
				case '1':
				case '2':
				case '3':
				case '4':
				case '5':
				case '6':
				case '7':
				case '8':
				case '9':
					return true;
			}
			return false;
		}

		/// <summary>
		/// An immediate ']' means an empty blob. Otherwise the bytes 1, 2, 3, a type byte and four
		/// length bytes must follow. With l1=1 and the rest 0, the length is (1&lt;&lt;2)+8 = 12.
		/// Seek moves that far from the start marker, a ']' must follow, and GetBinary takes the
		/// bytes from the marker.
		/// </summary>
		public object ReadBinary()
		{
			IMarker mark = GetMarker();
			int b = ReadByte();
			int blobLength;
			if (b == ']')
			{
				blobLength = 0;
			}
			else
			{
				if (b != 1) throw CreateError("ReadBinary should be positioned on 0x01 byte");
				if (ReadByte() != 2)
					throw CreateError("ReadBinary should now be positioned on 0x02 byte");
				if (ReadByte() != 3)
					throw CreateError("ReadBinary should now be positioned on 0x03 byte");
				int t = ReadByte();
				int l1 = ReadByte();
				int l2 = ReadByte();
				int l3 = ReadByte();
				int l4 = ReadByte();
				blobLength = (l1 << 2 | l2 << 10 | l3 << 18 | l4 << 26) + 8;
				Seek(mark, blobLength);
				AdvanceToNonSpace();
				if (GetCurrentByte() != ']')
				{
					throw CreateError("ReadBinary should be position on ']' byte");
				}
			}
            var binary = GetBinary(mark, blobLength);
			SkipByte();
			mark.Discard();
			return binary;
		}

		private void Seek(IMarker mark, int length)
		{
			bufferset.Seek(mark, length);
		}

		public ItemSerializerUnit GetParser(String kind)
		{
			return this.parsers[kind];
		}

		/// <summary>
		/// Compares byte by byte and rewinds to the marker on the first mismatch, so a failed match
		/// consumes nothing. A full match consumes the bytes but not any whitespace after them.
		/// </summary>
		public bool Match(byte[] nameBytes)
		{
			IMarker mark = GetMarker();
			int i = 0;
			while (i < nameBytes.Length)
			{
				if (GetCurrentByte() != nameBytes[i])
				{
					mark.Return();
					return false;
				}
				i++;
				SkipByte();
			}
			mark.Discard();
			return true;
		}

		/// <summary>
		/// Sends the id to the unit registered under that name. An unknown id raises an error that
		/// carries the current position.
		/// </summary>
		public TypedValue ParseType(string id, Element parent)
		{
			if (this.parsers.ContainsKey(id))
			{
				var itemUnit = this.parsers[id];
				return itemUnit.ParseWithId(id, parent);
			}
			throw CreateError("Don't have a serializerUnit definition for unit {0}", new object[]{id});
		}

		/// <summary>
		/// Gives the new root element the same definition as the "root" unit.
		/// </summary>
		public RootElement CreateIncludeRoot()
		{
			return new RootElement(this.parsers["root"].GetDefinition());
		}

		/// <summary>
		/// Only the first option is used; its value must be a PathItem, and its path is pushed as a
		/// new buffer, so the next reads come from it. With no options, nothing is pushed.
		/// </summary>
		public void Push(IncludeElement element)
		{
			foreach (OptionValue ov in element.GetOptions())
			{
				var value = (PathItem) ov.GetValue();
				bufferset.PushBuffer(value.GetPath());
				break;
			}
		}

        /// <summary>
        /// The item is looked up by name on the parent's definition, but the option's definition is
        /// the one passed in, not the item's.
        /// </summary>
        public OptionValue AddOption(Element parent, String itemname, Definition definition, Element child) {
            Item item = parent.GetDefinition().GetItem(itemname);
            var ret = new OptionValue(parent, itemname, item, definition, child);
            parent.AddOption(ret);
            return ret;
        }

        /// <summary>
        /// The output settings are stored twice: in the OutputElement's fields and as its "path",
        /// "outputtype" and "outputsubtype" options, both sharing the same PathItem. The element is
        /// then attached to parent under its "output" item, and that option is returned.
        /// </summary>
        public OptionValue AddOutputElement(Element parent, String path, string type, string subtype) {
            Definition outputDef = GetDefinition("output");
            var output = new OutputElement(outputDef, parent);

            var opath = new PathItem(path, PathItemKind.Output);
            output.SetPath(opath);
            output.SetOutputType(type);
            output.SetOutputSubType(subtype);

            output.AddOption("path", opath);
            output.AddOption("outputtype", type);
            output.AddOption("outputsubtype", subtype);
            return parent.AddOption("output", output);
        }

		
	}
}
