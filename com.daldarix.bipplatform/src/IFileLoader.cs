/*
 * Abstracts how a file reference becomes content: either all of its bytes loaded at once, or an
 * IStream opened for incremental reading that the caller closes.
 */
namespace com.daldarix.bipplatform
{
    public interface IFileLoader
    {
        /// <summary>
        /// Loads the specified file reference
        /// </summary>
        /// <param name="filereference">the file reference to load</param>
        /// <returns>the data associated with the file reference</returns>
        byte[] LoadFile(string filereference);

        /// <summary>
        /// Opens the file specified by the file reference
        /// </summary>
        /// <param name="filereference">the file reference to open</param>
        /// <returns>an open stream</returns>
        IStream OpenFile(string filereference);
    }
}
