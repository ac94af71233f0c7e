/*
 * A named UV set keeps one UvModeData per UvMode value, indexed by the mode's number, plus the
 * selected mode. Channel and CurrentUvData act on the entry for that mode. Equality compares name,
 * mode and every entry. Clone builds a fresh set and copies the name, the mode and each entry's
 * channel.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class UvSet : ICloneable
    {
        public UvSet()
        {
            Array enumArray = Enum.GetValues(typeof(UvMode));
            // Indexing by (int)value needs UvMode's values to run from 0 to length - 1 without
            // gaps.
            UvData = new UvModeData[enumArray.Length];

            foreach (UvMode value in enumArray)
                UvData[(int)value] = new UvModeData() { UvMode = value };
        }

        public string Name { get; set; }
        public UvModeData[] UvData { get; set; }
        public UvMode UvMode { get; set; }

        /// <summary>
        /// Channel is left out of XML, since the same value is already serialized within UvData.
        /// </summary>
        [XmlIgnore]
        public int Channel { get { return UvData[(int)UvMode].Channel; } set { UvData[(int)UvMode].Channel = value; } }

        public UvModeData CurrentUvData { get { return UvData[(int)UvMode]; } }

        public override bool Equals(object obj)
        {
            UvSet set = obj as UvSet;

            if (set == null)
                return false;

            // Name must be non-null here and in GetHashCode. UvData is compared entry by entry, in
            // order, using UvModeData.Equals.
            return Name.Equals(set.Name, StringComparison.Ordinal) && UvMode == set.UvMode && UvData.SequenceEqual<UvModeData>(set.UvData);
        }

        public override int GetHashCode()
        {
            int hash = Name.GetHashCode() * 17 + UvMode.GetHashCode() * 17;

            foreach (UvModeData emd in UvData)
            {
                hash += emd.GetHashCode() * 17;
            }

            return hash;
        }

        public object Clone()
        {
            UvSet set = new UvSet();

            set.Name = this.Name;
            set.UvMode = this.UvMode;

            // The new set's constructor has already built one entry per mode with the same length
            // and order, so only each Channel needs copying.
            for (int i = 0; i < UvData.Length; i++)
                set.UvData[i].Channel = UvData[i].Channel;
            
            return set;
        }
    }

    [Serializable]
    public class UvModeData
    {
        /// <summary>
        /// Channels start at -1 until set.
        /// </summary>
        public int Channel { get; set; } = -1;
        public UvMode UvMode { get; set; }

        public override bool Equals(object obj)
        {
            UvModeData emd = obj as UvModeData;
            if (emd == null)
                return false;

            return Channel == emd.Channel && UvMode == emd.UvMode;
        }

        public override int GetHashCode()
        {
            return UvMode.GetHashCode() * 17 + Channel.GetHashCode();
        }
    }

}
