namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Sample table container; its children are the sample description and the sample tables.
    /// </summary>
    public class StblAtom : HierarchicalAtom
    {
        public StblAtom(RawAtom parent) : base(parent, "stbl") {}
    }
}
