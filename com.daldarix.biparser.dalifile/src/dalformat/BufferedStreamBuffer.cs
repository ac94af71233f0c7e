/*
 * Holds one chunk of bytes from a BufferedStream, together with the absolute stream position of
 * its first byte. Chunks form a singly linked list: passing the preceding chunk to the constructor
 * links that chunk forward to the new one. Callers check Contains, read with GetAbsolute or
 * ReadAt, and follow GetNext to continue into later chunks.
 */
using System.IO;
using com.daldarix.biparser.dalifile.dalelements;
using com.daldarix.bipplatform;

namespace com.daldarix.biparser.dalifile.dalformat {
    public class BufferedStreamBuffer {

        //---------------------------------------------
        private readonly BufferedStream stream;

        /// <summary>
        /// Absolute offset of data[0]; the chunk covers startposition up to, but not including,
        /// startposition + data.Length.
        /// </summary>
        private readonly long startposition;
        private readonly byte[] data;

        private BufferedStreamBuffer nextBuffer;

        //---------------------------------------------
        public BufferedStreamBuffer(BufferedStream stream, long startposition, byte[] data) {
            this.stream = stream;
            this.startposition = startposition;
            this.data = data;
        }

        //---------------------------------------------
        public BufferedStreamBuffer(BufferedStream bufferedStream, long startposition, byte[] data, BufferedStreamBuffer previous) : this(bufferedStream, startposition, data) {
            if (previous != null) {
                previous.SetNext(this);
            }
        }

        //---------------------------------------------
        private void SetNext(BufferedStreamBuffer buffer) {
            this.nextBuffer = buffer;
        }

        //---------------------------------------------
        public int GetAbsolute(long position) {
            // Callers must check Contains first, because a position outside the chunk gives an
            // index that throws on the array access.
            var pos = MiscUtils.LongToInt(position - this.startposition);
            var unsigned = data[pos];
            // Yields the byte as a value from 0 to 255.
            return unsigned & 0xff;
        }

        //---------------------------------------------
        public bool Contains(long absolute) {
            return absolute >= this.startposition && absolute < this.startposition + data.Length;
        }

        //---------------------------------------------
        public BufferedStreamBuffer GetNext() {
            return this.nextBuffer;
        }

        //---------------------------------------------
        // returns num of bytes transferred, 0 at end
        public int ReadAt(byte[] dest, long absoluteposition, int offsetindata, int left) {
            // Copies from the requested position to the chunk end, limited by left. E.g. a
            // 100-byte chunk starting at 1000, read at 1090 with left 30, transfers 10 bytes, and
            // the caller continues with the next chunk.
            int effpos = MiscUtils.LongToInt(absoluteposition - this.startposition);
            int dataLength = this.data.Length;
            int remainingInChunk = dataLength - effpos;
            int transfer = MiscUtils.Min(left, remainingInChunk);
            MiscUtils.CopyData(this.data, effpos, dest, offsetindata, transfer);
            return transfer;
        }

        //---------------------------------------------
        public long GetStartPosition() {
            return this.startposition;

        }

    }
}
