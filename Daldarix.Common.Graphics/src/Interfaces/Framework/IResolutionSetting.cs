/*
 * Describes one resolution choice as a current size plus a list of allowed sizes; implementers
 * report property changes.
 */
using Daldarix.Common.Base.Types;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Framework
{
    [Obfuscation(Exclude = true)]
    public interface IResolutionSetting : INotifyPropertyChanged
    {
        Int2 CurrentResolution { get; set; }
        List<Int2> ResolutionOptions { get; }
        void RemoveOptionsGreaterThan(Int2 res);
    }
}
