/*
 * Wraps a slice of an existing byte array, given by a start offset and a count, as binary data.
 * The slice can be copied out, measured, written to a new stream created for a path, or written
 * through a BipStreamWriter. The constructor keeps a reference to the source array and does not
 * copy it, so later changes to that array show through.
 */
using System;
using com.daldarix.bipplatform;

namespace com.daldarix.biparser.dalifile.dalelements {
    public class Binary : BinaryBase {
        /// <summary>
        /// Source array; only the range from start to start + cnt - 1 belongs to this object.
        /// </summary>
        private readonly byte[] buffer;
        private readonly int cnt;
        private readonly int start;

        //---------------------------------------------
        public Binary(byte[] buffer, int start, int count) {
            this.buffer = buffer;
            this.start = start;
            this.cnt = count;
        }

        //---------------------------------------------
        public override void WriteBuffer(string fp) {
            // Any failure while creating, writing or closing the stream is rethrown as an
            // application error that carries the original exception.
            try {
                var writer = StreamProvider.CreateStream(fp);
                try {
                    writer.Write(this.buffer, this.start, this.cnt);
                } finally {
                    // Closing in finally releases the stream even when Write throws.
                    writer.Close();
                }
            } catch (Exception ioe) {
                throw ErrorUtils.CreateAppError("Error writing binary buffer", ioe);
            }
        }

        //---------------------------------------------
        public override byte[] GetBuffer() {
            // Returns a fresh array, so callers can change it without touching the source; e.g.
            // start 10 and count 4 copy source[10..13] into ret[0..3].
            var ret = new byte[this.cnt];
            Array.Copy(this.buffer, this.start, ret, 0, this.cnt);
            return ret;
        }

        //---------------------------------------------
        public override int GetBufferSize() {
            return this.cnt;
        }

        //---------------------------------------------
        public override string ToString() {
            return StringUtils.Format("Binary Data {0} bytes, filename '{1}'", this.cnt, this.GetGivenFilename());
        }

        //---------------------------------------------
        public override void WriteBuffer(BipStreamWriter writer) {
            writer.WriteBinary(this.buffer, this.start, this.cnt);
        }
    }
}
