/*
 * Reads the "ftyp" payload as a NUL-separated list of type names into CompatibleTypes. When
 * display data is requested, it joins the names with commas.
 */
using System.Collections.Generic;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    public class FtypAtom : BaseAtom
    {
        public List<string> CompatibleTypes { get; }

        public FtypAtom(RawAtom parent) : base(parent, "ftyp")
        {
            CompatibleTypes = new List<string>();
        }

        protected override void ProcessData(byte[] data)
        {
            // new char[1] holds a single '\0', so the text splits on NUL characters. Empty or
            // blank pieces from runs of NULs are dropped below.
            var types = data.ToAscii(false).Split(new char[1]);
            foreach(var type in types)
            {
                if(!string.IsNullOrWhiteSpace(type))
                {
                    CompatibleTypes.Add(type);
                }
            }

            if (ShouldGenerateDisplayData)
                DisplayData = string.Join(", ", CompatibleTypes);
        }
    }
}
