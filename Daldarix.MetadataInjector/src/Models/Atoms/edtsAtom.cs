/*
 * Container atom "edts"; its payload is parsed as nested child atoms.
 */
namespace Daldarix.MetadataInjector.Models.Atoms
{
    public class EdtsAtom : HierarchicalAtom
    {
        public EdtsAtom(RawAtom parent) : base(parent, "edts") {}
    }
}
