namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// User data container; its children are parsed as atoms.
    /// </summary>
    public class UdtaAtom : HierarchicalAtom
    {
        public UdtaAtom(RawAtom parent) : base(parent, "udta") {}
    }
}
