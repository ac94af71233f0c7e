/*
 * Root of an atom tree that has no parent and is not itself serialized. It holds the top-level
 * atoms and the source file path, which MdatAtom reopens to copy payloads.
 */
using System.Collections.Generic;

namespace Daldarix.MetadataInjector.Models
{
    public class FileReference : RawAtom, IHierarchicalAtom
    {
        public string SourceFile { get; set; }

        public List<RawAtom> Atoms { get; }

        public FileReference(string filename) : base(null)
        {
            SourceFile = filename;
            Atoms = new List<RawAtom>();
        }

        public override string ToString()
        {
            return "root (not serialized)";
        }

        /// <summary>
        /// Collects every atom of exactly type T in the tree. A non-container child is added
        /// directly. A container adds itself through its own call, so no atom is listed twice.
        /// </summary>
        public IEnumerable<T> FindChildAtomsOfType<T>() where T : RawAtom
        {
            var atoms = new List<T>();

            if (GetType() == typeof(T))
            {
                atoms.Add(this as T);
            }

            foreach (var rawAtom in Atoms)
            {
                if (rawAtom.GetType() == typeof(T) && !(rawAtom is IHierarchicalAtom))
                {
                    atoms.Add(rawAtom as T);
                }

                var atom = rawAtom as IHierarchicalAtom;
                if (atom != null)
                {
                    atoms.AddRange(atom.FindChildAtomsOfType<T>());
                }
            }

            return atoms;
        }
    }
}
