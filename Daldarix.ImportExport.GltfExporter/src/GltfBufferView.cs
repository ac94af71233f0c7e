/*
 * Places one buffer view inside a buffer by byte offset, byte length, stride between elements and
 * target code. These are all 0 by default, with buffer id -1 until assigned.
 */
namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfBufferView
    {
        public int mBufferID { get; set; }
        public long mByteOffset { get; set; }
        public long mByteLenght { get; set; }
        public long mByteStride { get; set; }
        public int mTarget { get; set; }

        public GltfBufferView()
        {
            mBufferID = -1;
            mByteOffset = 0;
            mByteLenght = 0;
            mByteStride = 0;
            mTarget = 0;
        }
    }
}
