/*
 * Builds an element whose first definition item holds an include path. The text is stored as a
 * typed path value of kind Include.
 */
using com.daldarix.bipdef;

namespace com.daldarix.biparser.dalifile.dalelements {
    public class IncludeElement : Element {

        //---------------------------------------------
        public IncludeElement(Definition definition, Element parent, string s)
            : base(definition, parent) {

            // assume it's a string, for now...
            var item = definition.GetItem(0);
            AddOption(item.GetName(), item, new TypedValue(item.GetDefinition(), new PathItem(s, PathItemKind.Include)));
        }
    }
}
