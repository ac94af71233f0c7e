/*
 * Marks a UUID atom as this extension by parsing the static Guid string into Format at
 * construction.
 */
using System;

namespace Daldarix.MetadataInjector.Models.Atoms.UuidExtensions
{
    public class IptcUuidExtension : UuidAtom
    {
        public IptcUuidExtension(RawAtom parent) : base(parent)
        {
            Format = new Guid(Guid);
        }

        public static string Guid => "33c7a4d2-b81d-4723-a0ba-f1a3e097ad38";
    }
}
