namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Media information container; holds the media header (vmhd or smhd) and the sample table.
    /// </summary>
    public class MinfAtom : HierarchicalAtom
    {
        public MinfAtom(RawAtom parent) : base(parent, "minf") {}
    }
}
