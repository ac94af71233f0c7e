using Daldarix.Common.Interfaces.Asset;
using System.IO;

namespace Daldarix.Common.Asset.Streams
{
    /// <summary>
    /// Provides a FileStream on demand.
    /// </summary>
    public class FileStreamProvider : IStreamProvider
    {
        #region Fields

        /// <summary>
        /// File name to open a stream to.
        /// </summary>
        private readonly string filename;
        
        /// <summary>
        /// File system mode for opening the file.
        /// </summary>
        private readonly FileMode fileMode;

        /// <summary>
        /// File system access for file stream.
        /// </summary>
        private readonly FileAccess fileAccess;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filename">File name to open a stream to.</param>
        /// <param name="fileMode">File system mode for opening the file.</param>
        /// <param name="fileAccess">File system access for file stream.</param>
        public FileStreamProvider(string filename, FileMode fileMode, FileAccess fileAccess)
        {
            // Nothing is validated or opened here. A missing file or denied access surfaces only
            // when OpenStream runs.
            this.filename = filename;
            this.fileMode = fileMode;
            this.fileAccess = fileAccess;
        }

        #endregion

        #region IStreamProvider Methods

        /// <summary>
        /// Opens a stream and returns it.
        /// </summary>
        /// <returns>An open Stream.</returns>
        /// <see cref="IStreamProvider.OpenStream"/>
        public Stream OpenStream()
        {
            // Every call opens a new stream, which the caller owns and disposes. With
            // FileMode.Open a missing file throws FileNotFoundException.
            return File.Open(filename, fileMode, fileAccess);
        }

        #endregion
    }
}
