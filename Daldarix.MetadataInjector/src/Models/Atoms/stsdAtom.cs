namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Sample description: version, flags and an entry count, then one sample entry per format.
    /// </summary>
    public class StsdAtom : VersionedHierarchicalAtom
    {
        public StsdAtom(RawAtom parent) : base(parent, "stsd") {}
    }
}
