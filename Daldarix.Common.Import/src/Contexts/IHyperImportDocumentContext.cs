/*
 * Declares a hierarchical context for import documents. It exposes an asset URI resolver and an
 * asset importer, whose Implementation attributes name AssetUriResolver and AssetImporter as the
 * classes behind them.
 */
using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Common.Import.Asset;
using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.Common.Import.Contexts
{
    [Obfuscation(Exclude = true)]
    public interface IHyperImportDocumentContext : IHierarchicalContext
    {
        [Implementation(typeof(AssetUriResolver))]
        IAssetUriResolver AssetUriResolver { get; }

        [Implementation(typeof(AssetImporter))]
        IAssetImporter AssetImporter { get; }
    }
}
