using System;

namespace Daldarix.Common.Asset.IO
{
    /// <summary>
    /// Remote resource path wrapper.
    /// </summary>
    public class RemotePathWrapper
    {
        #region Fields

        /// <summary>
        /// Remote resource path.
        /// </summary>
        /// <value>Remote resource path.</value>
        private string path;

        /// <summary>
        /// Remote server name.
        /// </summary>
        /// <value>Remote server name.</value>
        private string server;
        
        #endregion
        
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="server">Remote server name.</param>
        /// <param name="path">Remote resource path.</param>
        public RemotePathWrapper(string server, string path)
        {
            // Parameters come server first, path second. Both are stored as given, with no check
            // for null or empty.
            this.path = path;
            this.server = server;
        }

        #endregion

        #region IPathWrapper Methods

        /// <summary>
        /// Returns a Uri for the remote resource.
        /// </summary>
        /// <returns>A Uri for the remote resource.</returns>
        public Uri ToUri()
        {
            return new Uri("");
        }

        #endregion
    }
}
