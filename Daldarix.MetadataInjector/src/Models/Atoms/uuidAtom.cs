using System;
using System.Collections.Generic;
using System.Text;
using Daldarix.MetadataInjector.Engine;
using Daldarix.MetadataInjector.ExtensionMethods;
using Daldarix.MetadataInjector.Models.Atoms.UuidExtensions;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    /// <summary>
    /// A uuid box: a 16-byte format identifier, then a payload that depends on it. A known
    /// identifier swaps the atom for its extension class; an unknown one keeps this atom, which
    /// writes its body back unchanged.
    /// </summary>
    public class UuidAtom : BaseAtom, ITransformableAtom
    {
        private static readonly Dictionary<Guid, Type> Extensions = new Dictionary<Guid, Type>
        {
            { new Guid(ExifUuidExtension.Guid), typeof(ExifUuidExtension) },
            { new Guid(GeoJP2GeoTiffUuidExtension.Guid), typeof(GeoJP2GeoTiffUuidExtension) },
            { new Guid(GeoJP2WorldUuidExtension.Guid), typeof(GeoJP2WorldUuidExtension) },
            { new Guid(IptcUuidExtension.Guid), typeof(IptcUuidExtension) },
            { new Guid(PiffProtectionUuidExtension.Guid), typeof(PiffProtectionUuidExtension) },
            { new Guid(PiffSampleEncryptionUuidExtension.Guid), typeof(PiffSampleEncryptionUuidExtension) },
            { new Guid(PiffTrackEncryptionUuidExtension.Guid), typeof(PiffTrackEncryptionUuidExtension) },
            { new Guid(PirUuidExtension.Guid), typeof(PirUuidExtension) },
            { new Guid(SphericalUuidExtension.Guid), typeof(SphericalUuidExtension) },
            { new Guid(XmpUuidExtension.Guid), typeof(XmpUuidExtension) }
        };

        public UuidAtom(RawAtom parent) : base(parent, "uuid") {}

        /// <summary>
        /// The identifier in the order its text form shows, which is the order of the file bytes.
        /// </summary>
        public Guid Format { get; protected set; }

        protected override void ProcessData(byte[] data)
        {
            var idx = 0;
            Format = data.ReadGuid(ref idx);

            if (ShouldGenerateDisplayData)
            {
                var sb = new StringBuilder();
                sb.AppendLine($"{"Format:",-20}{Format}");
                DisplayData = sb.ToString();
            }
        }

        /// <summary>
        /// The extension keeps this atom's body as its Data, so it is written back as read unless
        /// the extension writes its own; its ProcessData gets only the payload after the identifier.
        /// </summary>
        public RawAtom GetVersionedAtom()
        {
            Type extensionType;
            if (GetType() != typeof(UuidAtom) || !Extensions.TryGetValue(Format, out extensionType))
            {
                return this;
            }

            var converted = (UuidAtom)Activator.CreateInstance(extensionType, Parent);
            converted.SourceOffset = SourceOffset;
            converted.Size = Size;
            converted.BigSize = BigSize;
            converted.ShouldGenerateDisplayData = ShouldGenerateDisplayData;
            converted.SetProcessedData(Data);
            converted.ProcessData(Data.SubArray(16));

            return converted;
        }
    }
}
