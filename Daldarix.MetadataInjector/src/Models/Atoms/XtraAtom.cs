namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Windows Media metadata in user data. Any Data is written back unchanged.
    /// </summary>
    public class XtraAtom : BaseAtom
    {
        public XtraAtom(RawAtom parent) : base(parent, "Xtra") {}
    }
}
