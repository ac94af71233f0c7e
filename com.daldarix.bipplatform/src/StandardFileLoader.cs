/*
 * Resolves file references against a root directory that is fixed at construction, then either
 * reads the whole file into memory or opens a read-only IStream through StreamProvider. Both
 * operations share GetFullyQualifiedPath, which tries the reference as given before falling back
 * to lookup relative to the root. The constructor accepts either a directory or a path whose
 * parent directory exists, such as a file path, in which case the parent becomes the root.
 */
using System.IO;

namespace com.daldarix.bipplatform
{
    public class StandardFileLoader : IFileLoader
    {
        private readonly string root;
        public StandardFileLoader(string root)
        {
            bool exists = Directory.Exists(root);
            if(!exists)
            {
                // For example, "data/main.bip" is not a directory, so the root becomes "data"; if
                // that also does not exist, DirectoryNotFoundException is thrown.
                root = Path.GetDirectoryName(root);
                exists = Directory.Exists(root);
                if (!exists)
                    throw new DirectoryNotFoundException(root);
            }

            this.root = root;
        }

        /// <summary>
        /// Load the file specified in the file reference into memory.
        /// </summary>
        /// <remarks>
        /// If the file reference names an existing file it is used as is; otherwise
        /// a relative reference is combined with the root path given when this
        /// object was created.
        /// Two different references may be qualified to the same file on disk.
        /// </remarks>
        /// <param name="filereference">tag that was used to reference the data</param>
        /// <returns>the data that the reference tag refers to</returns>
        public byte[] LoadFile(string filereference)
        {
            string path = GetFullyQualifiedPath(filereference);

            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] data = new byte[stream.Length];
                // A single Read call is trusted to fill the buffer; a short read throws
                // ApplicationException rather than reading again.
                int i = stream.Read(data, 0, data.Length);
                if (i != data.Length)
                {
                    throw new System.ApplicationException("Could not load entire file.");
                }
                return data;
            }
        }

        private string GetFullyQualifiedPath(string filereference)
        {
            string path;
            // File.Exists resolves relative references against the process's current directory, so
            // a file found there wins over a same-named file under the root.
            if(File.Exists(filereference))
            {
                path = filereference;
            }
            else if(!Path.IsPathRooted(filereference))
            {
                // Only non-rooted references are combined with the root; a rooted reference that
                // does not exist throws at the else branch.
                string ret = Path.Combine(root, filereference);
                if (!File.Exists(ret))
                    throw new FileNotFoundException(filereference);
                path = ret;
            }
            else
            {
                throw new FileNotFoundException(filereference);
            }

            return path;
        }

        /// <summary>
        /// Open a stream to a file
        /// </summary>
        /// <param name="filereference">the reference to the file</param>
        /// <returns>an open stream</returns>
        public IStream OpenFile(string filereference)
        {

            string path = GetFullyQualifiedPath(filereference);

            // The returned stream holds the file open for reading until the caller calls Close.
            return StreamProvider.OpenStream(path);
        }
    }
}
