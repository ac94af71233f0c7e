/*
 * Holds keyframe channels keyed by string id, each with a float value and its curve parameters,
 * and serializes them as Channel elements that wrap a KeyframeChannel element written by
 * XmlSerializer. Bulk setters push one tangent rule, tension or ease onto every channel. The
 * GetPredominant methods return the most common such value. All members share one dictionary, and
 * channel order follows its enumeration rather than any sort.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Daldarix.Common.Project.Animation
{
	[System.Serializable]
	[XmlRoot("KeyframeChannel")]
    [System.Reflection.Obfuscation(Exclude = true)]
	public class KeyframeChannelData
	{
		public float Value { get; set; }

		/// <summary>
		/// XmlElement fixes the serialized element name as CurveParametersSerializable, so renaming
		/// the property does not change the XML, but changing this name stops existing data from
		/// reading back.
		/// </summary>
		[XmlElement("CurveParametersSerializable")]
		public KeyframeCurveParametersData CurveParameters { get; set; }
	}

	[System.Serializable]
	public class KeyframeChannelSetData : IXmlSerializable
	{
		public IList<string> GetChannelIds()
		{
			// Returns a copy of the ids, so callers may register or remove channels while
			// iterating it; the order is not sorted.
			return new List<string>(channelIdToChannelDataDictionary.Keys);
		}

		public KeyframeChannelData GetChannelData(string channelId)
		{
			return channelIdToChannelDataDictionary[channelId];
		}

		public bool ContainsChannelData(string channelId)
		{
			return channelIdToChannelDataDictionary.ContainsKey(channelId);
		}

		public void RegisterChannelData(string channelId, KeyframeChannelData data)
		{
			// Throws ArgumentException if the id is already registered; SetChannelValue creates or
			// updates instead.
			channelIdToChannelDataDictionary.Add(channelId, data);
		}

		public void DeregisterChannelData(string channelId)
		{
			// Does nothing when the id is absent.
			channelIdToChannelDataDictionary.Remove(channelId);
		}

		public bool ContainsChannelValue(string channelId)
		{
			// Same test as ContainsChannelData: any registered channel counts as having a value.
			return channelIdToChannelDataDictionary.ContainsKey(channelId);
		}

		public float GetChannelValue(string channelId)
		{
			return channelIdToChannelDataDictionary[channelId].Value;
		}

		public void SetChannelValue(string channelId, float value)
		{
			// A new id gets a default KeyframeChannelData (Value 0, CurveParameters not set), so
			// unlike RegisterChannelData this never throws on a new id.
			if (!channelIdToChannelDataDictionary.ContainsKey(channelId))
			{
				channelIdToChannelDataDictionary.Add(channelId, new KeyframeChannelData());
			}

			channelIdToChannelDataDictionary[channelId].Value = value;
		}

		public void SetAllTangentRuleIn(KeyframeCurveParametersData.KeyframeTangentRule rule)
		{
			// Only the referenced CurveParameters objects change, not the dictionary, so writing
			// inside this foreach leaves the enumerator valid. Every channel must have non-null
			// CurveParameters, here and in the other SetAll and GetPredominant methods.
			foreach (var key in channelIdToChannelDataDictionary.Keys)
			{
				channelIdToChannelDataDictionary[key].CurveParameters.TangentRuleIn = rule;
			}
		}
		public void SetAllTangentRuleOut(KeyframeCurveParametersData.KeyframeTangentRule rule)
		{
			foreach (var key in channelIdToChannelDataDictionary.Keys)
			{
				channelIdToChannelDataDictionary[key].CurveParameters.TangentRuleOut = rule;
			}
		}

		public void SetAllTensionIn(float tension)
		{
			foreach (var key in channelIdToChannelDataDictionary.Keys)
			{
				channelIdToChannelDataDictionary[key].CurveParameters.TensionIn = tension;
			}

		}
		public void SetAllTensionOut(float tension)
		{
			foreach (var key in channelIdToChannelDataDictionary.Keys)
			{
				channelIdToChannelDataDictionary[key].CurveParameters.TensionOut = tension;
			}
		}

		public void SetAllEaseIn(float ease)
		{
			foreach (var key in channelIdToChannelDataDictionary.Keys)
			{
				channelIdToChannelDataDictionary[key].CurveParameters.EaseIn = ease;
			}
		}
		public void SetAllEaseOut(float ease)
		{
			foreach (var key in channelIdToChannelDataDictionary.Keys)
			{
				channelIdToChannelDataDictionary[key].CurveParameters.EaseOut = ease;
			}
		}

		/// <summary>
		/// Returns the mode of TangentRuleIn. Cardinal is seeded with count 0, so an empty set
		/// returns Cardinal. A value takes the lead only by strictly exceeding the leader's count,
		/// so a tie goes to whichever value reached that count first. For example, with Linear,
		/// Flat, Flat, Linear in enumeration order, Linear leads at 1 and Flat takes over at 2.
		/// Linear's second hit only ties at 2, so Flat is returned.
		/// </summary>
		public KeyframeCurveParametersData.KeyframeTangentRule GetPredominantTangentRuleIn()
		{
			KeyframeCurveParametersData.KeyframeTangentRule mostUsed = KeyframeCurveParametersData.KeyframeTangentRule.Cardinal;

			Dictionary<KeyframeCurveParametersData.KeyframeTangentRule, int> tangentRuleBins = new Dictionary<KeyframeCurveParametersData.KeyframeTangentRule, int>();
			tangentRuleBins.Add(mostUsed, 0);

			foreach (var key in channelIdToChannelDataDictionary.Keys)
			{
				KeyframeCurveParametersData.KeyframeTangentRule thisTangentRule = channelIdToChannelDataDictionary[key].CurveParameters.TangentRuleIn;

				if (!tangentRuleBins.ContainsKey(thisTangentRule))
				{
					tangentRuleBins.Add(thisTangentRule, 0);
				}

				tangentRuleBins[thisTangentRule]++;

				if (tangentRuleBins[thisTangentRule] > tangentRuleBins[mostUsed])
				{
					mostUsed = thisTangentRule;
				}
			}

			return mostUsed;
		}
		/// <summary>
		/// Same counting as GetPredominantTangentRuleIn, applied to TangentRuleOut.
		/// </summary>
		public KeyframeCurveParametersData.KeyframeTangentRule GetPredominantTangentRuleOut()
		{
			KeyframeCurveParametersData.KeyframeTangentRule mostUsed = KeyframeCurveParametersData.KeyframeTangentRule.Cardinal;

			Dictionary<KeyframeCurveParametersData.KeyframeTangentRule, int> tangentRuleBins = new Dictionary<KeyframeCurveParametersData.KeyframeTangentRule, int>();
			tangentRuleBins.Add(mostUsed, 0);

			foreach (var key in channelIdToChannelDataDictionary.Keys)
			{
				KeyframeCurveParametersData.KeyframeTangentRule thisTangentRule = channelIdToChannelDataDictionary[key].CurveParameters.TangentRuleOut;

				if (!tangentRuleBins.ContainsKey(thisTangentRule))
				{
					tangentRuleBins.Add(thisTangentRule, 0);
				}

				tangentRuleBins[thisTangentRule]++;

				if (tangentRuleBins[thisTangentRule] > tangentRuleBins[mostUsed])
				{
					mostUsed = thisTangentRule;
				}
			}

			return mostUsed;
		}

		/// <summary>
		/// Mode of TensionIn, counted like GetPredominantTangentRuleIn but seeded with 0, so an
		/// empty set returns 0. Bins use exact float equality, so values that differ only by
		/// rounding are counted separately.
		/// </summary>
		public float GetPredominantTensionIn()
		{
			float mostUsed = 0;

			Dictionary<float, int> tensionBins = new Dictionary<float, int>();
			tensionBins.Add(mostUsed, 0);

			foreach (var key in channelIdToChannelDataDictionary.Keys)
			{
				float thisTension = channelIdToChannelDataDictionary[key].CurveParameters.TensionIn;

				if (!tensionBins.ContainsKey(thisTension))
				{
					tensionBins.Add(thisTension, 0);
				}

				tensionBins[thisTension]++;

				if (tensionBins[thisTension] > tensionBins[mostUsed])
				{
					mostUsed = thisTension;
				}
			}

			return mostUsed;
		}
		/// <summary>
		/// Same as GetPredominantTensionIn, for TensionOut.
		/// </summary>
		public float GetPredominantTensionOut()
		{
			float mostUsed = 0;

			Dictionary<float, int> tensionBins = new Dictionary<float, int>();
			tensionBins.Add(mostUsed, 0);

			foreach (var key in channelIdToChannelDataDictionary.Keys)
			{
				float thisTension = channelIdToChannelDataDictionary[key].CurveParameters.TensionOut;

				if (!tensionBins.ContainsKey(thisTension))
				{
					tensionBins.Add(thisTension, 0);
				}

				tensionBins[thisTension]++;

				if (tensionBins[thisTension] > tensionBins[mostUsed])
				{
					mostUsed = thisTension;
				}
			}

			return mostUsed;
		}

		/// <summary>
		/// Same counting and seed of 0 as GetPredominantTensionIn, for EaseIn.
		/// </summary>
		public float GetPredominantEaseIn()
		{
			float mostUsed = 0;

			Dictionary<float, int> easeBins = new Dictionary<float, int>();
			easeBins.Add(mostUsed, 0);

			foreach (var key in channelIdToChannelDataDictionary.Keys)
			{
				float thisEase = channelIdToChannelDataDictionary[key].CurveParameters.EaseIn;

				if (!easeBins.ContainsKey(thisEase))
				{
					easeBins.Add(thisEase, 0);
				}

				easeBins[thisEase]++;

				if (easeBins[thisEase] > easeBins[mostUsed])
				{
					mostUsed = thisEase;
				}
			}

			return mostUsed;
		}
		/// <summary>
		/// Same as GetPredominantEaseIn, for EaseOut.
		/// </summary>
		public float GetPredominantEaseOut()
		{
			float mostUsed = 0;

			Dictionary<float, int> easeBins = new Dictionary<float, int>();
			easeBins.Add(mostUsed, 0);

			foreach (var key in channelIdToChannelDataDictionary.Keys)
			{
				float thisEase = channelIdToChannelDataDictionary[key].CurveParameters.EaseOut;

				if (!easeBins.ContainsKey(thisEase))
				{
					easeBins.Add(thisEase, 0);
				}

				easeBins[thisEase]++;

				if (easeBins[thisEase] > easeBins[mostUsed])
				{
					mostUsed = thisEase;
				}
			}

			return mostUsed;
		}

		public void Clear()
		{
			channelIdToChannelDataDictionary.Clear();
		}

		public void WriteXml(XmlWriter writer)
		{
			// Each channel becomes a Channel element whose ChannelId attribute holds the id and
			// whose only child is the KeyframeChannel root written by the shared serializer.
			foreach (var key in channelIdToChannelDataDictionary.Keys)
			{
				writer.WriteStartElement("Channel");
				writer.WriteAttributeString("ChannelId", key.ToString());

				KeyframeChannelDataSerializer.Serialize(writer, channelIdToChannelDataDictionary[key]);
				writer.WriteEndElement();
			}
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			reader.ReadStartElement();

			bool everHadChild = false;
			while (reader.IsStartElement("Channel"))
			{
				everHadChild = true;

				string idString = reader.GetAttribute("ChannelId");
				// A missing or empty id aborts loading with FileFormatException instead of
				// skipping the channel.
				if (string.IsNullOrEmpty(idString))
				{
					throw new System.IO.FileFormatException();
				}

				// Steps from the Channel start tag onto its child so Deserialize sees the
				// KeyframeChannel element; ReadEndElement below then consumes the Channel end tag.
				reader.Read();
				KeyframeChannelData keyframeChannel = (KeyframeChannelData)KeyframeChannelDataSerializer.Deserialize(reader);
				// A repeated ChannelId in the XML throws ArgumentException.
				channelIdToChannelDataDictionary.Add(idString, keyframeChannel);

				reader.ReadEndElement();
			}

			if (everHadChild)
			{
				reader.ReadEndElement();
			}
		}

		private readonly Dictionary<string, KeyframeChannelData> channelIdToChannelDataDictionary = new Dictionary<string, KeyframeChannelData>();

		/// <summary>
		/// Building an XmlSerializer is costly, so one instance is made per type and shared by
		/// every set.
		/// </summary>
		private readonly static XmlSerializer KeyframeChannelDataSerializer = new XmlSerializer(typeof(KeyframeChannelData));
	}
}
