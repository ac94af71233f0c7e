// Stand-in for the Windows API Code Pack shell library (not served): the thumbnail of a shell file; image files decode to themselves, other files have none (NotSupportedException).
using System;
using System.Windows.Media.Imaging;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellThumbnail
    {
        private readonly string path;

        internal ShellThumbnail(string path)
        {
            this.path = path;
        }

        public BitmapSource BitmapSource => BitmapFrame.Create(new Uri(path), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
    }
}
