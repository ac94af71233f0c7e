namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Track container; the spherical uuid atom is added to the video track's children.
    /// </summary>
    public class TrakAtom : HierarchicalAtom
    {
        public TrakAtom(RawAtom parent) : base(parent, "trak") {}
    }
}
