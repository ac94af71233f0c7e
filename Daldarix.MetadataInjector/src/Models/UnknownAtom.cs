namespace Daldarix.MetadataInjector.Models
{
    /// <summary>
    /// An atom of a type with no registered class. Its body is kept as read and written back
    /// unchanged.
    /// </summary>
    public class UnknownAtom : BaseAtom
    {
        public UnknownAtom(RawAtom parent, string name) : base(parent, name) {}
    }
}
