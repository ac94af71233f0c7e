/*
 * Registers the project handler first and then the simple image handler in the base manager's
 * handler list, and also keeps the project handler in a public field.
 */
using Daldarix.Presentation.BasicControls.DragAndDrop;

namespace Daldarix.Rendering.ApplicationLayer.DragDrop
{
	public class MainWindowDragDropManager : DragDropManagerBase
	{
		public ProjectDragDropHandler ProjectDragDropHandler;

		public MainWindowDragDropManager(ProjectDragDropHandler projectDragDropHandler, SimpleImageDragDropHandler simpleImageDragDropHandler)
		{
			dragDropHandlers.Add(projectDragDropHandler);
			dragDropHandlers.Add(simpleImageDragDropHandler);

			ProjectDragDropHandler = projectDragDropHandler;
		}
	}
}
