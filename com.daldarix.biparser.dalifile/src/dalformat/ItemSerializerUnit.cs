/*
 * Base for units that parse and write one kind of item. It keeps the owning serializer and the
 * definition, and wraps parsed values with that definition. The defaults are: Parse returns null,
 * ParseWithId throws not-implemented, and Write writes the raw value.
 */
namespace com.daldarix.biparser.dalifile.dalformat {
	public abstract class ItemSerializerUnit:IItemSerializerUnit {

		/// <summary>
		/// These byte forms compare directly with the serializer's current byte.
		/// </summary>
		public const byte LeftBrace = (byte) '{';
		public const byte RightBrace = (byte) '}';

		readonly DaliSerializer serializer;
		protected com.daldarix.bipdef.Definition definition;

		//===========================================================
		protected ItemSerializerUnit(DaliSerializer daliSerializer, com.daldarix.bipdef.Definition definition) {
			serializer = daliSerializer;
			this.definition = definition;
		}

		//===========================================================
		public DaliSerializer GetSerializer() {
			return serializer;
		}

		//===========================================================
		public com.daldarix.bipdef.Definition GetDefinition() {
			return definition;
		}

		//===========================================================
		public virtual dalelements.TypedValue Parse(dalelements.Element parent) {
			return null;
		}

		//===========================================================
		public virtual dalelements.TypedValue ParseWithId(string id, dalelements.Element parent) {
			throw com.daldarix.bipplatform.ErrorUtils.CreateNotImpException("ItemSerializerUnit.ParseWithId");
		}

		//===========================================================
		public virtual void Write(bipplatform.BipStreamWriter writer, dalelements.OptionValue ov) {
			writer.Write(ov.GetValue());
		}

		//===========================================================
		protected dalelements.TypedValue Wrap(object what) {
			// The value is tagged with this unit's definition, which callers later read through
			// GetDefinition.
			return new dalelements.TypedValue(definition, what);
		}
	}
}
