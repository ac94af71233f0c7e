/*
 * Container atom "dinf"; its payload is parsed as nested child atoms.
 */
namespace Daldarix.MetadataInjector.Models.Atoms
{
    public class DinfAtom : HierarchicalAtom
    {
        public DinfAtom(RawAtom parent) : base(parent, "dinf") {}
    }
}
