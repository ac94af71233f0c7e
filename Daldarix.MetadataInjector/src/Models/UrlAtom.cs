/*
 * Handles the "url " atom. When display text is requested, it shows "Self reference" if the three
 * flag bytes are 0, 0, 1, and otherwise the payload as ASCII.
 */
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models
{
    public class UrlAtom : VersionedAtom
    {
        private static readonly byte[] SelfReference = {0, 0, 1};

        public UrlAtom(RawAtom parent) : base(parent, "url ") { }

        protected override void ProcessInternalData(byte[] data)
        {
            if (ShouldGenerateDisplayData)
            {
                DisplayData = Flags.Compare(SelfReference) ? "Self reference" : data.ToAscii(true);
            }
        }
    }
}
