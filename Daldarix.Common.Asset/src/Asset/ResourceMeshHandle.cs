/*
 * Mesh handle that points to a named resource inside a loaded assembly.
 */
namespace Daldarix.Common.Asset.Asset
{
    using System;
    using System.Reflection;
    
    /// <summary>Asset class which refers to a mesh asset file included in a resource.</summary>
    [Serializable]
    public class ResourceMeshHandle : MeshHandle
    {
        #region Public Properties

        /// <summary>
        /// Not kept by binary serialization, so a deserialized handle has a null assembly and
        /// reports itself as uninitialized.
        /// </summary>
        [NonSerialized]
        private readonly Assembly assembly;
        /// <summary>
        /// Get-only, so XmlSerializer writes neither this nor ResourceName.
        /// </summary>
        public Assembly Assembly { get { return assembly; } }

        public string ResourceName { get { return resourceName; } }

        #endregion

        #region Construction

        /// <summary>
        /// Leaves the assembly null and the resource name empty.
        /// </summary>
        public ResourceMeshHandle()
        { }

        public ResourceMeshHandle(Assembly assembly, string resourceName)
        {
            this.assembly = assembly;
            this.resourceName = resourceName;
        }

        #endregion

        #region Overrides of Object

        public override string ToString()
        {
            // A null assembly gives a fixed text, whatever the resource name.
            if (assembly == null)
                return "Uninitialized Resource Mesh";

            return "Resource Mesh '" + resourceName + "' in Assembly '" + assembly.GetName() + "'";
        }
        #endregion Overrides of Object

        #region Private Variables

        private readonly string resourceName = string.Empty;

        #endregion
    }
}
