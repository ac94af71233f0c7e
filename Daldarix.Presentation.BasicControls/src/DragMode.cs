namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// Which mouse movement changes the value of a numeric box while dragging.
    /// </summary>
    public enum DragMode
    {
        Horizontal,
        Vertical,
        Both
    }
}
