/*
 * Defines a byte source that is read one byte at a time. Markers save a position, so that callers
 * can later fetch the bytes read since it, seek back, or cut out binary data.
 */
using com.daldarix.biparser.dalifile.dalelements;

namespace com.daldarix.biparser.dalifile.dalformat {
    public interface IBuffer {

        //---------------------------------------------
        long GetLength();
        int GetCurrentByte();
        bool GetEOF();
        int ReadByte();
        int PeekNextByte();

        //---------------------------------------------
        IMarker GetMarker();
        byte[] GetDataToCurrent(IMarker marker);
        void Seek(IMarker mark, int length);
        BinaryBase GetBinary(IMarker marker, int length);
    }
}
