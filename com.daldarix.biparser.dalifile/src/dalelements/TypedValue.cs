/*
 * Pairs a parsed value with the definition that describes its type. Both are fixed at
 * construction, and serializer units produce instances through Wrap.
 */
namespace com.daldarix.biparser.dalifile.dalelements {
	public class TypedValue {
		readonly bipdef.Definition definition;
		readonly object val;
		//===================================================
		public TypedValue(bipdef.Definition definition, object value) {
			this.definition = definition;
			val = value;
		}

		//======================================================
		public bipdef.Definition GetDefinition() {
			return definition;
		}

		//===================================================
		public object GetValue() {
			return val;
		}
	}
}
