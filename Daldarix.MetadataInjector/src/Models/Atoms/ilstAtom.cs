using System.IO;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    public class IlstAtom : HierarchicalAtom
    {
        public IlstAtom(RawAtom parent) : base(parent, "ilst") {}

        /// <summary>
        /// Writes the original Data instead of the children, so changes to children do not reach
        /// the output. Data must be set before writing.
        /// </summary>
        protected override void WriteData(Stream stream)
        {
            stream.Write(Data, 0, Data.Length);
        }
    }
}
