using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.XPath;

using Daldarix.Common.Asset.Versioning;

namespace Daldarix.Common.Project.Versioning
{
    /// <summary>
    /// Upgrade helper for version 31_01: halves the corner rounding value.
    /// </summary>
    public class XsltExtension_31_01 : IVersionConverterXslExtension
    {
        public Uri XmlNamespace => new Uri("bsxsl:Extension_31_01");

        public XPathNavigator UpdateCornerRounding(XPathNavigator nodePath)
        {
            string nodeString = nodePath.OuterXml;
            // For example, 0.5 becomes 0.25.
            double value = nodePath.ValueAsDouble / 2.0;

            // The old value's text is used as a regex pattern over the whole element's XML, so
            // every matching substring, tags included, is replaced. Both values are formatted with
            // the invariant culture, as the XML holds them.
            return XPathHelpers.BuildNavigatorFromXmlString(Regex.Replace(nodeString, nodePath.ValueAsDouble.ToString(CultureInfo.InvariantCulture), value.ToString(CultureInfo.InvariantCulture), RegexOptions.IgnoreCase));
        }
    }
}
