/*
 * Marks a UUID atom as this extension by parsing the static Guid string into Format at
 * construction.
 */
using System;

namespace Daldarix.MetadataInjector.Models.Atoms.UuidExtensions
{
    public class ExifUuidExtension : UuidAtom
    {
        public ExifUuidExtension(RawAtom parent) : base(parent)
        {
            Format = new Guid(Guid);
        }

        public static string Guid => "0537cdab-9d0c-4431-a72a-fa561f2a113e";
    }
}
