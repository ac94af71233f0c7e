using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// Value of an MDL enum parameter: the chosen entry and the entries to choose from.
    /// </summary>
    [Serializable]
    public class MdlEnum : IParameterEnum
    {
        private string strRep;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public List<string> Entries { get; set; } = new List<string>();

        public string StrRep
        {
            get { return strRep; }
            set
            {
                strRep = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StrRep)));
            }
        }

        public int CurVal => Entries.IndexOf(strRep);

        public string ParamName { get; set; }

        public object Clone()
        {
            return new MdlEnum { Entries = new List<string>(Entries), strRep = strRep, ParamName = ParamName };
        }
    }
}
