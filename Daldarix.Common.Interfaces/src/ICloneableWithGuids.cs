namespace Daldarix.Common.Interfaces
{
    /// <summary>
    /// All cloneable materials classes must implement this interface
    /// </summary>
    public interface ICloneableWithGuids
    {
        /// <summary>
        /// The caller decides through replaceGuid whether the copy keeps the source's GUIDs or gets
        /// new ones.
        /// </summary>
        object Clone(bool replaceGuid);
    }
}
