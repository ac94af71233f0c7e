/*
 * Static factory for IStream instances backed by FileStream. CreateStream creates or truncates a
 * file for exclusive writing, and OpenStream opens an existing file read-only while allowing other
 * readers. FileStreamImplementation forwards each IStream call directly to its FileStream.
 */
using System.IO;

namespace com.daldarix.bipplatform
{
    public class StreamProvider
    {
        #region Public Methods

        public static IStream CreateStream(string filename)
        {
            // FileMode.Create overwrites an existing file, and FileShare.None blocks other opens
            // until Close.
            return new FileStreamImplementation(filename, FileMode.Create, FileAccess.Write, FileShare.None);
        }

        public static IStream OpenStream(string filename)
        {
            return new FileStreamImplementation(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public static IFileLoader CreateRootedFileLoader(string pathroot)
        {
            return new StandardFileLoader(pathroot);
        }


        #endregion
    }

    class FileStreamImplementation : IStream
    {
        #region Public Constructors

        public FileStreamImplementation(string filename, FileMode mode, FileAccess access, FileShare share)
        {
            stream = new FileStream(filename, mode, access, share);
        }
        #endregion

        #region Public Methods

        public void Write(byte[] buffer, int start, int count)
        {
            stream.Write(buffer, start, count);
        }

        public void Close()
        {
            stream.Close();
            // After Close the field is null, so any later call, including a second Close, throws
            // NullReferenceException.
            stream = null;
        }

        public long GetLength()
        {
            return stream.Length;
        }

        public int Read(byte[] data, int i, int length)
        {
            return stream.Read(data, i, length);
        }

        public void Seek(long offset)
        {
            // Offsets always count from the start of the file.
            stream.Seek(offset, SeekOrigin.Begin);
        }

        #endregion

        #region Private/Protected Fields

        private FileStream stream;

        #endregion
    }
}
