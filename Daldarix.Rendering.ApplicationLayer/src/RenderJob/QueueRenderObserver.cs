/*
 * Declares an observer class with only an empty constructor and no state.
 */
namespace Daldarix.Rendering.ApplicationLayer.RenderJob
{
  public class QueueRenderObserver
  {
    public QueueRenderObserver()
    {
    }
  }
}
