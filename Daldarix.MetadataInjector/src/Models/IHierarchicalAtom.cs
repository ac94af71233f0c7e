/*
 * Marks atoms holding child atoms; GenerateTextHierarchy recurses through Atoms for indented
 * output.
 */
using System.Collections.Generic;

namespace Daldarix.MetadataInjector.Models
{
    public interface IHierarchicalAtom
    {
        List<RawAtom> Atoms { get; }

        IEnumerable<T> FindChildAtomsOfType<T>() where T : RawAtom;
    }
}
