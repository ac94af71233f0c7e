/*
 * Writes a four-float value as an empty element whose Value attribute holds X, Y, Z and W
 * separated by single spaces in invariant culture, such as "1 0.5 0 1", and parses it back in the
 * same order.
 */
using System;
using System.Xml;
using System.Globalization;

namespace Daldarix.Exchange.BxfScene.Types
{
	internal static class Float4Serializer
	{
		internal static void SerializeFloat4(XmlWriter xmlWriter, Daldarix.Exchange.Common.Types.Float4 float4, string attributeName)
		{
			xmlWriter.WriteStartElement(attributeName);
			{
				xmlWriter.WriteAttributeString("Value", String.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", float4.X, float4.Y, float4.Z, float4.W));
			}
			xmlWriter.WriteEndElement();
		}

		internal static Common.Types.Float4 DeserializeFloat4(XmlReader xmlReader, string attributeName)
		{
			if (!xmlReader.IsStartElement(attributeName)) throw new ApplicationException(String.Format("Expected StartElement '{0}', actually {1}", attributeName, xmlReader.Name));

			string attributeValue = xmlReader.GetAttribute("Value");
			// Value is read before ReadStartElement consumes the empty element, which therefore
			// needs no ReadEndElement; fewer than four space-separated parts makes the parse below
			// fail with an index error.
			string[] xyzw = attributeValue.Split(' ');

			Common.Types.Float4 float4;
			xmlReader.ReadStartElement(attributeName);
			float4 = new Common.Types.Float4
			{
				X = float.Parse(xyzw[0], CultureInfo.InvariantCulture),
				Y = float.Parse(xyzw[1], CultureInfo.InvariantCulture),
				Z = float.Parse(xyzw[2], CultureInfo.InvariantCulture),
				W = float.Parse(xyzw[3], CultureInfo.InvariantCulture)
			};

			return float4;
		}
	}
}
