/*
 * Helpers that read, query and edit XML, plus a TimeSpan wrapper that serializes as XML text. The
 * XML comes either as a string of markup or as a file path. String helpers parse through
 * ConvertToXmlDocument, while path helpers load with ReadXmlDocument and write back with
 * XmlDocument.Save. Methods that take an already loaded XmlDocument leave saving to the caller,
 * for example through Save. Tag lookups use GetElementsByTagName and act on one match chosen by
 * index, while the XmlNode helpers take XPath expressions evaluated relative to the node.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Daldarix.Common.Base.General
{
    [Obfuscation(Exclude = true)]
    public static class XmlExtensions
    {
        /// <summary>
        /// The string is parsed by ConvertToXmlDocument, so it must hold XML markup rather than a
        /// file location.
        /// </summary>
        public static XmlNodeList GetNodesByTagName(this string path, string tagname)
        {
            return ConvertToXmlDocument(path).GetElementsByTagName(tagname);
        }

        public static string GetCDatafromTag(this string xmlContent, string tagName)
        {
            // Only the first element with the tag is read, and its first child is cast to a CDATA
            // section, so whitespace or text before the CDATA makes the cast throw.
            XmlCDataSection cDataSection = (XmlCDataSection)ConvertToXmlDocument(xmlContent).GetElementsByTagName(tagName)[0].ChildNodes[0];
           

            return cDataSection.Data;
        }

        public static void SetAttributeValue(this string path, XmlDocument xDoc, string tagname, string attributename, string attributevalue, int index)
        {
            // The index counts matching elements in document order across the whole document, and
            // the change stays in xDoc until the caller saves it.
            XmlNode inner = xDoc.GetElementsByTagName(tagname)[index];

            if (inner.Attributes != null)
            {
                // The attribute must already exist on the element, because the indexer is read and
                // its Value set rather than an attribute being created.
                inner.Attributes[attributename].Value = attributevalue;
            }
        }

        public static void SetChildAttributeValue(this string path, XmlDocument xDoc, string tagname, string attributename, string attributevalue, int nodeIndex, int childNodeIndex)
        {
            XmlNode inner = xDoc.GetElementsByTagName(tagname)[nodeIndex];
            // Only the child at childNodeIndex is changed, and the text goes into that child's
            // first element named "value".
            for (int i = 0; i < inner.ChildNodes.Count; i++)
            {
                if (i == childNodeIndex)
                {
                    inner.ChildNodes[i]["value"].InnerText = attributevalue;

                }

            }
            // The edited document overwrites the file at path.
            xDoc.Save(path);

        }
        public static void AddEntry(this string path, string tagname, string elementName, Dictionary<string, string> attributes)
        {

            XmlDocument xDoc = path.ReadXmlDocument();

            XmlNodeList elements = xDoc.GetElementsByTagName(tagname);
            // The first matching element must already have a child; otherwise nothing is inserted
            // and the file is not saved.
            if (elements.Count > 0 && elements[0].ChildNodes.Count>0)
            {
                XmlElement node = xDoc.CreateElement(elementName);

                foreach (var attrib in attributes)
                {
                    node.SetAttribute(attrib.Key, attrib.Value);
                }

                var sampleChild = elements[0].ChildNodes[elements[0].ChildNodes.Count - 1];

                // Inserting after the current last child places the new element at the end of the
                // element's children.
                elements[0].InsertAfter(node, sampleChild);




                xDoc.Save(path);
            }

        }

        public static XmlElement AddElement(this string path, XmlDocument xDoc, string tagname, string elementName, Dictionary<string, string> attributes)
        {

            

            XmlNodeList elements = xDoc.GetElementsByTagName(tagname);
            if (elements.Count > 0)
            {
                // Only the first element with the tag receives the new child, and the document is
                // not saved here.
                return path.AddElement(elements[0] as XmlElement, elementName, attributes);
                
            }

            return null;
        }

        public static XmlElement AddElement(this string path, XmlElement sourceElement, string childElementName, Dictionary<string, string> attributes)
        {
            // The child is created by the source's own document so it can be inserted into that
            // tree.
            XmlElement childElement = sourceElement.OwnerDocument.CreateElement(childElementName);

            foreach (var attrib in attributes)
            {
                childElement.SetAttribute(attrib.Key, attrib.Value);
            }

            var sampleChild = sourceElement.ChildNodes[sourceElement.ChildNodes.Count - 1];

            sourceElement.InsertAfter(childElement, sampleChild);

            return childElement;
        }

        public static void SetElementInnerText(this string path,string nodeName, string innerText)
        {

            XmlDocument xDoc = path.ReadXmlDocument();

            // The first child node of the first match gets the text, so for <name>old</name> the
            // text node "old" is replaced, and the file is then rewritten.
            xDoc.GetElementsByTagName(nodeName)[0].ChildNodes[0].InnerText = innerText;

            xDoc.Save(path);
        }

        public static XmlDocument ReadXmlDocument(this string path)
        {
            XmlDocument xDoc = new XmlDocument();

            xDoc.Load(path);

            return xDoc;
        }

        public static void Save(this string path, XmlDocument xDoc)
        {
            xDoc.Save(path);
        }


        private static XmlDocument ConvertToXmlDocument(string xmlContent)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlContent);

            return doc;
        }

        public static bool SetInnerText(this XmlNode xml, string path, string text)
        {
            var node = xml.SelectSingleNode(path);
            if (node != null)
            {
                // A null text is stored as an empty string, so the node still counts as found and
                // true is returned.
                node.InnerText = text ?? "";
                return true;
            }
            return false;
        }

        public static string GetInnerText(this XmlNode xml, string path)
        {
            var node = xml.SelectSingleNode(path);
            if (node == null)
                return null;
            return node.InnerText;
        }

        public static int DeleteAll(this XmlNode xml, string path)
        {
            // Each node matched by the XPath whose parent is not null is removed, and the count of
            // removals is returned, e.g. three matched items give 3.
            var nodes = xml.SelectNodes(path);
            if (nodes == null)
                return 0;
            var result = 0;
            foreach (XmlNode node in nodes)
            {
                var parent = node.ParentNode;
                if (parent != null)
                {
                    parent.RemoveChild(node);
                    result++;
                }
            }
            return result;
        }
    }


    /// <summary>
    /// XmlSerializer writes the wrapped value through Value as element text in XmlConvert duration
    /// form, e.g. 90 minutes becomes "PT1H30M".
    /// </summary>
    public class XmlTimeSpan
    {
        TimeSpan _timeSpan;

        public XmlTimeSpan() : this(TimeSpan.Zero)
        {
            
        }
        public XmlTimeSpan(TimeSpan input)
        { 
            this._timeSpan = input; 
        }

        public static implicit operator TimeSpan(XmlTimeSpan input)
        { 
            // A null wrapper converts to TimeSpan.Zero instead of throwing.
            return input == null?TimeSpan.Zero:input._timeSpan; 
        }

        public TimeSpan ToTimeSpan()
        {
            return _timeSpan;
        }
        public static implicit operator XmlTimeSpan(TimeSpan input)
        { 
            return new XmlTimeSpan(input); 
        }

        public void FromTimeSpan(TimeSpan input)
        {
            _timeSpan = input;
        }
        [XmlText]
        public string Value
        {
            get { return XmlConvert.ToString(_timeSpan);}
            // Text that is not a valid XML duration makes XmlConvert throw during deserialization.
            set { _timeSpan = XmlConvert.ToTimeSpan(value); }
        }
    }

}
