using System;
using System.Xml;
using System.Xml.XPath;

using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Asset.Versioning;

namespace Daldarix.Common.Project.Versioning
{
    /// <summary>
    /// Upgrade helper for version 31_10: adds a TimeZoneId guessed from the node's location and
    /// time.
    /// </summary>
    public class XsltExtension_31_10 : IVersionConverterXslExtension
    {
        public Uri XmlNamespace => new Uri("bsxsl:Extension_31_10");

        /// <summary>
        /// This function assumes the required nodes are present and may only be run on certain versions of the bkproj file.
        /// </summary>
        /// <param name="node">The node to parse into a new node</param>
        /// <returns>The modified, parsed node</returns>
        public XPathNavigator AddTimeZone(XPathNavigator node)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(node.OuterXml);

            // An empty document is returned as it was, with nothing added.
            if (doc.DocumentElement == null)
            {
                return node;
            }

            // Latitude, Longitude (both in radians) and Time must be direct children. If one is
            // missing, MoveNext fails and Current does not hold that value, so parsing the value
            // fails.
            XPathNodeIterator latitudeIterator = node.SelectChildren("Latitude", "");
            latitudeIterator.MoveNext();
            double latitude = latitudeIterator.Current.ValueAsDouble;

            XPathNodeIterator longitudeIterator = node.SelectChildren("Longitude", "");
            longitudeIterator.MoveNext();
            double longitude = longitudeIterator.Current.ValueAsDouble;

            XPathNodeIterator timeIterator = node.SelectChildren("Time", "");
            timeIterator.MoveNext();
            DateTime time = timeIterator.Current.ValueAsDateTime;

            XmlElement timeZoneId = doc.CreateElement("TimeZoneId");

            timeZoneId.InnerText = TimeZoneHelpers.GuessTimeZoneId(new LatitudeLongitude(latitude.RadiansToDegrees(), longitude.RadiansToDegrees()), time);

            doc.DocumentElement.AppendChild(timeZoneId);

            // doc.FirstChild is taken as the root, the same as in the other helpers.
            return XPathHelpers.BuildNavigatorFromXmlString(doc.FirstChild.OuterXml);
        }
    }
}
