/*
 * Reads and writes a UUID atom whose payload is an XML document of spherical-video properties.
 * ProcessData turns the payload into ASCII text, deserializes it into a SphericalMetadata object
 * and assigns it to Metadata. The Metadata setter then serializes that object again through
 * GetData and WriteData, passes the bytes to SetProcessedData and, when ShouldGenerateDisplayData
 * is set, rebuilds the display text. Assigning Metadata from outside takes the same path, so the
 * bytes and display text follow each change. The nested SphericalMetadata class fixes the XML
 * names and namespaces, and its ShouldSerialize methods decide which optional elements are written
 * and displayed.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models.Atoms.UuidExtensions
{
    public class SphericalUuidExtension : UuidAtom
    {
        /// <summary>
        /// Backing field for Metadata; in this class it is assigned only in the property setter, so
        /// the derived bytes and display text are refreshed with it.
        /// </summary>
        private SphericalMetadata _metadata;

        /// <summary>
        /// Format holds the parsed Guid string, which WriteData later writes in front of the XML.
        /// </summary>
        public SphericalUuidExtension(RawAtom parent) : base(parent)
        {
            Format = new Guid(Guid);
        }

        public SphericalMetadata Metadata
        {
            get => _metadata;
            // Order matters: the field must be set before GetData runs, because WriteData
            // serializes the Metadata property, and the display text is built last from the same
            // object.
            set
            {
                // Set metadata
                _metadata = value;

                // Get binary data
                SetProcessedData(GetData());

                // Generate display data
                if (ShouldGenerateDisplayData)
                {
                    // GenerateDisplayData reads members of Metadata on every line, so it needs a
                    // non-null value here.
                    GenerateDisplayData();
                }
            }
        }

        /// <summary>
        /// Static so the identifier can be read without an instance; the constructor parses it into
        /// Format.
        /// </summary>
        public static string Guid => "ffcc8263-f855-4a93-8814-587a02521fdd";

        public override string ToString()
        {
            // Appends a marker to the base text, so a base string X becomes "X (Spherical)".
            return $"{base.ToString()} (Spherical)";
        }

        /// <summary>
        /// The bytes are taken as ASCII text and encoded back to bytes for XmlSerializer. Malformed
        /// XML makes Deserialize throw InvalidOperationException before the assignment, so the
        /// previous Metadata stays.
        /// </summary>
        protected override void ProcessData(byte[] data)
        {
            // Get the xml text from the data
            var xmlText = data.ToAscii(false);

            // Create the xml serializer
            var ser = new XmlSerializer(typeof(SphericalMetadata));

            // Create the memory stream to read from
            using (var stream = new MemoryStream(xmlText.ToBytes()))
            {
                // Assigning through the property, not the field, is what triggers re-serialization
                // and the display refresh. The bytes passed to SetProcessedData therefore come
                // from the serializer's output, not from the payload as read.
                Metadata = (SphericalMetadata)ser.Deserialize(stream);
            }
        }

        /// <summary>
        /// The required fields always get a line. Each optional field gets one only when its
        /// ShouldSerialize method reports a value, which is the same test the serializer uses to
        /// decide whether to write the element.
        /// </summary>
        private void GenerateDisplayData()
        {
            var sb = new StringBuilder();

            // Required
            sb.AppendLine($"{"Spherical:",-20}{Metadata.Spherical}");
            sb.AppendLine($"{"Stitched:",-20}{Metadata.Stitched}");
            sb.AppendLine($"{"Stitching Software:",-20}{Metadata.StitchingSoftware}");
            sb.AppendLine($"{"Projection Type:",-20}{Metadata.ProjectionType}");
            // StereoMode is printed even when ShouldSerializeStereoMode is false and the element
            // is left out of the XML.
            sb.AppendLine($"{"Stereo Mode:",-20}{Metadata.StereoMode}");

            // Optional
            if (Metadata.ShouldSerializeSourceCount())
            {
                sb.AppendLine($"{"Source Count:",-20}{Metadata.SourceCount}");
            }

            if (Metadata.ShouldSerializeInitialViewHeadingDegrees())
            {
                // "Initial Heading:" is 16 characters, so a heading of 90 prints with 4 padding
                // spaces before "90 degrees".
                sb.AppendLine($"{"Initial Heading:",-20}{Metadata.InitialViewHeadingDegrees} degrees");
            }

            if (Metadata.ShouldSerializeInitialViewPitchDegrees())
            {
                sb.AppendLine($"{"Initial Pitch:",-20}{Metadata.InitialViewPitchDegrees} degrees");
            }

            if (Metadata.ShouldSerializeInitialViewRollDegrees())
            {
                sb.AppendLine($"{"Initial Roll:",-20}{Metadata.InitialViewRollDegrees} degrees");
            }

            if (Metadata.ShouldSerializeTimestamp())
            {
                sb.AppendLine($"{"Timestamp:",-20}{Metadata.Timestamp}");
            }

            if (Metadata.ShouldSerializeFullPanoWidthPixels())
            {
                sb.AppendLine($"{"Full Pano Width:",-20}{Metadata.FullPanoWidthPixels} pixels");
            }

            if (Metadata.ShouldSerializeFullPanoHeightPixels())
            {
                sb.AppendLine($"{"Full Pano Height:",-20}{Metadata.FullPanoHeightPixels} pixels");
            }

            if (Metadata.ShouldSerializeCroppedAreaImageWidthPixels())
            {
                sb.AppendLine($"{"Cropped Area Width:",-20}{Metadata.CroppedAreaImageWidthPixels} pixels");
            }

            if (Metadata.ShouldSerializeCroppedAreaImageHeightPixels())
            {
                sb.AppendLine($"{"Cropped Area Height:",-20}{Metadata.CroppedAreaImageHeightPixels} pixels");
            }

            if (Metadata.ShouldSerializeCroppedAreaLeftPixels())
            {
                sb.AppendLine($"{"Cropped Area Left:",-20}{Metadata.CroppedAreaLeftPixels} pixels");
            }

            if (Metadata.ShouldSerializeCroppedAreaRightPixels())
            {
                sb.AppendLine($"{"Cropped Area Right:",-20}{Metadata.CroppedAreaRightPixels} pixels");
            }

            // Replaces any earlier display text in full rather than appending to it.
            DisplayData = sb.ToString();
        }

        /// <summary>
        /// Writes the GUID bytes and then the XML right after them, with no length or separator in
        /// between. UTF8Encoding(false) keeps a byte-order mark out of the stream, so the XML's
        /// first byte follows the GUID directly.
        /// </summary>
        protected override void WriteData(Stream stream)
        {
            // Write the Guid
            var guidBytes = Format.ToBytes(true);
            stream.Write(guidBytes, 0, guidBytes.Length);

            // Create the xml serializer
            var xmlSerializer = new XmlSerializer(typeof(SphericalMetadata));

            // Add the namespaces to the output
            var ns = new XmlSerializerNamespaces();
            // Registering these prefixes makes the root come out as rdf:SphericalVideo and each
            // property as a GSpherical: element, with the namespace declarations written on the
            // root.
            ns.Add("rdf", "http://www.w3.org/1999/02/22-rdf-syntax-ns#");
            ns.Add("GSpherical", "http://ns.google.com/videos/1.0/spherical/");

            // Update the settings to omit namespace duplicates and to not indent the output
            var settings = new XmlWriterSettings
            {
                Indent = false,
                NewLineHandling = NewLineHandling.None,
                NamespaceHandling = NamespaceHandling.OmitDuplicates,
                Encoding = new UTF8Encoding(false)
            };

            // Create the xml writer
            var xmlWriter = XmlWriter.Create(stream, settings);

            // Write the xml
            xmlSerializer.Serialize(xmlWriter, Metadata, ns);
        }

        /// <summary>
        /// Serializes into a fresh MemoryStream, so the result holds the GUID bytes followed by the
        /// XML exactly as WriteData emits them.
        /// </summary>
        private Byte[] GetData()
        {
            using (var ms = new MemoryStream())
            {
                WriteData(ms);
                // ToArray copies the written bytes, so the array stays valid after the stream is
                // disposed.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The Spherical Metadata.
        /// </summary>
        /// <see cref="https://developers.google.com/streetview/spherical-metadata"/>
        [XmlRoot(ElementName = "SphericalVideo", Namespace = "http://www.w3.org/1999/02/22-rdf-syntax-ns#")]
        public class SphericalMetadata
        {
            // Required
            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public bool Spherical { get; set; }

            /// <summary>
            /// Spherical and Stitched have no ShouldSerialize method, so they are written even when
            /// false.
            /// </summary>
            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public bool Stitched { get; set; }

            /// <summary>
            /// A null StitchingSoftware produces no element, since the element is not marked
            /// nullable.
            /// </summary>
            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public string StitchingSoftware { get; set; }

            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public ProjectionType ProjectionType { get; set; }

            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public StereoMode StereoMode { get; set; }

            // Optional
            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public int? SourceCount { get; set; }

            /// <summary>
            /// The optional values are nullable so that a missing value can be told apart from 0;
            /// each has a matching ShouldSerialize method below.
            /// </summary>
            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public int? InitialViewHeadingDegrees { get; set; }

            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public int? InitialViewPitchDegrees { get; set; }

            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public int? InitialViewRollDegrees { get; set; }

            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public int? Timestamp { get; set; }

            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public int? FullPanoWidthPixels { get; set; }

            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public int? FullPanoHeightPixels { get; set; }

            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public int? CroppedAreaImageWidthPixels { get; set; }

            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public int? CroppedAreaImageHeightPixels { get; set; }

            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public int? CroppedAreaLeftPixels { get; set; }

            [XmlElement(Namespace = "http://ns.google.com/videos/1.0/spherical/")]
            public int? CroppedAreaRightPixels { get; set; }

            /// <summary>
            /// Compares all sixteen properties. Nullable ints are equal when both are null or both
            /// hold the same value, and StitchingSoftware is compared as an ordinal string value.
            /// </summary>
            public override bool Equals(object obj)
            {
                var altObj = obj as SphericalMetadata;
                if (altObj == null)
                {
                    // The as-cast gives null for a null argument or for an object that is not a
                    // SphericalMetadata, and both cases return false here.
                    return false;
                }

                return this.Spherical == altObj.Spherical &&
                       this.Stitched == altObj.Stitched &&
                       this.CroppedAreaImageHeightPixels == altObj.CroppedAreaImageHeightPixels &&
                       this.CroppedAreaImageWidthPixels == altObj.CroppedAreaImageWidthPixels &&
                       this.CroppedAreaLeftPixels == altObj.CroppedAreaLeftPixels &&
                       this.CroppedAreaRightPixels == altObj.CroppedAreaRightPixels &&
                       this.FullPanoHeightPixels == altObj.FullPanoHeightPixels &&
                       this.FullPanoWidthPixels == altObj.FullPanoWidthPixels &&
                       this.InitialViewHeadingDegrees == altObj.InitialViewHeadingDegrees &&
                       this.InitialViewPitchDegrees == altObj.InitialViewPitchDegrees &&
                       this.InitialViewRollDegrees == altObj.InitialViewRollDegrees &&
                       this.ProjectionType == altObj.ProjectionType &&
                       this.SourceCount == altObj.SourceCount &&
                       this.StereoMode == altObj.StereoMode &&
                       this.StitchingSoftware == altObj.StitchingSoftware &&
                       this.Timestamp == altObj.Timestamp;
            }

            /// <summary>
            /// Checks the same sixteen properties as the override above, and other must not be
            /// null. ProjectionType goes through the static object.Equals, which boxes both values
            /// and compares them by value.
            /// </summary>
            protected bool Equals(SphericalMetadata other)
            {
                return Spherical == other.Spherical &&
                       Stitched == other.Stitched &&
                       string.Equals(StitchingSoftware, other.StitchingSoftware) &&
                       Equals(ProjectionType, other.ProjectionType) &&
                       StereoMode == other.StereoMode &&
                       SourceCount == other.SourceCount &&
                       InitialViewHeadingDegrees == other.InitialViewHeadingDegrees &&
                       InitialViewPitchDegrees == other.InitialViewPitchDegrees &&
                       InitialViewRollDegrees == other.InitialViewRollDegrees &&
                       Timestamp == other.Timestamp &&
                       FullPanoWidthPixels == other.FullPanoWidthPixels &&
                       FullPanoHeightPixels == other.FullPanoHeightPixels &&
                       CroppedAreaImageWidthPixels == other.CroppedAreaImageWidthPixels &&
                       CroppedAreaImageHeightPixels == other.CroppedAreaImageHeightPixels &&
                       CroppedAreaLeftPixels == other.CroppedAreaLeftPixels &&
                       CroppedAreaRightPixels == other.CroppedAreaRightPixels;
            }

            /// <summary>
            /// Mixes the same sixteen properties that Equals compares, so equal objects get equal
            /// hash codes. Each step multiplies the running value by 397 and XORs in the next
            /// field, and unchecked lets overflow wrap. For example, Spherical true gives 1;
            /// Stitched false gives 1*397 ^ 0 = 397; a null StitchingSoftware gives 397*397 ^ 0 =
            /// 157609.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = Spherical.GetHashCode();
                    hashCode = (hashCode * 397) ^ Stitched.GetHashCode();
                    // A null string contributes 0 instead of throwing.
                    hashCode = (hashCode * 397) ^ (StitchingSoftware != null ? StitchingSoftware.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (int)ProjectionType;
                    hashCode = (hashCode * 397) ^ (int)StereoMode;
                    // An empty nullable hashes to 0, the same as a stored 0; Equals still tells
                    // the two apart.
                    hashCode = (hashCode * 397) ^ SourceCount.GetHashCode();
                    hashCode = (hashCode * 397) ^ InitialViewHeadingDegrees.GetHashCode();
                    hashCode = (hashCode * 397) ^ InitialViewPitchDegrees.GetHashCode();
                    hashCode = (hashCode * 397) ^ InitialViewRollDegrees.GetHashCode();
                    hashCode = (hashCode * 397) ^ Timestamp.GetHashCode();
                    hashCode = (hashCode * 397) ^ FullPanoWidthPixels.GetHashCode();
                    hashCode = (hashCode * 397) ^ FullPanoHeightPixels.GetHashCode();
                    hashCode = (hashCode * 397) ^ CroppedAreaImageWidthPixels.GetHashCode();
                    hashCode = (hashCode * 397) ^ CroppedAreaImageHeightPixels.GetHashCode();
                    hashCode = (hashCode * 397) ^ CroppedAreaLeftPixels.GetHashCode();
                    hashCode = (hashCode * 397) ^ CroppedAreaRightPixels.GetHashCode();
                    return hashCode;
                }
            }

            /// <summary>
            /// XmlSerializer finds ShouldSerialize{Property} methods by name and skips an element
            /// when its method returns false. Here StereoMode is left out whenever its numeric
            /// value is 0.
            /// </summary>
            public bool ShouldSerializeStereoMode()
            {
                return (int)StereoMode != 0;
            }

            /// <summary>
            /// Each optional nullable property is written only when it holds a value, and
            /// GenerateDisplayData uses the same methods to choose which optional lines to show.
            /// </summary>
            public bool ShouldSerializeSourceCount()
            {
                return SourceCount.HasValue;
            }

            public bool ShouldSerializeInitialViewHeadingDegrees()
            {
                return InitialViewHeadingDegrees.HasValue;
            }

            public bool ShouldSerializeInitialViewPitchDegrees()
            {
                return InitialViewPitchDegrees.HasValue;
            }

            public bool ShouldSerializeInitialViewRollDegrees()
            {
                return InitialViewRollDegrees.HasValue;
            }

            public bool ShouldSerializeTimestamp()
            {
                return Timestamp.HasValue;
            }

            public bool ShouldSerializeFullPanoWidthPixels()
            {
                return FullPanoWidthPixels.HasValue;
            }

            public bool ShouldSerializeFullPanoHeightPixels()
            {
                return FullPanoHeightPixels.HasValue;
            }

            public bool ShouldSerializeCroppedAreaImageWidthPixels()
            {
                return CroppedAreaImageWidthPixels.HasValue;
            }

            public bool ShouldSerializeCroppedAreaImageHeightPixels()
            {
                return CroppedAreaImageHeightPixels.HasValue;
            }

            public bool ShouldSerializeCroppedAreaLeftPixels()
            {
                return CroppedAreaLeftPixels.HasValue;
            }

            public bool ShouldSerializeCroppedAreaRightPixels()
            {
                return CroppedAreaRightPixels.HasValue;
            }
        }
    }
}
