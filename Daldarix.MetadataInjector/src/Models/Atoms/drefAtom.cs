/*
 * Versioned container "dref": version, flags, entry count, then child atoms.
 */
namespace Daldarix.MetadataInjector.Models.Atoms
{
    public class DrefAtom : VersionedHierarchicalAtom
    {
        public DrefAtom(RawAtom parent) : base(parent, "dref") { }
    }
}
