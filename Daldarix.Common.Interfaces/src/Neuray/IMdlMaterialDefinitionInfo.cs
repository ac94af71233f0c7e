using Daldarix.Common.Interfaces.Raytrace.Data;
using System;

namespace Daldarix.Common.Interfaces.Neuray
{
    /// <summary>
    /// Disposable, since it may hold native material data.
    /// </summary>
    public interface IMdlMaterialDefinitionInfo : IDisposable
    {
        /// <summary>
        /// Standard attributes read from the material definition.
        /// </summary>
        GenericMaterialAttributeSet GenericMaterialAttributeSet { get; }
        string DisplayName { get; }
        string MaterialDefinitionName { get; }
        string Author { get; }
        string Copyright { get; }
        string Description { get; }
    }
}
