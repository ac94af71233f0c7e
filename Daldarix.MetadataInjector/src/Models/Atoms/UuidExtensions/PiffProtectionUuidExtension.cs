/*
 * Marks a UUID atom as this extension by parsing its static Guid string into Format when
 * constructed.
 */
using System;

namespace Daldarix.MetadataInjector.Models.Atoms.UuidExtensions
{
    public class PiffProtectionUuidExtension : UuidAtom
    {
        public PiffProtectionUuidExtension(RawAtom parent) : base(parent)
        {
            Format = new Guid(Guid);
        }

        public static string Guid => "d08a4f18-10f3-4a82-b6c8-32d8aba183d3";
    }
}
