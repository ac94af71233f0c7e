/*
 * Produces snapshots as WPF BitmapImages, each reporting through an IProgressState; the drawing
 * snapshot also takes an explicit output size.
 */
#region Using

using System.Windows;

using System.Windows.Media.Imaging;

using Daldarix.Common.Interfaces.Progress;

#endregion

namespace Daldarix.Raytrace.Neuray.Viewer.Snapshot
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface INeuraySnapshotManager
	{
		#region Public Methods

		BitmapImage NeurayCompositedSnapshot(IProgressState progressState);

		BitmapImage NeuraySnapshot(IProgressState progressState);

		BitmapImage DrawingSnapshot(IProgressState progressState, Size resolution);

		#endregion
	}
}
