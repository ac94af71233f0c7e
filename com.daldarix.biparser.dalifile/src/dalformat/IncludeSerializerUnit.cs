/*
 * Handles include entries. Parse skips whitespace, reads one quoted string and builds an
 * IncludeElement from it. Write prints a quoted path taken from the element's options rather than
 * from that string. Because CreateIncludeElement is public, an include element can also be built
 * from a path string without parsing text.
 */
using System;
using com.daldarix.bipdef;
using com.daldarix.bipplatform;
using com.daldarix.biparser.dalifile.dalelements;


//-----------------------------------------------------------------------------
///
/// IncludeSerializerUnit.cs
//-----------------------------------------------------------------------------

namespace com.daldarix.biparser.dalifile.dalformat
{
    public class IncludeSerializerUnit : ItemSerializerUnit
    {
        public IncludeSerializerUnit(DaliSerializer daliSerializer, Definition definition)
            : base(daliSerializer, definition)
        {
        }

        //-------------------------------------------------------------------------
        // Parse() - returns a TypedValue
        //-------------------------------------------------------------------------
        public override TypedValue Parse(Element parent)
        {
            GetSerializer().AdvanceToNonSpace();
            String s = GetSerializer().ReadQuotedString();
            return CreateIncludeElement(parent, s);
        }

        public TypedValue CreateIncludeElement(Element parent, string s)
        {
            var e = new IncludeElement(definition, parent, s);
            return Wrap(e);
        }
        //-------------------------------------------------------------------------
        // Serialize an element.  
        //-------------------------------------------------------------------------
        public override void Write(BipStreamWriter writer, OptionValue ov)
        {
            IncludeElement e = (IncludeElement)ov.GetValue();

            // Only the first option is written, as its path in double quotes followed by a line
            // end. The break stops the loop after that, and an element with no options writes
            // nothing.
            foreach (OptionValue ovv in e.GetOptions())
            {
                // The option value is expected to be a PathItem; any other kind makes this cast
                // throw.
                PathItem p = (PathItem)ovv.GetValue();
                writer.WriteLine("\"{0}\"", p.GetPath());
                break;
            }
        }
    }
}
