using System;

namespace Daldarix.Common.Asset.IO
{
    /// <summary>
    /// Uri navigation path wrapper.
    /// </summary>
    public class UriPathWrapper : IPathWrapper
    {
        #region Fields

        /// <summary>
        /// The navigation uri.
        /// </summary>
        /// <value>The navigation uri.</value>
        private Uri uri;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets navigation uri.
        /// </summary>
        public Uri Uri
        {
            get { return uri; }
            // Settable, so the wrapper may point elsewhere after construction. Null is accepted.
            set { uri = value; }
        }
        
        #endregion
        
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public UriPathWrapper() : this(new Uri("", UriKind.Relative)) 
        {}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uri">Uri for file system.</param>
        public UriPathWrapper(Uri uri)
        {
            this.uri = uri;
        }
        
        #endregion
        
        #region IPathWrapper Methods

        /// <summary>
        /// Returns the navigation uri as a string.
        /// </summary>
        /// <returns>The navigation uri as a string.</returns>
        public override string ToString()
        {
            // Throws NullReferenceException when the held Uri is null.
            return uri.ToString();
        }

        /// <summary>
        /// Returns the navigation uri.
        /// </summary>
        /// <returns>The navigation uri.</returns>
        public Uri ToUri()
        {
            // Returns the held instance, not a copy. Uri instances are immutable.
            return uri;
        }

        #endregion
    }
}
