namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// A delegate for functionality.
    /// </summary>
    public delegate void VoidDelegate();
}
