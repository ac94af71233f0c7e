/*
 * Marks a UUID atom as this extension by parsing its static Guid string into Format when
 * constructed, nothing more.
 */
using System;

namespace Daldarix.MetadataInjector.Models.Atoms.UuidExtensions
{
    public class PiffSampleEncryptionUuidExtension : UuidAtom
    {
        public PiffSampleEncryptionUuidExtension(RawAtom parent) : base(parent)
        {
            Format = new Guid(Guid);
        }

        public static string Guid => "a2394f52-5a9b-4f14-a244-6c427c648df4";
    }
}
