using System;

namespace Daldarix.Common.Asset.IO
{
    /// <summary>
    /// Wraps a path to a resource in a version controlled system.
    /// </summary>
    public class VersionedPathWrapper
    {
        #region Fields

        /// <summary>
        /// Path to a resource in a version controlled system.
        /// </summary>
        /// <value>Path to a resource in a version controlled system.</value>
        private string path;
        
        /// <summary>
        /// Version of the path resource.
        /// </summary>
        /// <value>Version of the path resource.</value>
        private string version;
        
        #endregion
        
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path">Path to a resource in a version controlled system.</param>
        /// <param name="version">Version of the path resource.</param>
        public VersionedPathWrapper(string path, string version)
        {
            // The version is kept as an opaque string and never parsed, unlike the float versions
            // the versioning manager compares.
            this.path = path;
            this.version = version;
        }

        #endregion
    }
}
