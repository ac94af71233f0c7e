/*
 * Atom named "free"; BaseAtom writes its raw Data back unchanged.
 */
namespace Daldarix.MetadataInjector.Models.Atoms
{
    public class FreeAtom : BaseAtom
    {
        public FreeAtom(RawAtom parent) : base(parent, "free") {}
    }
}
