namespace Daldarix.Common.Interfaces.Iray
{
    /// <summary>
    /// The definition info also serves the neuray renderer interfaces, whose MDL contracts are the
    /// same as these under the Neuray namespace.
    /// </summary>
    public partial class MdlMaterialDefinitionInfo : Neuray.IMdlMaterialDefinitionInfo
    {
    }
}
