namespace Daldarix.Exchange.BxfScene.Types
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Xml;
    using Daldarix.Exchange.Common;
    using Daldarix.Exchange.Common.Types;
    using Daldarix.Exchange.Scene.Types;

    /// <summary>
    /// Static client that encapsulates methods for serializing a NURBS curve
    /// to a BXS XML file and deserializing it back from the XML file.
    /// </summary>
    internal static class NurbsCurveDataSerializer
    {
        /// <summary>
        /// Serializes a NURBS curve to the specified writer.
        /// </summary>
        /// <param name="xmlWriter">The XmlWriter to write the node data to.</param>
        /// <param name="nurbsCurveData">The NURBS curve to serialize.</param>
        /// <param name="attributeName">The element name to use for the curve.</param>
        internal static void SerializeNurbsCurveData(XmlWriter xmlWriter, NurbsSurfaceData.NurbsCurveData nurbsCurveData, string attributeName)
        {
            if (nurbsCurveData == null)
            {
                return;
            }

            var knotStringBuilder = new StringBuilder();
            foreach (double knot in nurbsCurveData.Knots)
            {
                float knotData = (float)knot;
                if (knotStringBuilder.Length > 0)
                {
                    knotStringBuilder.Append(' ');
                }

                knotStringBuilder.Append(knotData.ToString(CultureInfo.InvariantCulture));
            }

            xmlWriter.WriteStartElement(attributeName);
            xmlWriter.WriteAttributeString("Degree", nurbsCurveData.Degree.ToString());
            xmlWriter.WriteAttributeString("ParamStart", nurbsCurveData.ParamStart.ToString());
            xmlWriter.WriteAttributeString("ParamEnd", nurbsCurveData.ParamEnd.ToString());
            xmlWriter.WriteAttributeString("Knots", knotStringBuilder.ToString());
            xmlWriter.WriteStartElement("CVs");
            xmlWriter.WriteAttributeString("Count", nurbsCurveData.Cvs.Length.ToString());

            foreach (Float4 cv in nurbsCurveData.Cvs)
            {
                Float4Serializer.SerializeFloat4(xmlWriter, cv, "CV");
            }

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads element data for the specified element into the specified property.
        /// </summary>
        /// <param name="xmlReader">The XmlReader to read the node data from.</param>
        /// <param name="attributeName">The element name to deserialize.</param>
        /// <returns>The deserialized NURBS curve.</returns>
        internal static NurbsSurfaceData.NurbsCurveData DeserializeNurbsCurveData(XmlReader xmlReader, string attributeName)
        {
            if (!xmlReader.IsStartElement(attributeName))
            {
                return null;
            }

            int degree = int.Parse(xmlReader.GetAttribute("Degree"));
            int paramStart = int.Parse(xmlReader.GetAttribute("ParamStart"));
            int paramEnd = int.Parse(xmlReader.GetAttribute("ParamEnd"));
            string knotString = xmlReader.GetAttribute("Knots");

            xmlReader.ReadStartElement(attributeName);
            int cvCount = int.Parse(xmlReader.GetAttribute("Count"));

            var nurbsCurveData = new NurbsSurfaceData.NurbsCurveData(cvCount, degree, paramStart, paramEnd);
            int i = 0;
            foreach (string knot in knotString.Split(' '))
            {
                nurbsCurveData.Knots[i++] = float.Parse(knot, CultureInfo.InvariantCulture);
            }

            xmlReader.ReadStartElement("CVs");
            for (i = 0; i < cvCount; i++)
            {
                nurbsCurveData.Cvs[i] = Float4Serializer.DeserializeFloat4(xmlReader, "CV");
            }

            xmlReader.ReadEndElement();
            xmlReader.ReadEndElement();

            return nurbsCurveData;
        }
    }
}
