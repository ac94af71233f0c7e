/*
 * Holds one named option of an element: the containing element, the definition item it matched,
 * the definition of the value's type, and the value itself. The name and value go through private
 * setters during construction. Afterwards only ChangeValue, which is internal to the assembly, can
 * replace the value; no other member reassigns any field.
 */
namespace com.daldarix.biparser.dalifile.dalelements {
	public class OptionValue {
		Element container;
		bipdef.Item item;
		readonly bipdef.Definition definition;
		string name;
		object val;

		//=====================================================
		public OptionValue(Element container, string name, bipdef.Item item, bipdef.Definition definition, object value) {
			this.container = container;
			this.item = item;
			this.definition = definition;
			SetName(name);
			SetValue(value);
		}

		//=====================================================
		public bipdef.Item GetItem() {
			return item;
		}

		//=====================================================
		void SetName(string value) {
			name = value;
		}

		//=====================================================
		public string GetName() {
			return name;
		}

		//=====================================================
		public string GetNameWithoutQuotes() {
			// Trims double-quote characters from the name with the platform helper, so a quoted
			// name read from input comes back bare.
			return bipplatform.StringUtils.Trim(name, "\"");
		}

		//=====================================================
		void SetValue(object value) {
			val = value;
		}

		//=====================================================
		public object GetValue() {
			return val;
		}

		//=====================================================
		public Element GetContainer() {
			return container;
		}

		//=====================================================
		public bipdef.Definition GetDefinition() {
			return definition;
		}

		//======================================================
		internal void ChangeValue(object what) {
			SetValue(what);
		}

		//======================================================
		public string GetValueAsTrimmedString() {
			// only works for shallow types like strings...
			string valueText = this.val.ToString();
			return bipplatform.StringUtils.Trim(valueText, "\"");
		}
	}
}
