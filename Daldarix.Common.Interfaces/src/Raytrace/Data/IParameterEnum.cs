/*
 * Describes a named, cloneable enum-style parameter with a list of entries and change
 * notification; CurVal is read-only through this interface.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    public interface IParameterEnum : INotifyPropertyChanged, ICloneable
    {
        List<string> Entries { get; set; }

        string StrRep { get; set; }

        int CurVal { get; }

        string ParamName { get; set; }
    }
}
