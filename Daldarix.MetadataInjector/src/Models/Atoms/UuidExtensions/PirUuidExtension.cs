/*
 * Marks a UUID atom as this extension by parsing the static Guid string into Format at
 * construction.
 */
using System;

namespace Daldarix.MetadataInjector.Models.Atoms.UuidExtensions
{
    public class PirUuidExtension : UuidAtom
    {
        public PirUuidExtension(RawAtom parent) : base(parent)
        {
            Format = new Guid(Guid);
        }

        public static string Guid => "2c4c0100-8504-40b9-a03e-562148d6dfeb";
    }
}
