using System;

namespace Daldarix.Common.Asset.Versioning
{
	/// <summary>
	/// Summary description for IVersionConverterXslExtension.
	/// </summary>
	public interface IVersionConverterXslExtension
	{
        /// <summary>
        /// The namespace under which this extension object is exposed to XSL stylesheets.
        /// </summary>
        Uri XmlNamespace { get;	}
	}
}
