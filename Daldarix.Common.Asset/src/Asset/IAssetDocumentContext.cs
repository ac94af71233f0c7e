using System.Reflection;

namespace Daldarix.Common.Asset.Asset
{
    /// <summary>
    /// The asset library's part of a document context; the asset services are the shell's
    /// (IAssetContext), so a document adds none.
    /// </summary>
    [Obfuscation( Exclude = true )]
    public interface IAssetDocumentContext
    {
    }
}
