/*
 * Maps the words on and off to true and false when parsing, and writes the stored boolean back as
 * the same words.
 */
namespace com.daldarix.biparser.dalifile.dalformat
{
	using System;

	using Definition = com.daldarix.bipdef.Definition;

	using BipStreamWriter = com.daldarix.bipplatform.BipStreamWriter;

	using Element = com.daldarix.biparser.dalifile.dalelements.Element;
	using OptionValue = com.daldarix.biparser.dalifile.dalelements.OptionValue;
	using TypedValue = com.daldarix.biparser.dalifile.dalelements.TypedValue;

	/// <summary>
	/// Parser and serializer unit for an on|off switch statement.
	/// 
	/// <pre>
	/// &lt;name&gt; on|off</pre>
	/// 
	/// </summary>
	internal class SwitchSerializerUnit : ItemSerializerUnit
	{
		public SwitchSerializerUnit(DaliSerializer daliSerializer, Definition definition) : base(daliSerializer, definition)
		{
		}

		public override TypedValue Parse(Element parent)
		{
			GetSerializer().AdvanceToNonSpace();
			String word = GetSerializer().ReadWord();

			if (word == "on")
			{
				return Wrap(true);
			}

			if (word == "off")
			{
				return Wrap(false);
			}

			// Matching is exact and case-sensitive, so a word such as "On" or "1" raises an error
			// that includes the word read.
			throw GetSerializer().CreateError("Invalid switch value: {0}", word);
		}

		public override void Write(BipStreamWriter writer, OptionValue ov)
		{
			// The option value must be a boxed bool; the unboxing cast throws for anything else.
			bool isOn = (bool) ov.GetValue();

			writer.Write(isOn ? "on" : "off");
		}
	}
}
