using System;

namespace Daldarix.Common.Asset.IO
{
    /// <summary>
    /// File name and path wrapper.
    /// </summary>
    public class FilePathWrapper : IPathWrapper
    {
        /// <summary>
        /// Path can be replaced after construction. Null is accepted and ToString then returns it.
        /// </summary>
        private string path = string.Empty;
        public string Path 
        {
            get { return path; }
            set { path = value; }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path">path to set</param>
        public FilePathWrapper(string path)
        {
            this.path = path;
        }
        /// <summary>
        /// Returns a string representing the path
        /// </summary>
        /// <returns>a string representing the path</returns>
        public override string ToString()
        {
            return path;
        }

        /// <summary>
        /// Returns a Uri representing the path
        /// </summary>
        /// <returns>a Uri representing the path</returns>
        public Uri ToUri()
        {
            // The path must be absolute: a relative one such as "a\b.xml" makes Uri throw
            // UriFormatException.
            return new Uri(path);
        }
    }
}
