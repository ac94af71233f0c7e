using System;
using System.IO;
using System.Windows;

using Daldarix.Common.Graphics;
using Daldarix.Common.Asset;
using Daldarix.Common.Project.Types;
using Daldarix.Common.Project.Versioning;
using Daldarix.LocalizationResources;

namespace Daldarix.Common.Project.Project
{
    /// <summary>
    /// Project file object representation.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlRoot("ProjectDocument")]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class ProjectDocumentFile : System.Xml.Serialization.IXmlSerializable, IDisposable
    {
        /// <summary>
        /// One shared serializer, because building an XmlSerializer is costly.
        /// </summary>
        private static readonly System.Xml.Serialization.XmlSerializer ProjectSubtreeSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Types.ProjectSubtree));

        /// <summary>
        /// Private reference to the disposal of this object
        /// </summary>
        private bool _disposed;

        #region Properties

        /// <summary>
        /// Get/Set the project subtree associated with this document
        /// </summary>
        [System.Xml.Serialization.XmlElement("ProjectSubtree")]
        public Types.ProjectSubtree ProjectSubtree { get; set; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Do not call this.  This is only here so XmlSerialization will work.
        /// </summary>
        [Obsolete("This is only here so XmlSerialization will work.  Don't call it.")]
        public ProjectDocumentFile()
        {
            // Gives ReadXml a non-null subtree until it replaces it.
            ProjectSubtree = new Types.ProjectSubtree();
        }

        /// <summary>
        /// Create a new project object
        /// </summary>
        /// <param name="projectSubtree"></param>
        public ProjectDocumentFile(Types.ProjectSubtree projectSubtree)
        {
            ProjectSubtree = projectSubtree;
        }

        /// <summary>
        /// Public accessor to dispose of this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected virtual implementation of disposal.
        /// </summary>
        /// <param name="disposing">Specifying whether to dispose of object.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing; this object holds no resources to release.
            if (_disposed) return;

            _disposed = true;
        }
        #endregion

        #region IXMLSerializable Members

        /// <summary>
        /// Write XML into the writer.
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Written with the invariant culture so a version such as 1.5 never becomes "1,5";
            // ReadVersionNumber parses it back with the same culture.
            writer.WriteAttributeString("Version", Versioning.ProjectVersioningManager.CurrentVersion.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));

            ProjectSubtreeSerializer.Serialize(writer, ProjectSubtree);
        }

        /// <summary>
        /// Returns a schema.  For now we don't use it.
        /// </summary>
        /// <returns></returns>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Read the XML.
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Consume the first element;
            // this has some attributes on it, but we already read it when we "DetermineVersion()"
            reader.ReadStartElement();

            // This reader has a child element, this is the project subtree.
            ProjectSubtree = ProjectSubtreeSerializer.Deserialize(reader) as Types.ProjectSubtree;
        }



        /// <summary>
        /// Deserialize a project from a stream
        /// </summary>
        /// <param name="serializer"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static ProjectDocumentFile DeserializeProject(System.Xml.Serialization.XmlSerializer serializer, Stream stream)
        {
            // The cast throws if the serializer was built for another root type.
            return (ProjectDocumentFile)serializer.Deserialize(stream);
        }

        /// <summary>
        /// Inspects a stream to see what version it is.  Returns 0 if it couldn't be determined.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static float DetermineVersion(Stream stream)
        {
            // Rewinds in case the caller has already read from the stream; Position and Length
            // need a seekable stream.
            stream.Position = 0;

            if (stream.Length == 0)
            {
                return 0;
            }

            System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(stream);
            // Stops the reader from resolving external resources, such as a referenced DTD, while
            // it only peeks at the root element.
            reader.XmlResolver = null;

            try
            {
                // Move to the root element, it has the attributes on it that we need
                reader.MoveToContent();
                // MoveToContent skips the declaration, comments and whitespace to reach the root;
                // malformed XML throws here.
                return ReadVersionNumber(reader);
            }
            finally
            {
                // Rewinds even when reading throws, so the caller can pass the same stream
                // straight to the full deserializer.
                stream.Position = 0;
            }
        }

        /// <summary>
        /// Read a version number from the reader.  Move the reader to the right position before
        /// you call this.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private static float ReadVersionNumber(System.Xml.XmlReader reader)
        {
            float ret = 0;
            string versionText = reader.GetAttribute("Version");

            // A missing Version attribute yields 0, the same as an empty stream; text that is not
            // a number makes float.Parse throw.
            if (versionText != null)
                ret = float.Parse(versionText, System.Globalization.NumberFormatInfo.InvariantInfo);

            return ret;
        }
        #endregion
    }
}
