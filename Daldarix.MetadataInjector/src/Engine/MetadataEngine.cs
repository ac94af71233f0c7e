using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Daldarix.MetadataInjector.Exceptions;
using Daldarix.MetadataInjector.ExtensionMethods;
using Daldarix.MetadataInjector.Models;
using Daldarix.MetadataInjector.Models.Atoms;
using Daldarix.MetadataInjector.Models.Atoms.UuidExtensions;

namespace Daldarix.MetadataInjector.Engine
{
    /// <summary>
    /// Parses top-level atoms into a FileReference tree, injects the spherical uuid atom, and
    /// writes the tree back out or as an indented text outline.
    /// </summary>
    public class MetadataEngine
    {
        /// <summary>
        /// Static, so a GenerateDisplayData call on any instance affects every engine and every
        /// later read.
        /// </summary>
        private static bool _generateDisplayData = false;


        static MetadataEngine()
        {
            // needs to happen before things start. 
            AtomFactory.Initialize();
        }

        /// <summary>
        /// Returns an empty FileReference when the file is absent; a null from ReadNextAtom is
        /// not added to the list.
        /// </summary>
        public RawAtom ReadMetadata(string filename)
        {
            var fileRef = new FileReference(filename);

            if (File.Exists(filename) == false) return fileRef;

            using (var stream = File.OpenRead(filename))
            {
                // Loops until the stream ends, so a short or bad atom that returns null still
                // advances the position or stops at the end.
                while (stream.Position < stream.Length)
                {
                    RawAtom atom = ReadNextAtom(fileRef, stream);
                    if (atom != null) fileRef.Atoms.Add(atom);
                }
            }

            return fileRef;
        }

        public void InjectSphericalAtom(FileReference rootAtom, SphericalUuidExtension.SphericalMetadata data)
        {
            // Only the first video media header is used, so only one video track gets the
            // metadata.
            VmhdAtom videoMediaInformationAtom = rootAtom.FindChildAtomsOfType<VmhdAtom>().FirstOrDefault();
            if (videoMediaInformationAtom == null)
            {
                throw new MetadataStructureException("Metadata is missing the 'vmhd' atom! Cannot proceed", "vmhd");
            }

            TrakAtom parentAtom = videoMediaInformationAtom.GetParentNodeOfType<TrakAtom>();

            var newAtom = new SphericalUuidExtension(parentAtom) { Metadata = data };
            // RecalculateSizes runs after the add, so the parent sizes include the new atom.
            parentAtom.Atoms.Add(newAtom);
            newAtom.RecalculateSizes();

            // if the moov is ABOVE the MDAT, then we need to update the STCO values by AtomSize, because we just grew the MOOV by AtomSize
            var mdat = rootAtom.FindChildAtomsOfType<MdatAtom>().First();
            var moov = rootAtom.FindChildAtomsOfType<MoovAtom>().First();
            // Chunk offsets are absolute file positions: growing moov by 100 bytes ahead of mdat
            // moves every sample by 100, so each stco entry gains 100. When mdat comes first the
            // offsets stay valid.
            if (rootAtom.Atoms.IndexOf(moov) < rootAtom.Atoms.IndexOf(mdat))
            {
                var stcoAtoms = rootAtom.FindChildAtomsOfType<StcoAtom>();
                foreach (var stcoAtom in stcoAtoms)
                {
                    foreach (var tableItem in stcoAtom.Entries)
                    {
                        // The size is cast to int, so this assumes the new atom is under 2 GB.
                        tableItem.Data += (int)newAtom.AtomSize;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one atom at the current position; on any short read or bad size it returns null
        /// and leaves the stream partly consumed.
        /// </summary>
        public static RawAtom ReadNextAtom(RawAtom parent, Stream stream)
        {
            uint atomSize;
            long atomBigSize = -1;

            byte[] bytes = new byte[4];
            var offset = stream.Position;
            var bytesRead = stream.Read(bytes, 0, 4);
            if (bytesRead < 4)
            {
                // Fewer than 4 bytes means a truncated header, so no atom is built.
                return null;
            }

            //---start of atom, has a size of 4
            atomSize = bytes.ToUInt32();
            //---SIZE field --- has 4 bytes
            bytesRead = stream.Read(bytes, 0, 4);
            if (bytesRead < 4)
            {
                return null;
            }

            uint atomType = bytes.ToUInt32();

            /*---TYPE of node --- has 4 bytes
          * Accroding to the documentation, and I quote:
             * Some ISO file formats (such as the QuickTime file format) use a 64-bit extended atom size in some cases. When the value of the atom Size field is 1, a 64-bit expanded size value is present in the atom Size field immediately following the atom type field; in this case, the 64-bit size is the actual size of the atom, including the extended size header itself. (NOTE: Apple's QuickTime player uses this 64-bit atom size extension.) Generally, the 64-bit content size field is large enough to accommodate movies that are hours in length and sound tracks that are days in length.
            */
            if (atomSize == 1)
            {
                //---read the 64 bit number....
                bytes = new byte[8];
                bytesRead = stream.Read(bytes, 0, 8);
                if (bytesRead < 8)
                {
                    return null;
                }

                atomBigSize = bytes.ToInt64();
                // A 64-bit size covers the 16-byte header, so anything below 16 cannot be a valid
                // atom.
                if (atomBigSize < 16)
                {
                    return null;
                }
            }

            // ---Read the rest of the data in...., minus the 8 bytes of the Type and Size fields..
            if (atomBigSize < 0)
            {
                // A 32-bit size must cover its own 8-byte header and fit in what is left of the
                // stream; a size of 0 also fails here.
                if (atomSize < 8 || atomSize - 8L > stream.Length - stream.Position)
                {
                    return null;
                }

                var rest = ((int)atomSize) - 8;
                bytes = new byte[rest];
                bytesRead = stream.Read(bytes, 0, rest);
                if (bytesRead < rest)
                {
                    return null;
                }
            }
            else
            {
                // Large atoms are skipped rather than loaded: their payload is passed on empty and
                // the position jumps past it, 16 header bytes already read.
                bytes = new byte[0];
                stream.Position += atomBigSize - 16;
            }

            return AtomFactory.GetAtom(new FactoryInput{Parent = parent, Offset = offset, Type = atomType, Size = atomSize, BigSize = atomBigSize, Data = bytes},_generateDisplayData);
         
        
        }

        /// <summary>
        /// Atoms are written in the given order, so the caller's order becomes the file layout.
        /// </summary>
        public void SaveFile(string fileName, RawAtom[] atoms)
        {
            using (FileStream stream = File.Create(fileName))
            {
                foreach (var atom in atoms)
                {
                    atom.Write(stream);
                }
            }
        }

        public void SaveAtomHierarchyTextFile(string fileName, IEnumerable<RawAtom> atoms)
        {
            StringBuilder stringBuilder = new StringBuilder();
            GenerateTextHierarchy(stringBuilder, atoms);
            File.WriteAllText(fileName, stringBuilder.ToString());
        }

        /// <summary>
        /// Each nesting level indents its children by 3 spaces.
        /// </summary>
        private void GenerateTextHierarchy(StringBuilder sb, IEnumerable<RawAtom> atoms, int level = 0)
        {
            foreach (var atom in atoms)
            {
                sb.AppendLine((atom.ToString()).PrependPad(3 * level, ' '));
                if (atom is IHierarchicalAtom ha)
                {
                    GenerateTextHierarchy(sb, ha.Atoms, level + 1);
                }
            }
        }

        public void GenerateDisplayData(bool generate)
        {
            _generateDisplayData = generate;
        }
    }
}
