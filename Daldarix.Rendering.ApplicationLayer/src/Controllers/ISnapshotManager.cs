/*
 * Declares taking drawing or render snapshots to a path, refreshing the snapshot file name from a
 * folder, and an event for name changes.
 */
using System;
using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    [Obfuscation(Exclude = true)]
    public interface ISnapshotManager
    {
        event EventHandler<EventArgs> CurrentSnapshotFileNameChanged;
        void TakeDrawingSnapshot(string outputPath);
        void TakeRenderSnapshot(string outputPath);
        void RefreshSnapshotFileName(string outputFolder);
    }
}
