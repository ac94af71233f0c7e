using System;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// Describes one material definition inside an MDL module, including its authoring metadata.
    /// </summary>
    public interface IMdlMaterialDefinitionInfo : IGenericMaterialDefinitionInfo, IDisposable
    {
        /// <summary>
        /// The name of the definition within its module, not the name of the module.
        /// </summary>
        string MaterialDefinitionName { get; }

        string Author { get; }

        string Copyright { get; }

        string Description { get; }
    }
}
