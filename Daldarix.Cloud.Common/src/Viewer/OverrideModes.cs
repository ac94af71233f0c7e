namespace Daldarix.Cloud.Common.Viewer
{
    /// <summary>
    /// A one-click pick that takes the place of the next drag.
    /// </summary>
    public enum OverrideModes
    {
        None,
        PickFocus,
        PickObject
    }
}
