using System.Reflection;
using Daldarix.Common.Interfaces.IO;

namespace Daldarix.Common.Interfaces.Selection
{
    /// <summary>
    /// Selection of files.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IFileSelection : ISelection<IFileInfo>
    {
    }
}
