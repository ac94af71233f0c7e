/*
 * Marks a UUID atom as this extension by parsing its static Guid string into Format when
 * constructed, nothing more.
 */
using System;

namespace Daldarix.MetadataInjector.Models.Atoms.UuidExtensions
{
    public class PiffTrackEncryptionUuidExtension : UuidAtom
    {
        public PiffTrackEncryptionUuidExtension(RawAtom parent) : base(parent)
        {
            Format = new Guid(Guid);
        }

        public static string Guid => "8974dbce-7be7-4c51-84f9-7148f9882554";
    }
}
