/*
 * Marks a UUID atom as this extension by parsing its static Guid string into Format when
 * constructed.
 */
using System;

namespace Daldarix.MetadataInjector.Models.Atoms.UuidExtensions
{
    public class GeoJP2GeoTiffUuidExtension  : UuidAtom
    {
        public GeoJP2GeoTiffUuidExtension(RawAtom parent) : base(parent)
        {
            Format = new Guid(Guid);
        }

        public static string Guid => "b14bf8bd-083d-4b43-a5ae-8cd7d5a6ce03";
    }
}
