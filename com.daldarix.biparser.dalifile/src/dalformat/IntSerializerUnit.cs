/*
 * Parses integer values by passing the serializer's ReadInt result to Wrap. It overrides no Write,
 * so output is left to the base unit.
 */
using System;
using com.daldarix.bipdef;
using com.daldarix.bipplatform;
using com.daldarix.biparser.dalifile.dalelements;


//-----------------------------------------------------------------------------
///
/// IntSerializerUnit.cs
//-----------------------------------------------------------------------------

namespace com.daldarix.biparser.dalifile.dalformat
{
    class IntSerializerUnit : ItemSerializerUnit
    {
        public IntSerializerUnit(DaliSerializer daliSerializer, Definition definition)
            : base(daliSerializer, definition)
        {
        }

        public override TypedValue Parse(Element parent)
        {
            // Unlike the binary and include units, no AdvanceToNonSpace call is made before
            // reading.
            return Wrap(
                    GetSerializer().ReadInt()
                    );
        }
    }
}
