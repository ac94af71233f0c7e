using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Common.Interfaces.Iray
{
    /// <summary>
    /// This interface defines a contract for any class that deals with implementing an MDL definition.
    /// </summary>
    public interface IMdlMaterialDefinitionInfo : IDisposable
    {
        /// <summary>
        /// Read-only here, although the implementing class exposes setters.
        /// </summary>
        GenericMaterialAttributeSet GenericMaterialAttributeSet { get; }
        string DisplayName { get; }
        string MaterialDefinitionName { get; }
        string Author { get; }
        string Copyright { get; }
        string Description { get; }
    }
}
