namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Media container of a track; its children are parsed as atoms.
    /// </summary>
    public class MdiaAtom : HierarchicalAtom
    {
        public MdiaAtom(RawAtom parent) : base(parent, "mdia") {}
    }
}
