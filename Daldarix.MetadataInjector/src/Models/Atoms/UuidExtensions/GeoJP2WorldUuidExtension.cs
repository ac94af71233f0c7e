/*
 * Marks a UUID atom as this extension by parsing its static Guid string into Format when
 * constructed.
 */
using System;

namespace Daldarix.MetadataInjector.Models.Atoms.UuidExtensions
{
    public class GeoJP2WorldUuidExtension : UuidAtom
    {
        public GeoJP2WorldUuidExtension(RawAtom parent) : base(parent)
        {
            Format = new Guid(Guid);
        }

        public static string Guid => "96a9f1f1-dc98-402d-a7ae-d68e34451809";
    }
}
