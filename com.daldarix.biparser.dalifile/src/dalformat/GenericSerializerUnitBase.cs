/*
 * Gives an item serializer unit its definition's name bytes and the writing side of the block
 * format. Init has to run before parsing, because it binds each definition item to the unit
 * registered for that item's kind. Write picks a layout from the definition. The element layout
 * writes bare item names; the option layout writes quoted names followed by commas. Both put meta
 * options first as quoted strings, before the brace.
 */
namespace com.daldarix.biparser.dalifile.dalformat {
	public class GenericSerializerUnitBase:ItemSerializerUnit {
		protected readonly byte[] nameBytes;
		bool isElement;

		//========================================================================
		public GenericSerializerUnitBase(DaliSerializer daliSerializer, bipdef.Definition definition)
			: base( daliSerializer, definition) {
			this.nameBytes = bipplatform.StringUtils.EncodeAsciiToBytes(definition.GetName());
		}

		//========================================================================
		public byte[] GetNameBytes() {
			return nameBytes;
		}

		//========================================================================
		public void SetIsElement(bool value) {
			isElement = value;
		}

		//========================================================================
		public bool GetIsElement() {
			return isElement;
		}

		//========================================================================
		public void Init() {
			foreach (bipdef.Item item in definition.GetItems()) {
				item.SetSerializerUnit( GetSerializer().GetParser(item.GetKind()));
			}
		}

		//========================================================================
		public override void Write(bipplatform.BipStreamWriter writer, dalelements.OptionValue ov) {
			// The layout is chosen by the definition's own flag, not by the field set through
			// SetIsElement.
			if (GetDefinition().GetIsElement())
				WriteElementFormat(writer, ov);
			else
				WriteOptionFormat(writer, ov);
		}

		//========================================================================
		void WriteElementFormat(bipplatform.BipStreamWriter writer, dalelements.OptionValue ov) {
			var element = (dalelements.Element) ov.GetValue();

			// A procedural element is written with " ! " in front, matching the '!' the parser
			// reads.
			if (element.GetIsProcedural()) {
				writer.Write(" ! ");

			}
			// Meta options are written first as quoted strings. The list is then walked a second
			// time for the body, indented four more spaces.
			foreach (dalelements.OptionValue opt in element.GetOptions()) {
				if (opt.GetItem().GetIsMeta()) {
					writer.Write("\"{0}\" ", opt.GetValueAsTrimmedString());
				}
			}
			writer.WriteLine("{");
			writer.SetIndent( writer.GetIndent() + 4);
			foreach (dalelements.OptionValue opt in element.GetOptions()) {
				if (!opt.GetItem().GetIsMeta()) {
					writer.Write( "{0} ", opt.GetItem().GetName());
					// Each option's unit is looked up by the name of its value's definition.
					var unit = GetSerializer().GetParser( opt.GetDefinition().GetName());
					unit.Write(writer, opt);
					writer.WriteLine();
				}
			}
			writer.SetIndent( writer.GetIndent() - 4);
			writer.WriteLine("}");
		}

		//========================================================================
		void WriteOptionFormat(bipplatform.BipStreamWriter writer, dalelements.OptionValue ov) {
			var element = (dalelements.Element) ov.GetValue();

			if (element.GetIsProcedural()) {
				writer.Write(" ! ");
			}
			// The option layout always writes the element id in quotes before the meta options.
			writer.Write(" \"{0}\" ", element.GetId());
			foreach (dalelements.OptionValue opt in element.GetOptions()) {
				if (opt.GetItem().GetIsMeta()) {
					writer.Write("\"{0}\" ", opt.GetValueAsTrimmedString());
				}
			}
			writer.WriteLine("{");
			writer.SetIndent( writer.GetIndent() + 4);
			foreach (dalelements.OptionValue opt in element.GetOptions()) {
				// Include values keep the bare item name and get no trailing comma.
				if (opt.GetValue() is dalelements.IncludeElement) {
					writer.Write("{0} ", opt.GetItem().GetName());
					var unit = GetSerializer().GetParser( opt.GetDefinition().GetName());
					unit.Write(writer, opt);
				}
				else if (!opt.GetItem().GetIsMeta()) {
					writer.Write("\"{0}\" ", opt.GetItem().GetName());
					var unit = GetSerializer().GetParser(opt.GetDefinition().GetName());
					unit.Write(writer, opt);
					writer.WriteLine( ", ");
				}
			}
			writer.SetIndent( writer.GetIndent() - 4);
			writer.WriteLine("}");
		}

		//========================================================================
		public void WriteValue(bipplatform.BipStreamWriter writer, dalelements.OptionValue value) {
			// Writes one option in the layout of this unit's definition, using the same two forms
			// as the block bodies.
			if (GetDefinition().GetIsElement()) {
				writer.Write("{0} ", value.GetItem().GetName());
				var unit = GetSerializer().GetParser( value.GetDefinition().GetName());
				unit.Write(writer, value);
				writer.WriteLine();
			}
			else {
				writer.Write("\"{0}\" ", value.GetItem().GetName());
				var unit = GetSerializer().GetParser( value.GetDefinition().GetName());
				unit.Write(writer, value);
				writer.WriteLine( ", ");
			}
		}
	}
}
