/*
 * XSLT extension object that rewrites a node by text substitution. It takes the node's full outer
 * XML, renames every StaticBodyPhysics occurrence and reparses the result into a new navigator.
 */
using System;
using Daldarix.Common.Asset.Versioning;
using System.Xml.XPath;
using System.Text.RegularExpressions;

namespace Daldarix.Common.Project.Versioning
{
    #region public class XsltExtension_27_01: IVersionConverterXslExtension

    public class XsltExtension_27_01: IVersionConverterXslExtension
    {
        #region Implementation of IVersionConverterXslExtension

        public Uri XmlNamespace
        {
            get
            {
                return new Uri("bsxsl:Extension_27_01");
            }
        }

        #endregion

        #region public XPathNavigator SetStaticUserPhysicsToNull(XPathNavigator nodePath)

        public XPathNavigator SetStaticUserPhysicsToNull(XPathNavigator nodePath)
        {
            // The pattern has no regex metacharacters, so it matches literally in any case, in
            // element names, attributes and text alike. For example, <staticBodyPhysics/> becomes
            // <NullUserPhysics/>.
            return XPathHelpers.BuildNavigatorFromXmlString(Regex.Replace(nodePath.OuterXml, "StaticBodyPhysics", "NullUserPhysics", RegexOptions.IgnoreCase));
        }

        #endregion
    }

    #endregion
}
