using System;
using System.Text;
using Daldarix.Common.Interfaces.Asset;
using System.IO;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Xml;
using IStreamProvider = Daldarix.Common.Interfaces.Asset.IStreamProvider;

namespace Daldarix.Common.Asset.Versioning
{
    /// <summary>
    /// Asset version converter that uses a XSL file to effect a change in format
    /// from one asset version to another.
    /// </summary>
    public class VersionConverterXsl : IVersionConverter
    {
        #region Fields

        /// <summary>
        /// Version this converter converts from.
        /// </summary>
        private readonly float versionIn;

        /// <summary>
        /// Version this converter converts to.
        /// </summary>
        private readonly float versionOut;

        /// <summary>
        /// Provides stream to XSL resource.
        /// </summary>
        private readonly IStreamProvider streamProvider;

        /// <summary>
        /// Extension objects available to the XSL.
        /// </summary>
        private readonly XsltArgumentList xsltArgumentList;

        #endregion

        #region Properties

        /// <summary>
        /// Stream Provider for the XSL resource that converts one version to another.
        /// </summary>
        /// <value>Stream Provider for the XSL resource that converts one version to another.</value>
        public IStreamProvider StreamProvider
        {
            get { return streamProvider; }
        }

        /// <summary>
        /// Converter converts assets from this version.
        /// </summary>
        /// <value>Version from which this converter converts.</value>
        public float VersionIn
        {
            get { return versionIn; }
        }

        /// <summary>
        /// Converter converts assets to this version.
        /// </summary>
        /// <value>Version to which this converter converts.</value>
        public float VersionOut
        {
            get { return versionOut; }
        }

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Loads stylesheet and effects the transformation from VersionIn to VersionOut.
        /// </summary>
        /// <see cref="IVersionConverter.Convert"/>
        public void Convert(Stream inStream, Stream outStream)
        {
            // The document to transform.
            XmlTextReader document_reader = new XmlTextReader(inStream);
            // With no resolver, DTDs and external entities named in the asset are not fetched, so
            // the result depends only on the input stream and the stylesheet.
            document_reader.XmlResolver = null;
            // The whole input is parsed into a read-only in-memory tree, starting at the stream's
            // current position, so callers rewind it first. Neither stream is closed here.
            XPathDocument transformation_document = new XPathDocument(document_reader);
            
            // Writer for XSLT output.
            XmlTextWriter transformation_writer = new XmlTextWriter(outStream, Encoding.UTF8);
            transformation_writer.Formatting = Formatting.Indented;

            // Settings for stylesheet.
            XsltSettings xslt_settings = new XsltSettings(false, true);
            
            // Compile Stylesheet.
            XslCompiledTransform transformation_stylesheet = new XslCompiledTransform(true); // Debuggable version.

            // The stylesheet is reopened and recompiled on every call. Its stream is disposed once
            // Load has read it, before the transform runs.
            using (Stream input_stream = streamProvider.OpenStream())
            {
                // Load the stylesheet first, so it can be debugged.
                XmlTextReader stylesheet_reader = new XmlTextReader(input_stream);
                // XsltSettings(false, true) turns the document() function off and embedded script
                // blocks on. Stylesheets may carry script but cannot read other documents while
                // transforming. The resolver serves xsl:include and xsl:import during Load.
                transformation_stylesheet.Load(stylesheet_reader, xslt_settings, new XmlUrlResolver()); // Debuggable use of Load.
            }

            // Begin writing to the writer.
            transformation_writer.WriteStartDocument();

            // Perform the transformation from the input version to the output version.
            transformation_stylesheet.Transform(transformation_document, this.xsltArgumentList, transformation_writer);

            // End writing to the writer.
            transformation_writer.WriteEndDocument();
        }

        /// <summary>
        /// Add Asset version converter extension to XSL.
        /// The XML Namespace of the extension object will be the key under
        /// which it is provided to the XSL.
        /// When the XSL does as-os:method-name(params) the object with the
        /// namespace 'as-os' will be called with the method 'method-name'.
        /// The input is the params, and the object passes back any results.
        /// </summary>
        /// <param name="extension">Asset version converter extension.</param>
        public void AddExtensionObject(IVersionConverterXslExtension extension)
        {
            // Extensions are keyed by namespace string, and XsltArgumentList throws
            // ArgumentException for a second object under the same namespace. The list is shared
            // by all calls, so an extension added after one Convert applies to every later
            // Convert.
            xsltArgumentList.AddExtensionObject(extension.XmlNamespace.ToString(), extension);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="versionIn">Version this converter converts from.</param>
        /// <param name="versionOut">Version this converter converts to.</param>
        /// <param name="streamProvider">Stream Provider for the XSL resource that converts one version to another.</param>
        public VersionConverterXsl(float versionIn, float versionOut, IStreamProvider streamProvider)
        {
            this.versionIn = versionIn;
            this.versionOut = versionOut;
            this.streamProvider = streamProvider;
            // Each converter gets one argument list, created before any extension is added.
            // streamProvider is not checked here, so a null provider fails only when Convert opens
            // the stylesheet.
            xsltArgumentList = new XsltArgumentList();
        }

        #endregion

        #endregion
    }
}
