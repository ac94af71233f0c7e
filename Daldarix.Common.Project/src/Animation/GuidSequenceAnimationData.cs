/*
 * Maps float time keys to Guids and round-trips the map as Entry elements with Time and Guid
 * attributes. WriteXml emits entries in ascending time through GetAllKeys, and ReadXml rebuilds
 * the map through AddKey, so a repeated time in the XML throws.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace Daldarix.Common.Project.Animation
{
	[System.Serializable]
	public class GuidSequenceAnimationData : IXmlSerializable
	{
		public System.Guid GetValue(float key)
		{
			// Throws KeyNotFoundException unless an entry has exactly this time; nearby times are
			// not matched.
			return dictionary[key];
		}

		public void AddKey(float key, System.Guid value)
		{
			// Throws ArgumentException if the time is already present.
			dictionary.Add(key, value);
		}

		public void RemoveKey(float key)
		{
			if (!dictionary.ContainsKey(key))
				throw new System.ApplicationException("No value at key specified.");

			dictionary.Remove(key);
		}

		public IList<float> GetAllKeys()
		{
			// Keys are copied and sorted, so callers get ascending times whatever the insertion
			// order.
			List<float> keyList = new List<float>(dictionary.Keys);
			keyList.Sort();
			return keyList;
		}

		public void WriteXml(XmlWriter writer)
		{
			IList<float> channelKeys = GetAllKeys();
			foreach (float key in channelKeys)
			{
				writer.WriteStartElement("Entry");
				// The time is formatted round-trip with the invariant culture; ReadXml also accepts
				// times written with the current culture.
				writer.WriteAttributeString("Time", key.ToString("R", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("Guid", GetValue(key).ToString());
				writer.WriteEndElement();
			}
		}

		public void ReadXml(XmlReader reader)
		{
			reader.ReadStartElement();

			bool everHadChild = false;
			while (reader.IsStartElement("Entry"))
			{
				everHadChild = true;
				string timeString = reader.GetAttribute("Time");
				string valueString = reader.GetAttribute("Guid");
				float time;
				// Entries with a missing time or Guid, or a time that parses in neither the
				// invariant nor the current culture, are skipped silently; a malformed Guid string
				// still throws.
				if (!string.IsNullOrEmpty(timeString) && !string.IsNullOrEmpty(valueString) && (float.TryParse(timeString, NumberStyles.Float, CultureInfo.InvariantCulture, out time) || float.TryParse(timeString, out time)))
				{
					AddKey(time, new System.Guid(valueString));
				}
				reader.Read();
			}

			// A self-closing wrapper has no end tag, so the end tag is read only after at least
			// one Entry.
			if (everHadChild)
			{
				reader.ReadEndElement();
			}
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		private readonly Dictionary<float, System.Guid> dictionary = new Dictionary<float, System.Guid>();
	}
}
