namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// The rendering mode a render node is reserved in; no mode is named where a reservation is made.
    /// </summary>
    public enum RenderMode
    {
    }
}
