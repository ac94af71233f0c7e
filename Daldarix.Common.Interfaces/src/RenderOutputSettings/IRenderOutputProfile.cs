/*
 * Render output profile wrapping one IRenderOutputSettings. It can be compared with another
 * profile, serialized, cloned with Guids, watched for changes, and have its handlers unhooked.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Daldarix.Common.Interfaces.Controls;

namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    public interface IRenderOutputProfile : ISmartComboBoxItem, ICloneableWithGuids, ISerializable, INotifyPropertyChanged
    {
        IRenderOutputSettings Settings { get; }

        string UniqueAndOrderedId { get; }

        bool Compare(IRenderOutputProfile other);

        void UnhookHandlers();
    }
}
