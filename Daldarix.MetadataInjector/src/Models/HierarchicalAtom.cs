/*
 * Container atom whose payload is a sequence of child atoms. Parsing fills Atoms from Data,
 * writing serializes each child in order instead of Data, and the size is the sum of the children
 * plus this header.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldarix.MetadataInjector.Engine;

namespace Daldarix.MetadataInjector.Models
{
    public abstract class HierarchicalAtom : BaseAtom, IHierarchicalAtom
    {
        protected HierarchicalAtom(RawAtom parent, string name) : base(parent, name)
        {
            Atoms = new List<RawAtom>();
        }

        public List<RawAtom> Atoms { get; }

        /// <summary>
        /// Matches by exact runtime type only, so subclasses of T are not found.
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
                if (rawAtom.GetType() == typeof(T))
                {
                    atoms.Add(rawAtom as T);
                }

                var atom = rawAtom as IHierarchicalAtom;
                if (atom != null)
                {
                    // A matching child was already added above. Its own result includes itself, so
                    // it is filtered out to avoid a duplicate.
                    atoms.AddRange(atom.FindChildAtomsOfType<T>().Where(a => !ReferenceEquals(a, rawAtom)));
                }
            }

            return atoms;
        }

        public override string ToString()
        {
            return $"{base.ToString()} - {Atoms.Count} Atoms";
        }

        protected override void ProcessData(byte[] data)
        {
            var ms = new MemoryStream(data);
            while(ms.Position < ms.Length)
            {
                // Each call reads one child from the stream and the loop continues until all bytes
                // are used. An empty payload gives no children.
                var atom = MetadataEngine.ReadNextAtom(this, ms);
                Atoms.Add(atom);
            }
        }

        protected override void WriteData(Stream stream)
        {
            foreach (var atom in Atoms)
            {
                atom.Write(stream);
            }
        }

        /// <summary>
        /// Sums the children's current AtomSize values, so the children must already hold
        /// up-to-date sizes. RecalculateSizes, started at a leaf, provides this by walking upward.
        /// For example, children of 100 and 200 bytes with an 8-byte header give Size 308.
        /// </summary>
        protected override void RecalculateSize()
        {
            base.RecalculateSize();

            long childSize = 0;
            foreach (var atom in Atoms)
            {
                childSize += atom.AtomSize;
            }
            // Once the total reaches uint.MaxValue, Size 1 marks the 64-bit form and BigSize
            // carries the real length.
            if (childSize + HeaderSize >= uint.MaxValue)
            {
                Size = 1;
                BigSize = childSize + HeaderSize;
            }
            else
            {
                Size = (uint)(childSize + HeaderSize);
            }
        }
    }
}
