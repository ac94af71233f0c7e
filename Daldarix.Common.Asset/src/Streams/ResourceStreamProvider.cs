using Daldarix.Common.Interfaces.Asset;
using System.Reflection;
using System.IO;

namespace Daldarix.Common.Asset.Streams
{
    /// <summary>
    /// Opens a .NET resource stream and returns it.
    /// </summary>
    public class ResourceStreamProvider : IStreamProvider
    {
        #region Fields

        /// <summary>
        /// Assembly containing the resource.
        /// </summary>
        private readonly Assembly assembly;

        /// <summary>
        /// Resource name, including namespace.
        /// </summary>
        private readonly string resourceName;

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens a .NET framework resource stream and returns it.
        /// </summary>
        /// <returns>An open Stream.</returns>
        public Stream OpenStream()
        {
            // Returns null when no resource has this exact, case-sensitive name. Each call gives a
            // new stream that the caller disposes.
            return assembly.GetManifestResourceStream(resourceName);
        }
        
        #endregion
        
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="assembly">Assembly containing the resource.</param>
        /// <param name="resourceName">Resource name, including namespace.</param>
        public ResourceStreamProvider(Assembly assembly, string resourceName)
        {
            this.assembly = assembly;
            // The name must include the namespace prefix under which the resource was embedded.
            this.resourceName = resourceName;
        }
        
        #endregion
    }
}
