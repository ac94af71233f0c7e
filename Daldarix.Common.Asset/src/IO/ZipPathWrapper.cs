namespace Daldarix.Common.Asset.IO
{
    /// <summary>
    /// Path to a resource in a zip file.
    /// </summary>
    public class ZipPathWrapper
    {
        #region Fields
        /// <summary>
        /// Path to the zip file containing the resource.
        /// </summary>
        /// <value>Path to the zip file containing the resource.</value>
        private string zipPath;
        
        /// <summary>
        /// Path to the resource within the zip.
        /// </summary>
        /// <value>Path to the resource within the zip.</value>
        private string internalPath;
        #endregion
        
        
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="zipPath">Path to the zip file containing the resource.</param>
        /// <param name="internalPath">Path to the resource within the zip.</param>
        public ZipPathWrapper(string zipPath, string internalPath)
        {
            // Both paths are stored as given. Null or empty values are not rejected, and nothing
            // checks that the zip file exists.
            this.zipPath = zipPath;
            this.internalPath = internalPath;
        }

        #endregion
    }
}
