/*
 * Keeps a stack of input buffers, so that reading can switch into a nested source such as an
 * opened file or stream and later fall back to the enclosing one. Every read, peek, marker, binary
 * and seek call goes to the buffer on top of the stack. CheckBuffer pops the top buffer once it
 * reaches end of data, but it keeps the last one. Callers therefore call it between reads to drop
 * finished sources. Files are opened through the loader passed to the constructor.
 */
using System.Collections.Generic;
using com.daldarix.biparser.dalifile.dalelements;
using com.daldarix.bipplatform;

namespace com.daldarix.biparser.dalifile.dalformat {
    public class HierarchicalBufferSet {

        //---------------------------------------------
        private readonly IFileLoader loader;
        /// <summary>
        /// The top of the stack is the active buffer; Stack.Peek throws on an empty stack, so every
        /// accessor needs at least one PushBuffer first.
        /// </summary>
        private readonly Stack<IBuffer> buffers = new Stack<IBuffer>();

        //---------------------------------------------
        public HierarchicalBufferSet() {
            // With no loader, only the buffer and stream overloads of PushBuffer can be used; the
            // string overload needs a loader.
            this.loader = null;
        }

        //---------------------------------------------
        public HierarchicalBufferSet(IFileLoader loader) {
            this.loader = loader;
        }

        //---------------------------------------------
        private IBuffer GetCurrentBuffer() {
            return this.buffers.Peek();
        }

        //---------------------------------------------
        // returns byte at current position, but doesn't remove it.
        public int PeekNextByte() {
            var buffer = this.GetCurrentBuffer();
            return buffer.PeekNextByte();
        }

        //---------------------------------------------
        public int GetCurrentByte() {
            var buffer = this.GetCurrentBuffer();
            return buffer.GetCurrentByte();
        }

        //---------------------------------------------
        public int ReadByte() {
            var buffer = this.GetCurrentBuffer();
            return buffer.ReadByte();
        }

        //---------------------------------------------
        public bool GetEOF() {
            var buffer = this.GetCurrentBuffer();
            return buffer.GetEOF();
        }

        //---------------------------------------------
        public string GetCurrentForError() {
            // so that we can produce an error message, read ahead past the position where we need to read
            int rewind = 0;
            // A marker is taken before reading ahead so that the bytes from it to the new position
            // can be captured as ASCII text. The marker is then handed back through Return, to
            // undo the read-ahead.
            IMarker marker = this.GetMarker();
            // Stops after 30 reads or at end of data, whichever comes first; e.g. with 10 bytes
            // left, exactly 10 are read.
            while (this.GetEOF() == false && rewind < 30) {
                this.ReadByte();
                rewind++;
            }
            byte[] datalastread = this.GetDataToCurrent(marker);
            string s = StringUtils.EncodeBytesToAscii(datalastread, 0, datalastread.Length);
            marker.Return();
            return s;
        }

        //---------------------------------------------
        public void PushBuffer(IBuffer buffer) {
            this.buffers.Push(buffer);
        }

        //---------------------------------------------
        public bool CheckBuffer() {
            var buffer = this.GetCurrentBuffer();
            // Count > 1 keeps the outermost buffer even at its end, so GetEOF still reports the
            // end of the last source.
            if (this.buffers.Count > 1 && buffer.GetEOF()) {
                // the file is a multiple buffer, and we're at the end of this buffer, pop it. 
                this.buffers.Pop();
                return true;
            } else {
                return false;
            }
        }

        //---------------------------------------------
        public void PushBuffer(IStream s) {
            // Wraps the raw stream in a BufferedStream, which supplies the marker and seek
            // operations of IBuffer.
            IBuffer streamer = new BufferedStream(s);
            this.PushBuffer(streamer);
        }

        //---------------------------------------------
        public void PushBuffer(string s) {
            // The opened file becomes the active buffer until CheckBuffer pops it at its end.
            var stream = this.loader.OpenFile(s);
            this.PushBuffer(stream);
        }

        //---------------------------------------------
        public BinaryBase GetBinary(IMarker sptr, int length) {
            var buffer = this.GetCurrentBuffer();
            return buffer.GetBinary(sptr, length);
        }

        //---------------------------------------------
        public IMarker GetMarker() {
            var buffer = this.GetCurrentBuffer();
            return buffer.GetMarker();
        }

        //---------------------------------------------
        public byte[] GetDataToCurrent(IMarker marker) {
            var buffer = this.GetCurrentBuffer();
            return buffer.GetDataToCurrent(marker);
        }

        //---------------------------------------------
        /// <summary>Go back in the stream, possibly to where a previous GetChars began.
        ///  Note that this may cause the buffer to move backwards to accomodate.
        /// </summary>
        public void Seek(IMarker mark, int length) {
            var buffer = this.GetCurrentBuffer();
            buffer.Seek(mark, length);
        }
    }
}
