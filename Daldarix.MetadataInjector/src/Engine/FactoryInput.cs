/*
 * Bundles one atom's parent, offset, header fields and payload for AtomFactory.GetAtom.
 */
namespace Daldarix.MetadataInjector.Engine
{
    public struct FactoryInput{
        public Models.RawAtom Parent;
        public long Offset;
        public uint Type;
        public uint Size;
        public long BigSize;
        public byte[] Data;
    }
}
