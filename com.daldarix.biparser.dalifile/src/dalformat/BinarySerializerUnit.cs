/*
 * Reads and writes binary blobs in a bracketed text form. Parse skips whitespace, requires an
 * opening square bracket, consumes it and hands the rest to the serializer's binary reader. Write
 * emits the blob's buffer between "[  " and " ]".
 */
using com.daldarix.bipdef;
using com.daldarix.bipplatform;
using com.daldarix.biparser.dalifile.dalelements;


//-----------------------------------------------------------------------------
///
/// BinarySerializerUnit.cs
//-----------------------------------------------------------------------------


namespace com.daldarix.biparser.dalifile.dalformat
{
    class BinarySerializerUnit : ItemSerializerUnit
    {
        public BinarySerializerUnit(DaliSerializer daliSerializer, Definition definition)
            : base(daliSerializer, definition)
        {
        }

        //-------------------------------------------------------------------------
        // Parse() - returns a TypedValue
        //-------------------------------------------------------------------------
        public override TypedValue Parse(Element parent)
        {
            // Leading whitespace is skipped first, so a blob may follow spaces or line breaks; any
            // other leading byte fails the bracket check below.
            GetSerializer().AdvanceToNonSpace();

            // At this point, we need a left square bracket
            if ('[' != GetSerializer().GetCurrentByte())
                throw GetSerializer().CreateError("Expecting left square bracket in binary blob");


            // The bracket is consumed here, so ReadBinary starts on the blob content itself.
            GetSerializer().ReadPast((byte)'[');

            var bb = (BinaryBase)GetSerializer().ReadBinary();
            // Setting the parent before wrapping links the blob to the element being parsed.
            bb.SetParent(parent);

            return Wrap(bb);

        }



        //-------------------------------------------------------------------------
        // Serialize an element.
        //-------------------------------------------------------------------------
        public override void Write(BipStreamWriter writer, OptionValue ov)
        {
            // The cast throws InvalidCastException if the option holds anything other than a
            // BinaryBase.
            var bb = (BinaryBase)ov.GetValue();

            writer.Write("[  ");

            bb.WriteBuffer(writer);

            writer.Write(" ]");
        }

    }
}
