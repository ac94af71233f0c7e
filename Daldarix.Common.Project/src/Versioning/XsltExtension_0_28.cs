/*
 * XSLT extension object that carries a joint's special type from one part of the document to
 * another. StoreJointNodeJointType reads a joint element's Guid attribute and its SpecialType
 * child and records them in a per-instance dictionary. InsertJointNodeJointType later looks up a
 * JointGuid value and returns a new JointType fragment. For any given joint, the store call must
 * run on the same instance before the insert call.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Asset.Versioning;
using System.Xml.XPath;

namespace Daldarix.Common.Project.Versioning
{
    #region public class XsltExtension_0_28: IVersionConverterXslExtension

    public class XsltExtension_0_28: IVersionConverterXslExtension
    {
        #region Implementation of IVersionConverterXslExtension

        public Uri XmlNamespace
        {
            get
            {
                return new Uri("bsxsl:Extension_0_28");
            }
        }

        #endregion

        #region public XPathNavigator StoreJointNodeJointType(XPathNavigator xPathNavigator)

        public XPathNavigator StoreJointNodeJointType(XPathNavigator xPathNavigator)
        {
            // The Guid attribute must parse as a GUID, otherwise the Guid constructor throws
            // FormatException.
            Guid guid = new Guid(xPathNavigator.GetAttribute("Guid", string.Empty));

            xPathNavigator.MoveToChild("SpecialType", string.Empty);

            string jointTypeString = xPathNavigator.Value;

            // Indexer assignment means a repeated Guid overwrites the earlier type and does not
            // throw.
            jointNodeGuidToJointTypeStringDictionary[guid] = jointTypeString;

            // Moving back to the parent returns the navigator positioned on the joint element it
            // was given.
            xPathNavigator.MoveToParent();
            return xPathNavigator;
        }

        #endregion

        #region public XPathNavigator InsertJointNodeJointType(XPathNavigator xPathNavigator)

        public XPathNavigator InsertJointNodeJointType(XPathNavigator xPathNavigator)
        {
            xPathNavigator.MoveToChild("JointGuid", string.Empty);

            // If no joint with this Guid was stored earlier, the dictionary lookup below throws
            // KeyNotFoundException.
            Guid guid = new Guid(xPathNavigator.Value);

            // For example, a stored type of Hinge produces the fragment
            // <JointType>Hinge</JointType>.
            return XPathHelpers.BuildNavigatorFromXmlString(
                string.Format("<JointType>{0}</JointType>", jointNodeGuidToJointTypeStringDictionary[guid])
                );
        }

        #endregion

        /// <summary>
        /// State shared between the store and insert calls, keyed by joint Guid and holding the
        /// SpecialType text.
        /// </summary>
        readonly Dictionary<Guid, string> jointNodeGuidToJointTypeStringDictionary = new Dictionary<Guid, string>();
    }

    #endregion
}
