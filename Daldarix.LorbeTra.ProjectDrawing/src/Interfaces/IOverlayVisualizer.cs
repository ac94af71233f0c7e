/*
 * Reports, for a given drawing strategy, whether an overlay is enabled.
 */
namespace Daldarix.LorbeTra.ProjectDrawing.Interfaces
{
	public interface IOverlayVisualizer
	{
		bool IsEnabled(IProjectDrawingStrategy strategy);
	}
}
