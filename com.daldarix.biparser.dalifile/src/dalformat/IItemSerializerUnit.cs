/*
 * Defines a serializer for one definition. It parses a typed value for a parent element,
 * optionally with an id, and writes an option value back through a BipStreamWriter. It also
 * exposes its owning serializer and its definition.
 */
using com.daldarix.bipdef;
using com.daldarix.biparser.dalifile.dalelements;
using com.daldarix.bipplatform;

namespace com.daldarix.biparser.dalifile.dalformat {
    public interface IItemSerializerUnit {

        //---------------------------------------------
        DaliSerializer GetSerializer();

        //---------------------------------------------
        Definition GetDefinition();

        //---------------------------------------------
        TypedValue Parse(Element parent);

        //---------------------------------------------
        TypedValue ParseWithId(string id, Element parent);

        //---------------------------------------------
        void Write(BipStreamWriter writer, OptionValue ov);
    }
}
