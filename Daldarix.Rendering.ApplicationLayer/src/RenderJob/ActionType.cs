/*
 * Names three kinds of change: Added, Removed or Updated.
 */
namespace Daldarix.Rendering.ApplicationLayer.RenderJob
{
    public enum ActionType
    {
        Added,
        Removed,
        Updated
    }
}
