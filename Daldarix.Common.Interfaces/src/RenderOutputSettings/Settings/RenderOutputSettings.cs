/*
 * Holds every setting of a render job and keeps them as one XML tree, which also drives cloning,
 * comparison, XmlSerializer support and binary serialization. ToElement builds the tree by
 * reflection over the public properties and recurses into each sub-settings object. ReadElement
 * walks such a tree back onto an existing instance by matching element names to property names.
 * Clone, Compare, WriteXml and GetObjectData all go through ToElement, and ReadXml, the
 * serialization constructor and Clone go through ReadElement. A property therefore round-trips
 * only if ToText writes text that FromText can parse back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.RenderOutputSettings.Settings
{
    /// <summary>
    /// The settings of a render job. In XML each property is an element of its name, each
    /// sub-settings object an element holding its own properties, a Guid list one "guid" element per
    /// item and ThumbnailResolution the attributes X and Y.
    /// </summary>
    [Serializable]
    [XmlRoot("RenderOutputSettings")]
    public class RenderOutputSettings : IRenderOutputSettings
    {
        /// <summary>
        /// Needed because declaring the serialization constructor removes the implicit
        /// parameterless one, and both Clone and XmlSerializer create instances through it.
        /// </summary>
        public RenderOutputSettings()
        {
        }

        /// <summary>
        /// Rebuilds the object from the string that GetObjectData stored under "Xml". Field
        /// initializers have already set the defaults, so any element missing from the string keeps
        /// its default.
        /// </summary>
        protected RenderOutputSettings(SerializationInfo info, StreamingContext context)
        {
            ReadElement(XElement.Parse(info.GetString("Xml")), this);
        }

        /// <summary>
        /// An event is not a property, so ToElement never writes it and Clone never copies its
        /// subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public RenderOutputCaptureMode CaptureMode { get; set; } = RenderOutputCaptureMode.Image;

        /// <summary>
        /// The sub-settings are get-only, so ReadElement fills these instances in place instead of
        /// replacing them.
        /// </summary>
        public IRenderOutputAnimationSettings AnimationSettings { get; } = new RenderOutputAnimationSettings();
        public IRenderOutputMediaSettings MediaSettings { get; } = new RenderOutputMediaSettings();
        public IRenderOutputOutputSettings OutputSettings { get; } = new RenderOutputOutputSettings();
        public IRenderOutputQualitySettings QualitySettings { get; } = new RenderOutputQualitySettings();
        public IRenderOutputSizeSettings SizeSettings { get; } = new RenderOutputSizeSettings();
        public IRenderOutputInteractiveSettings InteractiveSettings { get; } = new RenderOutputInteractiveSettings();

        public float FrameComplexityEstimate { get; set; }
        public float AnimationTime { get; set; }
        public string Filename { get; set; }
        public string ProjectName { get; set; }
        public bool DeleteFileWhenComplete { get; set; }
        public RenderEngine RenderEngine { get; set; } = RenderEngine.Stellar;
        public string ClusterHeadNode { get; set; }
        public string MaterialsFile { get; set; }
        public string MaterialsLocation { get; set; }
        public string MaterialsTarget { get; set; }
        public bool EnableFinalThumbnail { get; set; }
        /// <summary>
        /// Written as X and Y attributes rather than as text, for example X="128" Y="72" for this
        /// default.
        /// </summary>
        public Int2 ThumbnailResolution { get; set; } = new Int2(128, 72);
        public RenderLocation RenderLocation { get; set; } = RenderLocation.Local;
        public float AnimationFramesPerSecond { get; set; } = 60;
        public float UpdateInterval { get; set; } = 10;
        public RenderApplication RenderApplication { get; set; } = RenderApplication.Visualize;
        public TilingStrategy TilingStrategy { get; set; } = TilingStrategy.Default;
        public bool OverwriteExistingOutput { get; set; }

        /// <summary>
        /// Returns the live sub-settings object, not a copy. Any value outside the six cases
        /// throws.
        /// </summary>
        public IRenderOutputSubSettings GetSubSettings(RenderOutputSubSettingsType subSettings)
        {
            switch (subSettings)
            {
                case RenderOutputSubSettingsType.Media: return MediaSettings;
                case RenderOutputSubSettingsType.Size: return SizeSettings;
                case RenderOutputSubSettingsType.Quality: return QualitySettings;
                case RenderOutputSubSettingsType.Output: return OutputSettings;
                case RenderOutputSubSettingsType.Animation: return AnimationSettings;
                case RenderOutputSubSettingsType.Interactive: return InteractiveSettings;
                default: throw new ArgumentOutOfRangeException(nameof(subSettings));
            }
        }

        /// <summary>
        /// A deep copy made by a round trip through XML. Nested sub-settings and Guid lists end up
        /// in the clone's own objects, and PropertyChanged subscribers are not carried over. Null
        /// properties are not written, so they stay null in the clone as well.
        /// </summary>
        public object Clone()
        {
            var clone = new RenderOutputSettings();
            ReadElement(ToElement(), clone);
            return clone;
        }

        /// <summary>
        /// Equal only to another RenderOutputSettings with identical XML. A null string and an
        /// empty one therefore differ, because a null property produces no element at all.
        /// </summary>
        public bool Compare(IRenderOutputSettingsBase settingObject)
        {
            return settingObject is RenderOutputSettings other && XNode.DeepEquals(ToElement(), other.ToElement());
        }

        public void UnhookHandlers()
        {
            PropertyChanged = null;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// The reader sits on the wrapping element, and XNode.ReadFrom consumes that whole element,
        /// as IXmlSerializable.ReadXml requires.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            ReadElement((XElement)XNode.ReadFrom(reader), this);
        }

        /// <summary>
        /// Writes only the child elements, because the serializer writes the wrapping element
        /// itself.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (var element in ToElement().Elements())
            {
                element.WriteTo(writer);
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Xml", ToElement().ToString(SaveOptions.DisableFormatting));
        }

        private XElement ToElement()
        {
            return WriteElement("RenderOutputSettings", this);
        }

        /// <summary>
        /// Used recursively: for a sub-settings object, name is that object's property name on its
        /// parent. A Guid list becomes one "guid" child per id, so two cameras give &lt;Cameras&gt;
        /// with two &lt;guid&gt; children.
        /// </summary>
        private static XElement WriteElement(string name, object settings)
        {
            var element = new XElement(name);
            foreach (var property in settings.GetType().GetProperties())
            {
                var value = property.GetValue(settings);
                // Skipping nulls means reading the XML later leaves the target's current value
                // untouched.
                if (value == null)
                    continue;

                // The checks go by the runtime value, so sub-settings and lists are caught before
                // the fallback turns everything else into text.
                if (value is IRenderOutputSubSettings)
                    element.Add(WriteElement(property.Name, value));
                else if (value is List<Guid> guids)
                    element.Add(new XElement(property.Name, guids.Select(guid => new XElement("guid", guid))));
                else if (value is Int2 int2)
                    element.Add(new XElement(property.Name, new XAttribute("X", int2.X), new XAttribute("Y", int2.Y)));
                else
                    element.Add(new XElement(property.Name, ToText(value)));
            }

            return element;
        }

        /// <summary>
        /// Elements without a matching property, and empty ones, leave the value as it is.
        /// </summary>
        private static void ReadElement(XElement element, object settings)
        {
            foreach (var child in element.Elements())
            {
                // Elements with unknown names are skipped, so XML that carries other properties
                // still loads.
                var property = settings.GetType().GetProperty(child.Name.LocalName);
                if (property == null)
                    continue;

                // The branch is chosen by the current value, which lets get-only sub-settings and
                // lists be filled in place.
                var value = property.GetValue(settings);
                if (value is IRenderOutputSubSettings)
                {
                    ReadElement(child, value);
                }
                else if (value is List<Guid> guids)
                {
                    // Clearing first makes the list match the XML rather than add to existing ids.
                    // An empty element therefore gives an empty list, and a malformed id makes
                    // Guid.Parse throw.
                    guids.Clear();
                    guids.AddRange(child.Elements().Select(guid => Guid.Parse(guid.Value)));
                }
                else if (property.PropertyType == typeof(Int2))
                {
                    // Reads back the X and Y attributes that WriteElement wrote for this type.
                    property.SetValue(settings, new Int2((int)child.Attribute("X"), (int)child.Attribute("Y")));
                }
                else if (property.CanWrite && (child.Value.Length > 0 || property.PropertyType == typeof(string)))
                {
                    // Reached only for settable properties. An empty non-string element is
                    // skipped, so the current value stays instead of failing to parse, while an
                    // empty string element sets the property to "".
                    property.SetValue(settings, FromText(child.Value, property.PropertyType));
                }
            }
        }

        /// <summary>
        /// Uses XmlConvert wherever it has a form, so FromText can read the value back in any
        /// culture. For example, one minute as a TimeSpan becomes "PT1M" and true becomes "true".
        /// Enums are written by name. Other numbers such as uint and long are written with the
        /// invariant culture, so 60000 stays "60000".
        /// </summary>
        private static string ToText(object value)
        {
            switch (value)
            {
                case bool b: return XmlConvert.ToString(b);
                case float f: return XmlConvert.ToString(f);
                case double d: return XmlConvert.ToString(d);
                case TimeSpan t: return XmlConvert.ToString(t);
                case Enum e: return e.ToString();
                case IFormattable x: return x.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        /// <summary>
        /// Mirrors ToText, so each type is parsed with the matching call. Enum.Parse is
        /// case-sensitive and throws on an unknown name. Everything else goes through
        /// Convert.ChangeType, so "60000" becomes a long for RenderMilliseconds.
        /// </summary>
        private static object FromText(string text, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(bool)) return XmlConvert.ToBoolean(text);
            if (type == typeof(float)) return XmlConvert.ToSingle(text);
            if (type == typeof(double)) return XmlConvert.ToDouble(text);
            if (type == typeof(TimeSpan)) return XmlConvert.ToTimeSpan(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
