using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.DataModel.Currents
{
    /// <summary>
    /// The project currents mapped into the animation copy of the document.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IAnimationCurrents : IWriteableCurrents, INotifyPropertyChanged
    {
    }
}
