/*
 * Reads and writes a bracketed, comma-separated list of path items and hands each element to the
 * unit the serializer registers under "path". Parse builds an ArrayElement whose child definition
 * comes from item 0 of this unit's definition. Write emits the array's options back between "[ "
 * and " ]".
 */
namespace com.daldarix.biparser.dalifile.dalformat
{
	using Definition = com.daldarix.bipdef.Definition;

	using BipStreamWriter = com.daldarix.bipplatform.BipStreamWriter;
	using ArrayElement = com.daldarix.biparser.dalifile.dalelements.ArrayElement;
	using Element = com.daldarix.biparser.dalifile.dalelements.Element;
	using OptionValue = com.daldarix.biparser.dalifile.dalelements.OptionValue;
	using TypedValue = com.daldarix.biparser.dalifile.dalelements.TypedValue;

	/// <summary>
	/// Parser and serializer unit for the array of path items.
	/// 
	/// <pre>
	/// [ &lt;path item&gt;, &lt;path item&gt;, &lt;path item&gt;, ...  ]</pre>
	/// 
	/// </summary>
	internal class PathListArraySerializerUnit : ItemSerializerUnit
	{
		public PathListArraySerializerUnit(DaliSerializer daliSerializer, Definition definition) : base(daliSerializer, definition)
		{
		}

		public override TypedValue Parse(Element parent)
		{
			com.daldarix.bipdef.Item item = GetDefinition().GetItem(0);
			ArrayElement array = new ArrayElement(GetDefinition(), parent, item.GetDefinition());
			PathSerializerUnit pathParser = (PathSerializerUnit) GetSerializer().GetParser("path");

			// '['
			GetSerializer().ReadPast((byte) '[');

			// The loop ends only when ']' is seen. Because the comma check is optional, a missing
			// comma is accepted and the next value is parsed directly.
			while (true)
			{
				GetSerializer().AdvanceToNonSpace();

				// ']'
				if (GetSerializer().GetCurrentByte() == ']')
				{
					GetSerializer().AdvanceSingleCharacter();
					return Wrap(array);
				}

				// Get the next value
				GetSerializer().AdvanceToNonSpace();
				TypedValue pathValue = pathParser.Parse(parent);
				// Every element is stored under the option name "value" with the same item, so
				// order of insertion is the list order.
				array.AddOption("value", item, pathValue);
				GetSerializer().AdvanceToNonSpace();

				// ','
				if (GetSerializer().GetCurrentByte() == ',')
				{
					GetSerializer().AdvanceSingleCharacter();
				}
			}
		}

		public override void Write(BipStreamWriter writer, OptionValue ov)
		{
			PathSerializerUnit pathParser = (PathSerializerUnit) GetSerializer().GetParser("path");
			Element array = (Element) ov.GetValue();
			writer.Write("[ ");
			// The flag writes ", " only between elements. For example, three paths give "[ a, b, c
			// ]", and an empty array gives "[  ]" with two spaces.
			bool first = true;
			foreach (OptionValue child in array.GetOptions())
			{
				if (first)
				{
					first = false;
				}
				else
				{
					writer.Write(", ");
				}

				pathParser.Write(writer, child);
			}

			writer.Write(" ]");
		}
	}
}
