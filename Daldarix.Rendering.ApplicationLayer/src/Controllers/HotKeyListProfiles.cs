/*
 * Defines the XML-serialized data for keyboard shortcut profiles. A license set carries a license
 * flavor and version string plus a list of profiles, each profile holds a name, a lock flag, a
 * creation date and a list of command entries, and each entry maps a command identifier and
 * category to a key string. Command entries support edit transactions: BeginEdit snapshots the
 * entry through Clone, CancelEdit copies the snapshot back and EndEdit discards it. Of all the
 * properties here, only a profile's Name raises a change notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Controls;
using Daldarix.Common.Base.General;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    [XmlRoot("HotKeyProfile")]
    [Serializable]
    public class HotKeyCommandData : BindableObject, IEditableObject
    {
        /// <summary>
        /// Snapshot taken by BeginEdit and cleared by EndEdit or CancelEdit; XmlIgnore keeps it out
        /// of the saved file.
        /// </summary>
        [XmlIgnore] public HotKeyCommandData _cachedCopy;

        [XmlElement("category")]
        public HotKeyCategoryEnum Category { get; set; }

        [XmlElement("CommandIdentifier")]
        public string CommandIdentifier { get; set; }

        [XmlElement("Keys")]
        public string Keys { get; set; }

        /// <summary>
        /// Not serialized, so after deserialization this holds null.
        /// </summary>
        [XmlIgnore]
        public string IsEditable { get; set; }

        /// <summary>
        /// Not serialized either, so it is null after loading.
        /// </summary>
        [XmlIgnore]
        public string LocalizedText { get; set; }

        /// <summary>
        /// A second call before EndEdit or CancelEdit replaces the snapshot with the already edited
        /// values, so a later cancel only returns to that point.
        /// </summary>
        public void BeginEdit()
        {
            _cachedCopy = (HotKeyCommandData)Clone();
        }

        public void EndEdit()
        {
            _cachedCopy = null;
        }

        /// <summary>
        /// Restores all five properties from the snapshot, bypassing change notification because
        /// they are auto-properties; without a prior BeginEdit this only clears the snapshot.
        /// </summary>
        public void CancelEdit()
        {
            if (_cachedCopy != null)
            {
                Category = _cachedCopy.Category;
                CommandIdentifier = _cachedCopy.CommandIdentifier;
                Keys = _cachedCopy.Keys;
                IsEditable = _cachedCopy.IsEditable;
                LocalizedText = _cachedCopy.LocalizedText;
            }
            _cachedCopy = null;
        }

        /// <summary>
        /// The copy holds the same enum and immutable string values, so edits to either object do
        /// not affect the other; the snapshot field itself is not copied.
        /// </summary>
        public object Clone()
        {
            return new HotKeyCommandData
            {
                Category = Category,
                CommandIdentifier = CommandIdentifier,
                Keys = Keys,
                IsEditable = IsEditable,
                LocalizedText = LocalizedText
            };
        }
    }

    /// <summary>
    /// The root element name is the one XmlSerializer gives a List&lt;HotKeyProfileLicenseSet&gt;,
    /// which is also the type the embedded stock resource is read as.
    /// </summary>
    [XmlRoot("ArrayOfHotKeyProfileLicenseSet")]
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class HotKeyProfileLicenseSet : BindableObject
    {
        private string version;

        [XmlAttribute("LicenseFlavor")]
        public string LicenseFlavor { get; set; }

        [XmlAttribute("Version")]
        public string Version
        {
            get { return version; }
            set
            {
                version = value;
            }
        }

        /// <summary>
        /// With XmlElement on a list, each profile is written as a repeated HotKeyProfile element
        /// directly under the root, with no wrapping element.
        /// </summary>
        [XmlElement("HotKeyProfile")]
        public List<HotKeyProfile> HotKeyProfiles;
    }

    [XmlRoot("HotKeyProfileLicenseSet")]
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class HotKeyProfile : BindableObject, ISmartComboBoxItem
    {
        /// <summary>
        /// Backing field for Name, which is the only property here that notifies on change.
        /// </summary>
        private string name;

        /// <summary>
        /// Command entries appear as repeated HotKeyCommandData elements directly inside the
        /// profile element.
        /// </summary>
        [XmlElement("HotKeyCommandData")]
        public List<HotKeyCommandData> HotKeyCommandDataCollection;

        private bool locked;

        private DateTime creationdate;

        public string Name
        {
            get { return name; }
            set
            {
                // Notifies only on an actual change, so assigning the same name raises nothing.
                if (name != value)
                {
                    name = value;
                    RaiseThisPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Locked and CreationDate are plain accessors without notification, and they are still
        /// serialized as public read/write properties.
        /// </summary>
        public bool Locked
        {
            get { return locked; }
            set { locked = value; }
        }

        public DateTime CreationDate
        {
            get { return creationdate; }
            set { creationdate = value; }
        }
    }
}
