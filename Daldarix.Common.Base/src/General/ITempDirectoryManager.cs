/*
 * Disposable contract that hands out temporary paths and deletes a given one.
 */
using System.Reflection;

namespace Daldarix.Common.Base.General
{
    [Obfuscation(Exclude = true)]
    public interface ITempDirectoryManager : System.IDisposable
    {
        string GenerateTempPath();

        void DeleteTempPath(string path);
    }
}
