/*
 * Declares a hierarchical context whose two properties the container fills with a
 * DataModelImporter and an AssetImporter, the classes named in their Implementation attributes.
 */
using System.Reflection;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Import;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Common.Import.Asset;
using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.Common.Import.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IImportDocumentContext : IHierarchicalContext
    {
        /// <summary>
        /// Data model import and asset import are scoped per document.
        /// </summary>
        [Implementation(typeof(DataModelImporter))]
        IDataModelImporter DataModelImporter { get; }

        /// <summary>
        /// AssetImporter is reached only through IAssetImporter, so a replacement class must
        /// implement that interface.
        /// </summary>
        [Implementation(typeof(AssetImporter))]
        IAssetImporter AssetImporter { get; }
    }
}
