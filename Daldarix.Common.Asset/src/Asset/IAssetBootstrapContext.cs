/*
 * Declares a context exposing one Windows shell service, with an attribute naming its implementing
 * type.
 */
using System.Reflection;

using Daldarix.ObjectPanarchy.Panarchy.Attributes;

using Daldarix.Common.Interfaces.IO;

namespace Daldarix.Common.Asset.Asset
{
    [Obfuscation( Exclude = true )]
    public interface IAssetBootstrapContext
    {
        [Implementation( typeof( Common.Asset.IO.WindowsShell ) )]
        IWindowsShell WindowsShell { get; }

    }
}
