namespace Daldarix.Common.Interfaces.Raytrace
{
    using Daldarix.Common.Interfaces.Raytrace.Data;

    /// <summary>
    /// The settings for a generic material definition info.
    /// </summary>
    public interface IGenericMaterialDefinitionInfo
    {
        /// <summary>
        /// Gets the display name of the material.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the generic material attributes settings of the material.
        /// </summary>
        GenericMaterialAttributeSet GenericMaterialAttributeSet { get; }
    }
}
