using System;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// File heuristics used to validate a file.
    /// </summary>
    public class ValidationFileInfo 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationFileInfo"/> class.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="lastModified">The last modified.</param>
        /// <param name="containsTessellatableData">if set to <c>true</c> [contains tessellatable data].</param>
        public ValidationFileInfo(Uri uri, DateTime lastModified, bool containsTessellatableData)
        {
            // Every value is fixed at construction and has no setter, so an instance is an
            // immutable snapshot.
            Uri = uri;
            // This is the timestamp to compare against, exactly as the caller provided it.
            LastModified = lastModified;
            ContainsTessellatableData = containsTessellatableData;
        }

        /// <summary>
        /// Gets the URI.
        /// </summary>
        /// <value>
        /// The URI.
        /// </value>
        public Uri Uri
        {
            get;
        }

        /// <summary>
        /// Gets the last modified.
        /// </summary>
        /// <value>
        /// The last modified.
        /// </value>
        public DateTime LastModified
        {
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [contains tessellatable data].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [contains tessellatable data]; otherwise, <c>false</c>.
        /// </value>
        public bool ContainsTessellatableData
        {
            get;
        }
    }
}
