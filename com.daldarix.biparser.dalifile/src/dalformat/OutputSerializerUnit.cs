/*
 * Parses an output block into an OutputElement. The block holds a quoted path, then up to two
 * optional quoted strings for type and subtype, then an empty pair of braces. Each value it reads
 * is stored on the element and also recorded with AddMetaItem against definition items 0, 1 and 2,
 * in that order, so the definition must declare at least those three items.
 */
namespace com.daldarix.biparser.dalifile.dalformat
{
	using System;

	using Definition = com.daldarix.bipdef.Definition;

	using OutputElement = com.daldarix.biparser.dalifile.dalelements.OutputElement;
	using Element = com.daldarix.biparser.dalifile.dalelements.Element;
	using TypedValue = com.daldarix.biparser.dalifile.dalelements.TypedValue;
	using PathItem = com.daldarix.biparser.dalifile.dalelements.PathItem;
	using PathItemKind = com.daldarix.biparser.dalifile.dalelements.PathItemKind;

	/// <summary>
	/// Parser and serializer unit for the output element.
	/// 
	/// <pre>
	/// output &quot;&lt;path&gt;&quot; [ &quot;&lt;type&gt;&quot; [ &quot;&lt;subtype&gt;&quot; ] ]
	/// {
	/// }</pre>
	/// 
	/// </summary>
	internal class OutputSerializerUnit : GenericSerializerUnit
	{
		public OutputSerializerUnit(DaliSerializer daliSerializer, Definition definition) : base(daliSerializer, definition)
		{
		}

		public override TypedValue Parse(Element parent)
		{
			OutputElement outputElement = new OutputElement(definition, parent);

			// Path
			GetSerializer().AdvanceToNonSpace();
			String outputPath = GetSerializer().ReadTrimmedQuotedString();
			PathItem pathItem = new PathItem(outputPath, PathItemKind.Output);
			outputElement.SetPath(pathItem);

			AddMetaItem(outputElement, definition.GetItem(0), pathItem);

			// Output Type
			GetSerializer().AdvanceToNonSpace();
			// Type and subtype are recognised only by a leading double quote. The subtype check
			// looks at the byte left after the type branch, so a lone quoted string after the path
			// is always taken as the type. When no type is present, neither branch runs.
			if (GetSerializer().GetCurrentByte() == '\"')
			{
				outputElement.SetOutputType(GetSerializer().ReadTrimmedQuotedString());
				AddMetaItem(outputElement, definition.GetItem(1), outputElement.GetOutputType());
				GetSerializer().AdvanceToNonSpace();
			}

			// Output Subtype
			if (GetSerializer().GetCurrentByte() == '\"')
			{
				outputElement.SetOutputSubType(GetSerializer().ReadTrimmedQuotedString());
				AddMetaItem(outputElement, definition.GetItem(2), outputElement.GetOutputSubType());
				GetSerializer().AdvanceToNonSpace();
			}

			// Check braces
			if (GetSerializer().GetCurrentByte() != '{')
			{
				throw GetSerializer().CreateError("Expected {");
			}
			GetSerializer().ReadPast((byte) '{');
			if (GetSerializer().GetCurrentByte() != '}')
			{
				throw GetSerializer().CreateError("Expected }");
			}
			GetSerializer().ReadPast((byte) '}');
			return Wrap(outputElement);
		}
	}
}
