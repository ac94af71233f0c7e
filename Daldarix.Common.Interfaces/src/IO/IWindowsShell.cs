/*
 * Shell-level file operations on a WPF-interop IWin32Window owner, each returning a bool. Copy and
 * move take source and destination sequences, a progress title and a rename-on-collision flag.
 * Recycle and delete take only file names and a title.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Interop;

namespace Daldarix.Common.Interfaces.IO
{
    [Obfuscation(Exclude = true)]
    public interface IWindowsShell
    {
        bool CopyFiles(IWin32Window owner, IEnumerable<string> sourceFiles, IEnumerable<string> destinationFiles,
                       string progressTitle, bool renameOnCollision);

        bool MoveFiles(IWin32Window owner, IEnumerable<string> sourceFiles, IEnumerable<string> destinationFiles,
                       string progressTitle, bool renameOnCollision);

        bool RecycleFiles(IWin32Window owner, IEnumerable<string> filenames, string progressTitle);

        bool DeleteFiles(IWin32Window owner, IEnumerable<string> filenames, string progressTitle);
    }
}
