namespace Daldarix.LorbeTra.Drawing.Pass {
    using Daldarix.LorbeTra.Drawing.Interfaces;

    /// <summary>
    /// Action fired during pass rendering when it wants to know if we should manipulate any state of a drawable.
    /// </summary>
    /// <returns><c>true</c> if some state of our drawable or drawable state was modified.</returns>
    public delegate bool DrawableModificationHookDelegate(IDrawable d);
}
