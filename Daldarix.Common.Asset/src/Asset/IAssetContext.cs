/*
 * Declares a context exposing a UriFileSystemWindows instance, which its attributes mark as
 * supplying both IUriFileSource and IUriFileSystem.
 */
using System.Reflection;

using Daldarix.ObjectPanarchy.Panarchy.Attributes;

using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Asset.Repository;

namespace Daldarix.Common.Asset.Asset
{
    [Obfuscation( Exclude = true )]
    public interface IAssetContext
    {
        [Provides( typeof( IUriFileSource ) )]
        [Provides( typeof( IUriFileSystem ) )]
        UriFileSystemWindows UriFileSystemWindows { get; }

    }
}
