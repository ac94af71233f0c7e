namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Movie container; its children are the movie header and the tracks.
    /// </summary>
    public class MoovAtom : HierarchicalAtom
    {
        public MoovAtom(RawAtom parent) : base(parent, "moov") {}
    }
}
