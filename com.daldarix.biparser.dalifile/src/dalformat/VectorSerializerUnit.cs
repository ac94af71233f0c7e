/*
 * Reads and writes a fixed-length vector of floats for one definition, with three components when
 * no length is given. Parsing pulls the floats from the owning serializer one after another.
 * Writing emits each component preceded by a space.
 */
using com.daldarix.bipdef;
using com.daldarix.biparser.dalifile.dalelements;
using com.daldarix.bipplatform;

namespace com.daldarix.biparser.dalifile.dalformat {
    internal class VectorSerializerUnit : ItemSerializerUnit {

        //---------------------------------------------
        private readonly string kind;
        private readonly int vectorLength;

        //---------------------------------------------
        public VectorSerializerUnit(DaliSerializer daliSerializer, Definition definition)
            : base(daliSerializer, definition) {
            this.kind = definition.GetName();
            this.vectorLength = 3;
        }

        //---------------------------------------------
        public VectorSerializerUnit(DaliSerializer daliSerializer, Definition definition, int vectorLength)
            : base(daliSerializer, definition) {
            this.kind = definition.GetName();
            this.vectorLength = vectorLength;
        }

        //---------------------------------------------
        public override TypedValue Parse(Element parent) {
            // A new array of vectorLength floats is filled by one ReadFloat per component, in
            // order; e.g. a length of 4 makes four reads.
            var ret = new Vector();
            ret.V = new float[vectorLength];
            for (int i = 0; i < vectorLength; i++) {
                ret.V[i] = this.GetSerializer().ReadFloat();
            }
            return Wrap(ret);
        }

        //---------------------------------------------
        public override void Write(BipStreamWriter writer, OptionValue ov) {
            var vect = (Vector)ov.GetValue();
            // The loop uses the stored vector's own array length, not vectorLength, so a value of
            // another length is still written in full.
            for (int i = 0; i < vect.V.Length; i++) {
                writer.Write(" {0}", vect.V[i]);
            }
        }

    }
}
