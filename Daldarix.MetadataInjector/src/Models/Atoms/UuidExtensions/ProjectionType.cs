/*
 * Lists projection types; only equirectangular exists, carrying a Description attribute.
 */
using System.ComponentModel;

namespace Daldarix.MetadataInjector.Models.Atoms.UuidExtensions
{
    public enum ProjectionType
    {
        [Description("Equirectangular")]
        equirectangular
    }
}
