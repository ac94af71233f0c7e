/*
 * Lists stereo layouts; XmlEnum gives each member its hyphenated serialized name, since
 * identifiers cannot contain hyphens.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldarix.MetadataInjector.Models.Atoms.UuidExtensions
{
    public enum StereoMode
    {
        [XmlEnum("mono")]
        [Description("mono")]
        mono,

        [XmlEnum("left-right")]
        [Description("left-right")]
        leftright,

        [XmlEnum("top-bottom")]
        [Description("top-bottom")]
        topbottom
    }
}
