// Stand-in for the Windows API Code Pack shell library (not served): a file as the shell shows it; without the Windows shell, its thumbnail is the file itself decoded as an image.
using System;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellFile : IDisposable
    {
        private ShellFile(string path)
        {
            Thumbnail = new ShellThumbnail(path);
        }

        public ShellThumbnail Thumbnail { get; }

        public static ShellFile FromFilePath(string path)
        {
            return new ShellFile(path);
        }

        public void Dispose()
        {
        }
    }
}
