// Stand-in for MindTouch Dream (MindTouch.Xml): an XML document or a selection of its nodes, built with a Start/End cursor and read with XPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace MindTouch.Xml
{
    public class XDoc : IEnumerable<XDoc>
    {
        private readonly XmlNode[] nodes;
        private readonly int index;
        private XmlNode cursor;

        public XDoc(string name)
        {
            var document = new XmlDocument();
            var root = document.CreateElement(name);
            document.AppendChild(root);
            nodes = new XmlNode[] { root };
            cursor = root;
        }

        public XDoc(XDoc doc)
        {
            var document = new XmlDocument();
            if (doc != null && !doc.IsEmpty)
            {
                document.AppendChild(document.ImportNode(doc.Node, true));
            }
            nodes = document.DocumentElement == null ? new XmlNode[0] : new XmlNode[] { document.DocumentElement };
            cursor = document.DocumentElement;
        }

        internal XDoc(XmlDocument document)
            : this(document.DocumentElement == null ? new XmlNode[0] : new XmlNode[] { document.DocumentElement }, 0)
        {
        }

        private XDoc(XmlNode[] nodes, int index)
        {
            this.nodes = nodes;
            this.index = index;
            cursor = Node;
        }

        private XmlNode Node
        {
            get { return index < nodes.Length ? nodes[index] : null; }
        }

        public bool IsEmpty
        {
            get { return Node == null; }
        }

        public XDoc Root
        {
            get { return IsEmpty ? this : new XDoc(new XmlNode[] { Node.OwnerDocument.DocumentElement }, 0); }
        }

        public XDoc Next
        {
            get { return new XDoc(nodes, index + 1); }
        }

        public XDoc this[string xpath]
        {
            get
            {
                if (IsEmpty)
                {
                    return this;
                }
                var selected = new List<XmlNode>();
                foreach (XmlNode node in Node.SelectNodes(xpath))
                {
                    selected.Add(node);
                }
                return new XDoc(selected.ToArray(), 0);
            }
        }

        public string AsInnerText
        {
            get { return Node?.InnerText; }
        }

        public string AsText
        {
            get { return Node?.InnerText; }
        }

        public XmlNode AsXmlNode
        {
            get { return Node; }
        }

        public int? AsInt
        {
            get { return int.TryParse(AsInnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : (int?)null; }
        }

        public long? AsLong
        {
            get { return long.TryParse(AsInnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : (long?)null; }
        }

        public bool? AsBool
        {
            get { return bool.TryParse(AsInnerText, out var value) ? value : (bool?)null; }
        }

        public DateTime? AsDate
        {
            get { return DateTime.TryParse(AsInnerText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value) ? value : (DateTime?)null; }
        }

        public XDoc Start(string name)
        {
            var element = cursor.OwnerDocument.CreateElement(name);
            cursor.AppendChild(element);
            cursor = element;
            return this;
        }

        public XDoc End()
        {
            if (cursor != Node)
            {
                cursor = cursor.ParentNode;
            }
            return this;
        }

        public XDoc Value(object value)
        {
            var text = ToText(value);
            if (!string.IsNullOrEmpty(text))
            {
                cursor.AppendChild(cursor.OwnerDocument.CreateTextNode(text));
            }
            return this;
        }

        public XDoc Attr(string name, object value)
        {
            ((XmlElement)cursor).SetAttribute(name, ToText(value) ?? string.Empty);
            return this;
        }

        public XDoc Add(XDoc doc)
        {
            if (doc != null && !doc.IsEmpty)
            {
                cursor.AppendChild(cursor.OwnerDocument.ImportNode(doc.Node, true));
            }
            return this;
        }

        public XDoc ReplaceValue(object value)
        {
            if (Node is XmlAttribute attribute)
            {
                attribute.Value = ToText(value) ?? string.Empty;
            }
            else if (Node != null)
            {
                Node.InnerText = ToText(value) ?? string.Empty;
            }
            return this;
        }

        public void Save(string path)
        {
            Save(path, false);
        }

        public void Save(string path, bool indent)
        {
            File.WriteAllText(path, ToXml(indent), new UTF8Encoding(false));
        }

        public string ToPrettyString()
        {
            return ToXml(true);
        }

        internal string ToXml(bool indent)
        {
            if (IsEmpty)
            {
                return string.Empty;
            }
            var builder = new StringBuilder();
            var settings = new XmlWriterSettings { Indent = indent, OmitXmlDeclaration = true };
            using (var writer = XmlWriter.Create(builder, settings))
            {
                Node.WriteTo(writer);
            }
            return builder.ToString();
        }

        public IEnumerator<XDoc> GetEnumerator()
        {
            for (int i = 0; i < nodes.Length; i++)
            {
                yield return new XDoc(nodes, i);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal static string ToText(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string text:
                    return text;
                case bool flag:
                    return flag ? "true" : "false";
                case byte[] bytes:
                    return Convert.ToBase64String(bytes);
                case DateTime date:
                    return date.ToString("o", CultureInfo.InvariantCulture);
                case TimeSpan span:
                    return span.ToString();
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }
}
