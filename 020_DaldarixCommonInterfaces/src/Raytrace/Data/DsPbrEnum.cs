using System;
using System.Collections.Generic;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// Value of a DSPBR enum parameter: the chosen entry and the entries to choose from.
    /// </summary>
    [Serializable]
    public class DsPbrEnum
    {
        public List<string> Entries { get; set; } = new List<string>();

        /// <summary>
        /// The chosen entry.
        /// </summary>
        public string StrRep { get; set; }

        public string ParamName { get; set; }
    }
}
