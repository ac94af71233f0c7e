/*
 * A minimal byte stream offering absolute seeking, reading, writing, length and close, without
 * exposing platform stream types.
 */
namespace com.daldarix.bipplatform
{
    public interface IStream
    {
        void Write(byte[] buffer, int start, int count);

        void Close();

        long GetLength();

        int Read(byte[] data, int i, int length);

        void Seek(long offset);
    }
}
