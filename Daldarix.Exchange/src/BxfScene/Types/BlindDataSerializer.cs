/*
 * Writes a node's blind data to XML as one BlindData element holding a Chunk element per id, each
 * with the id, the byte count and the bytes as hex content. It reads that element back into a new
 * BlindData that is set on the scene node data; if the element is absent, the node's BlindData is
 * not touched.
 */
using System.Xml;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.Exchange.BxfScene.Types
{
	internal static class BlindDataSerializer
	{
		internal static void SerializeBlindData(XmlWriter xmlWriter, BlindData blindData)
		{
			if (blindData == null) return;

			xmlWriter.WriteStartElement("BlindData");

			foreach (string id in blindData.GetIds())
			{
				xmlWriter.WriteStartElement("Chunk");

				var bytes = blindData.GetData(id);
				xmlWriter.WriteAttributeString("ID", id);
				// The count lets the reader allocate the exact buffer before decoding; for example
				// 3 bytes are written as OriginalByteCount 3 with six hex digits as content.
				xmlWriter.WriteAttributeString("OriginalByteCount", bytes.Length.ToString());
				xmlWriter.WriteBinHex(bytes, 0, bytes.Length);

				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
		}

		internal static void DeserializeBlindData(XmlReader xmlReader, SceneNodeData sceneNodeData)
		{
			if (xmlReader.IsStartElement("BlindData"))
			{
				var blindData = new BlindData();

				xmlReader.ReadStartElement("BlindData");
				while (xmlReader.IsStartElement("Chunk"))
				{
					// Both attributes must be read before ReadStartElement moves the reader past
					// the Chunk start tag; a chunk without a count adds nothing to the set.
					string id = xmlReader.GetAttribute("ID");
					string count = xmlReader.GetAttribute("OriginalByteCount");

					xmlReader.ReadStartElement("Chunk");

					if (!string.IsNullOrEmpty(count))
					{
						int length = int.Parse(count);
						var bytes = new byte[length];

						int bytesRead = xmlReader.ReadContentAsBinHex(bytes, 0, length);
						if (bytesRead != length) throw new System.ApplicationException("Byte count mismatch");
						blindData.Add(id, bytes);
					}

					xmlReader.ReadEndElement();
				}
				xmlReader.ReadEndElement();

				sceneNodeData.BlindData = blindData;
			}
		}
	}
}
