/*
 * Base for render output settings: cloning, XML and binary serialization, change notification,
 * comparison and handler unhooking.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    public interface IRenderOutputSettingsBase : ICloneable, IXmlSerializable, ISerializable, INotifyPropertyChanged
    {
        bool Compare(IRenderOutputSettingsBase settingObject);

        void UnhookHandlers();
    }
}
