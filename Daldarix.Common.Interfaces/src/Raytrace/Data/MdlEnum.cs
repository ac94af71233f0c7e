using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// Value of an MDL enum parameter: the chosen entry and the entries to choose from.
    /// </summary>
    [Serializable]
    public class MdlEnum : INotifyPropertyChanged, ICloneable
    {
        private string strRep;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public List<string> Entries { get; set; } = new List<string>();

        /// <summary>
        /// The chosen entry.
        /// </summary>
        public string StrRep
        {
            get { return strRep; }
            set
            {
                if (strRep == value) return;
                strRep = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StrRep)));
            }
        }

        public string ParamName { get; set; }

        /// <summary>
        /// Index of the chosen entry, -1 when it is not one of the entries.
        /// </summary>
        public int CurVal
        {
            get { return Entries.IndexOf(StrRep); }
        }

        public object Clone()
        {
            var clone = (MdlEnum)MemberwiseClone();
            clone.PropertyChanged = null;
            return clone;
        }

        public override bool Equals(object obj)
        {
            return obj is MdlEnum other && other.GetType() == GetType() && other.StrRep == StrRep && other.ParamName == ParamName;
        }

        public override int GetHashCode()
        {
            return StrRep?.GetHashCode() ?? 0;
        }
    }
}
