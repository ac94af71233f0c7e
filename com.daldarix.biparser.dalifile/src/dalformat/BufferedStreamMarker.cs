/*
 * Records a saved read position in a BufferedStream, pairing the absolute offset with the chunk
 * that held it. Return and Discard only pass this marker to the owning stream, so what each one
 * does is decided there. All fields are readonly, so a marker never changes after it is created.
 */
using com.daldarix.bipplatform;

namespace com.daldarix.biparser.dalifile.dalformat {
    public class BufferedStreamMarker : IMarker {

        //---------------------------------------------
        private readonly BufferedStream stream;
        private readonly BufferedStreamBuffer buffer;
        private readonly long absolutePosition;

        //---------------------------------------------
        public BufferedStreamMarker(BufferedStream stream, BufferedStreamBuffer buffer, long absolutePosition) {
            this.stream = stream;
            this.buffer = buffer;
            this.absolutePosition = absolutePosition;
        }

        //---------------------------------------------
        public long GetAbsolutePosition() {
            return this.absolutePosition;
        }

        //---------------------------------------------
        public BufferedStreamBuffer GetBuffer() {
            return this.buffer;
        }

        //---------------------------------------------
        public void Return() {
            this.stream.ReturnTo(this);
        }

        //---------------------------------------------
        public void Discard() {
            this.stream.Discard(this);
        }

        //---------------------------------------------
        public string GetHumanReadableName() {
            // The name is built from the absolute position alone, e.g. "Position: 1234".
            return StringUtils.Format("Position: {0}", this.GetAbsolutePosition());
        }
    }
}
