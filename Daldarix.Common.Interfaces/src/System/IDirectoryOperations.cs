/*
 * Wraps directory existence checks, creation, file and subdirectory listing, and a read-and-write
 * access check behind one interface.
 */
using System.IO;
using System.Reflection;

namespace Daldarix.Common.Interfaces.System
{
    [Obfuscation(Exclude = true)]
    public interface IDirectoryOperations
    {
        bool Exists(string path);
        DirectoryInfo CreateDirectory(string path);
        string[] GetFiles(string path);
        string[] GetDirectories(string path);
		bool CanReadAndWrite(string path);
	}
}
