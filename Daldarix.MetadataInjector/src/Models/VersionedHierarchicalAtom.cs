/*
 * Container atom that also carries version and flags. After those, it reads a 32-bit entry count
 * and then parses the remaining bytes as child atoms. It searches and sizes the tree the same way
 * as the other containers.
 */
using System.Collections.Generic;
using System.IO;
using Daldarix.MetadataInjector.Engine;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models
{
    public abstract class VersionedHierarchicalAtom : VersionedAtom, IHierarchicalAtom
    {
        protected VersionedHierarchicalAtom(RawAtom parent, string name) : base(parent, name)
        {
            Atoms = new List<RawAtom>();
        }

        public int NumberOfEntries { get; set; }

        public List<RawAtom> Atoms { get; }

        public override string ToString()
        {
            return $"{base.ToString()} - {Atoms.Count} Atoms";
        }

        protected override void ProcessInternalData(byte[] data)
        {
            var idx = 0;
            // The count is kept as read; parsing continues until the stream is used up, not until
            // this many children are read.
            NumberOfEntries = data.ReadInt32(ref idx);
            var ms = new MemoryStream(data.SubArray(idx));
            while (ms.Position < ms.Length)
            {
                // Children are parsed from bytes after the count, each call consuming one atom,
                // with this atom as their parent.
                var atom = MetadataEngine.ReadNextAtom(this, ms);
                Atoms.Add(atom);
            }
        }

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
                    // A container child adds itself through its own call, so it is skipped in the
                    // check above to avoid a duplicate.
                    atoms.AddRange(atom.FindChildAtomsOfType<T>());
                }
            }

            return atoms;
        }

        /// <summary>
        /// The base call first sets Size from Data's length plus 8, then the children's AtomSize
        /// values are added to it. For example, 16 bytes of Data give 24, and children of 40 and 60
        /// bytes raise Size to 124.
        /// </summary>
        protected override void RecalculateSize()
        {
            base.RecalculateSize();

            long childSize = 0;
            foreach (var atom in Atoms)
            {
                childSize += atom.AtomSize;
            }

            // When the combined total reaches uint.MaxValue, the atom switches to the 64-bit form
            // with Size 1 and BigSize holding the total.
            if (childSize + AtomSize >= uint.MaxValue)
            {
                Size = 1;
                BigSize = childSize + AtomSize;
            }
            else
            {
                Size += (uint)childSize;
            }
        }
    }
}
