/*
 * Keeps the payload of this UUID atom as ASCII text in XmlData without parsing it. When display
 * generation is on, that same text becomes the display data.
 */
using System;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms.UuidExtensions
{
    /// <summary>
    /// Represents the "XMP (eXtensible Metadata Platform)" UUID extension
    /// </summary>
    public class XmpUuidExtension : UuidAtom
    {
        public XmpUuidExtension(RawAtom parent) : base(parent)
        {
            Format = new Guid(Guid);
        }

        public string XmlData { get; set; }

        public static string Guid => "be7acfcb-97a9-42e8-9c71-999491e3afac";

        /// <summary>
        /// Only this method copies XmlData into DisplayData, so setting XmlData later leaves the
        /// display text unchanged.
        /// </summary>
        protected override void ProcessData(byte[] data)
        {
            XmlData = data.ToAscii(false);
            if (ShouldGenerateDisplayData)
            {
                DisplayData = XmlData;
            }
        }
    }
}
