/*
 * Declares the element type built from a definition alone, with no parent element.
 */
using com.daldarix.bipdef;

namespace com.daldarix.biparser.dalifile.dalelements {
    public class RootElement : Element {

        //---------------------------------------------
        public RootElement(Definition definition) : base(definition) {
        }
    }
}
