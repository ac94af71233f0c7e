/*
 * Modal snapshot dialog fed write-only settings and an image manager, returning a nullable bool
 * result.
 */
using Daldarix.Common.Interfaces.Image;

namespace Daldarix.Common.Interfaces
{
    public interface ISnapshotWindow
    {
        ISnapshotSettings SnapshotSettings { set; }
        IImageManager ImageManager { set; }
        bool? DialogResult { get; }
        bool? ShowDialog();
    }
}
