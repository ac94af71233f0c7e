namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// Resource data reference, a sibling of url in dref. The body after version and flags is not
    /// parsed; BaseAtom writes it back unchanged.
    /// </summary>
    public class RsrcAtom : VersionedAtom
    {
        public RsrcAtom(RawAtom parent) : base(parent, "rsrc") {}

        protected override void ProcessInternalData(byte[] data)
        {
        }
    }
}
