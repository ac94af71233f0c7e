using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.Interfaces.Iray
{
    /// <summary>
    /// The module info also serves the neuray renderer interfaces, whose MDL contracts are the
    /// same as these under the Neuray namespace.
    /// </summary>
    public partial class MdlModuleInfo : Neuray.IMdlModuleInfo
    {
        IList<Neuray.IMdlMaterialDefinitionInfo> Neuray.IMdlModuleInfo.MaterialDefinitionList
            => MaterialDefinitionList.OfType<Neuray.IMdlMaterialDefinitionInfo>().ToList();
    }
}
