/*
 * Declares one method that returns a RawAtom from an implementing atom.
 */
using Daldarix.MetadataInjector.Models;

namespace Daldarix.MetadataInjector.Engine
{
    public interface ITransformableAtom
    {
        RawAtom GetVersionedAtom();
    }
}
