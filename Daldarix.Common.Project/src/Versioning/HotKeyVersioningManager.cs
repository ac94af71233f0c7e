using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Asset.Streams;

namespace Daldarix.Common.Project.Versioning
{
    public class HotKeyVersioningManager: Daldarix.Common.Asset.Versioning.VersioningManager, IHotKeyVersioningManager
    {
        /// <summary>
        /// Stored format version that HotKeyVersioningManager reports as current. It is compared
        /// against a profile's own version to decide which converters in the chain must run.
        /// </summary>
        public static float CurrentVersion
        {
            get { return 33; }
        }

        /// <summary>
        /// Registers one converter per version step. Each step's "from" must equal the previous
        /// step's "to", so an old file is carried forward one stylesheet at a time. A gap or
        /// mismatch in the chain leaves files at that version without a path forward.
        /// </summary>
        public HotKeyVersioningManager() : base()
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The first step starts at 0 so that profiles saved with no version, or the earliest
            // one, enter the chain here. The resource names must match the embedded .xslt files
            // exactly, because they are looked up in this assembly by name.
            Daldarix.Common.Asset.Versioning.VersionConverterXsl vcXsl0_27_01 = new Daldarix.Common.Asset.Versioning.VersionConverterXsl(0, 27.01f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.HotKey_00-27_01.xslt"));
            base.AddVersionConverter(vcXsl0_27_01);

            Daldarix.Common.Asset.Versioning.VersionConverterXsl vcXsl27_01_27_02 = new Daldarix.Common.Asset.Versioning.VersionConverterXsl(27.01f, 27.02f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.HotKey_27_01-27_02.xslt"));
            base.AddVersionConverter(vcXsl27_01_27_02);

            Daldarix.Common.Asset.Versioning.VersionConverterXsl vcXsl27_02_28_00 = new Daldarix.Common.Asset.Versioning.VersionConverterXsl(27.02f, 28.00f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.HotKey_27_02-28_00.xslt"));
            base.AddVersionConverter(vcXsl27_02_28_00);

            Daldarix.Common.Asset.Versioning.VersionConverterXsl vcXsl28_00_28_01 = new Daldarix.Common.Asset.Versioning.VersionConverterXsl(28.00f, 28.01f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.HotKey_28_00-28_01.xslt"));
            base.AddVersionConverter(vcXsl28_00_28_01);

            Daldarix.Common.Asset.Versioning.VersionConverterXsl vcXsl28_01_29_00 = new Daldarix.Common.Asset.Versioning.VersionConverterXsl(28.01f, 29.00f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.HotKey_28_01-29_00.xslt"));
            base.AddVersionConverter(vcXsl28_01_29_00);

            Daldarix.Common.Asset.Versioning.VersionConverterXsl vcXsl29_00_30_00 = new Daldarix.Common.Asset.Versioning.VersionConverterXsl(29.00f, 30.00f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.HotKey_29_00-30_00.xslt"));
            base.AddVersionConverter(vcXsl29_00_30_00);

            Daldarix.Common.Asset.Versioning.VersionConverterXsl vcXsl30_00_31_00 = new Daldarix.Common.Asset.Versioning.VersionConverterXsl(30.00f, 31.00f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.HotKey_30_00-31_00.xslt"));
            base.AddVersionConverter(vcXsl30_00_31_00);

            Daldarix.Common.Asset.Versioning.VersionConverterXsl vcXsl31_00_31_01 = new Daldarix.Common.Asset.Versioning.VersionConverterXsl(31.00f, 31.01f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.HotKey_31_00-31_01.xslt"));
            // Only this step needs code beyond plain XSLT. The stylesheet calls
            // AddManipulationHotkeys through the namespace given by
            // HotKeyXsltExtension_31_01.XmlNamespace, so that URI must stay in step with the
            // stylesheet's namespace declaration.
            vcXsl31_00_31_01.AddExtensionObject(new HotKeyXsltExtension_31_01());
            base.AddVersionConverter(vcXsl31_00_31_01);

            Daldarix.Common.Asset.Versioning.VersionConverterXsl vcXsl31_01_32_00 = new Daldarix.Common.Asset.Versioning.VersionConverterXsl(31.01f, 32.00f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.HotKey_31_01-32_00.xslt"));
            base.AddVersionConverter(vcXsl31_01_32_00);

            Daldarix.Common.Asset.Versioning.VersionConverterXsl vcXsl32_00_33_00 = new Daldarix.Common.Asset.Versioning.VersionConverterXsl(32.00f, 33.00f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.HotKey_32_00-33_00.xslt"));
            base.AddVersionConverter(vcXsl32_00_33_00);

            // This step targets 34, which is above CurrentVersion (33).
            Daldarix.Common.Asset.Versioning.VersionConverterXsl vcXsl33_00_34_00 = new Daldarix.Common.Asset.Versioning.VersionConverterXsl(33.00f, 34.00f, new ResourceStreamProvider(assembly, "Daldarix.Common.Project.Versioning.HotKey_33_00-34_00.xslt"));
            base.AddVersionConverter(vcXsl33_00_34_00);
        }
    }


    /// <summary>
    /// XSLT extension for the 31.00 to 31.01 hotkey step. It adds the Move, Rotate and Scale
    /// selection commands to a profile that has none of them.
    /// </summary>
    public class HotKeyXsltExtension_31_01 : Daldarix.Common.Asset.Versioning.IVersionConverterXslExtension
    {
        /// <summary>
        /// Must match the namespace the 31.01 stylesheet binds to this object. If it differs, the
        /// stylesheet's calls no longer resolve.
        /// </summary>
        public Uri XmlNamespace { get { return new Uri("bsxsl:Extension_31_01"); } }

        /// <summary>
        /// Works on a private copy of the profile, made by parsing OuterXml, and returns a new
        /// navigator built from the copy. Edits never reach the caller's tree, so the stylesheet
        /// must take the returned node. If the profile already names any one of the three
        /// manipulation commands, it comes back unchanged.
        /// </summary>
        public System.Xml.XPath.XPathNavigator AddManipulationHotkeys(System.Xml.XPath.XPathNavigator hotkeyProfileNode)
        {
            System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
            // The copy's first child is taken as the profile root when the new entries are
            // appended below. A leading XML declaration or comment in OuterXml would move them
            // elsewhere.
            xmldoc.LoadXml(hotkeyProfileNode.OuterXml);

            // track whether the keys have already been in use and if so,
            // be sure to map over (all) of their associated manipulation commands...
            List<string> knownKeyMappings = new List<string>();

            // If even one of the three commands is present, no defaults are added. This keeps a
            // profile that the user already edited from getting duplicates.
            var manipulationCommands = from System.Xml.XmlNode n in xmldoc.GetElementsByTagName("CommandIdentifier")
                                       where n.InnerText == "ManipulationMoveSelection" || n.InnerText == "ManipulationRotateSelection" || n.InnerText == "ManipulationScaleSelection" 
                                       select n;
            if (manipulationCommands.Any() == false)
            {
                // check what keys are already mapped so that only available keys will be applied...
                foreach (System.Xml.XmlNode hotkeyMapping in xmldoc.GetElementsByTagName("HotKeyCommandData"))
                {
                    // Only the Keys children are checked. A case-insensitive match on G, R or E
                    // marks that key as already taken.
                    foreach (System.Xml.XmlNode keysInfo in hotkeyMapping.ChildNodes)
                    {
                        if (keysInfo.Name != "Keys") continue;
                        if (string.Equals(keysInfo.InnerText, "G", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(keysInfo.InnerText, "R", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(keysInfo.InnerText, "E", StringComparison.OrdinalIgnoreCase))
                        {
                            // The stored text keeps its original case, but the Contains checks
                            // below look only for upper case "G", "R" and "E". A lowercase "g"
                            // found here therefore does not stop "G" from being assigned below.
                            knownKeyMappings.Add(keysInfo.InnerText);
                        }
                    }
                }

                // Children are added in the order category, CommandIdentifier, Keys. The clones
                // below rely on Keys being the last child when they replace it.
                System.Xml.XmlNode firstHotkeyCommand = xmldoc.CreateElement("HotKeyCommandData");

                System.Xml.XmlNode category = xmldoc.CreateElement("category");
                category.InnerText = "Manipulation";
                firstHotkeyCommand.AppendChild(category);

                System.Xml.XmlNode commandIdentifier = xmldoc.CreateElement("CommandIdentifier");
                commandIdentifier.InnerText = "ManipulationMoveSelection";
                firstHotkeyCommand.AppendChild(commandIdentifier);

                System.Xml.XmlNode keys = xmldoc.CreateElement("Keys");
                // When a key is already bound, the command is still added, but with an empty Keys
                // element, so it has no shortcut rather than a clash. Example: if some command
                // already uses "R", Rotate gets <Keys/> while Move and Scale get G and E.
                if (knownKeyMappings.Contains("G") == false)
                {
                    keys.InnerText = "G";
                }

                firstHotkeyCommand.AppendChild(keys);

                xmldoc.FirstChild.AppendChild(firstHotkeyCommand);

                // Cloning the Move entry keeps the category. The text swap then renames the
                // command, and because it replaces text in the inner XML, any other occurrence of
                // that name inside the entry changes too.
                System.Xml.XmlNode secondHotkeyCommand = firstHotkeyCommand.Clone();
                secondHotkeyCommand.InnerXml = secondHotkeyCommand.InnerXml.Replace("ManipulationMoveSelection", "ManipulationRotateSelection");
                // ensure new 'keys' element is set...
                keys = xmldoc.CreateElement("Keys");
                // A fresh Keys element replaces the cloned one, so the clone does not carry Move's
                // "G" over to Rotate.
                secondHotkeyCommand.ReplaceChild(keys, secondHotkeyCommand.LastChild);
                if (knownKeyMappings.Contains("R") == false)
                {
                    keys.InnerText = "R";
                }
                xmldoc.FirstChild.AppendChild(secondHotkeyCommand);

                // This clones the Rotate entry, so its command name is swapped from Rotate to
                // Scale, not from Move.
                System.Xml.XmlNode thirdHotkeyCommand = secondHotkeyCommand.Clone();
                thirdHotkeyCommand.InnerXml = thirdHotkeyCommand.InnerXml.Replace("ManipulationRotateSelection", "ManipulationScaleSelection");
                // ensure new 'keys' element is set...
                keys = xmldoc.CreateElement("Keys");
                thirdHotkeyCommand.ReplaceChild(keys, thirdHotkeyCommand.LastChild);
                if (knownKeyMappings.Contains("E") == false)
                {
                    keys.InnerText = "E";
                }
                xmldoc.FirstChild.AppendChild(thirdHotkeyCommand);
                
            }
            // The result is rebuilt from the copy's text, so the caller always receives a new
            // navigator whether or not anything was added.
            return XPathHelpers.BuildNavigatorFromXmlString(xmldoc.OuterXml);
        }
    }

    /// <summary>
    /// XSLT extension for the 26.01 step. It gives every keyframe of an animation node a new GUID
    /// and rewrites every reference to it inside that node.
    /// </summary>
    public class XsltExtension_26_01 : Daldarix.Common.Asset.Versioning.IVersionConverterXslExtension
    {
        /// <summary>
        /// Expects the cursor on a BaseNode. If there is no AnimationKeyframeNodeGuidList, the
        /// node's XML is returned as it is. Otherwise the containing element is returned, with each
        /// listed GUID swapped for a new random one.
        /// </summary>
        public System.Xml.XPath.XPathNavigator ReplaceKeyframeGuidsForAnimationTreeNode(System.Xml.XPath.XPathNavigator nodePath)
        {
            // Look into the current BaseNodePath - do we have any AnimationKeyframeNodeGuidList?
            if (nodePath.MoveToChild("AnimationKeyframeNodeGuidList", "") == false)
            {
                // put the cursor back where it was
                nodePath.MoveToParent();
                // since we are navigating based on the BaseNode, and there is no keyframe guid list, the XSLT will move on
                // with whatever it was doing before - i.e. not changing anything because not all BaseNode definitions need changing
                return XPathHelpers.BuildNavigatorFromXmlString(nodePath.OuterXml);
            }
            else
            {
                // There are keyframe nodes
                // HEY: Navigating through these XPathNavigators is huge pain.
                // So we are going to make a dictionary that maps the keyframe Guids that we 
                // find in this guid list to the new (random) guids that we will make

                Dictionary<Guid, Guid> newGuids = new Dictionary<Guid, Guid>();
                // A GUID listed twice maps to the single new value created last. This is fine,
                // because only one mapping per old value is used in the replace step.
                foreach (System.Xml.XPath.XPathNavigator guidNav in nodePath.SelectChildren("guid", ""))
                {
                    // Throws if an entry is not a valid GUID, which aborts this conversion step.
                    System.Guid oldGuid = new Guid(guidNav.Value);
                    // set to a new guid by default, but also add it to the map
                    newGuids[oldGuid] = System.Guid.NewGuid();
                }
                
                // The header and footer text needs to be modified, but there is probably something in the middle too
                // so we'll go back to the BaseNode
                nodePath.MoveToParent(); // The current object is a list node, so parent is the containing BaseNode
                // The second move goes above the BaseNode to its container, so the replacement
                // also covers sibling elements that refer to the keyframes.
                nodePath.MoveToParent();
                // now put this in a string for search and replace fun
                string strBaseNode = nodePath.OuterXml;
                // Look for occurrances of each old guid in the string we have now
                // and replace with appropriate new guid
                foreach (var pair in newGuids)
                {
                    // Replaces text anywhere in the serialized XML: elements, attributes and
                    // unrelated text all match. The case is ignored, because Guid.ToString() gives
                    // lower case while files may hold upper case. GUID text has no regex
                    // metacharacters, so it can be used directly as a pattern.
                    strBaseNode = System.Text.RegularExpressions.Regex.Replace(strBaseNode, pair.Key.ToString(), pair.Value.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }

                // stick into xml and return
                return XPathHelpers.BuildNavigatorFromXmlString(strBaseNode);
            }
        }

        public Uri XmlNamespace { get { return new Uri("bsxsl:Extension_26_01"); } }

    }

    /// <summary>
    /// XSLT extension for the 12.01 step. It moves camera Position and Target by subtracting the
    /// old snap-to-floor offset, and carries that offset over as AdditionalOffset.
    /// </summary>
    public class XsltExtension_12_01 : Daldarix.Common.Asset.Versioning.IVersionConverterXslExtension
    {

        /// <summary>
        /// Expects the cursor on the Position element, with AnimationSnapToFloorOffset as a
        /// sibling. Example: with d = (1, 2, 3) and offset (0, 0.5, 0), the new Position row D is
        /// (1, 1.5, 3). Rows A to C are copied unchanged.
        /// </summary>
        public System.Xml.XPath.XPathNavigator FixupPosition(System.Xml.XPath.XPathNavigator nav)
        {
            Common.Base.Types.Matrix34 matrix = ConvertToMatrix34(nav);
            // After ConvertToMatrix34 the cursor is back on Position. This step moves it to the
            // parent so the offset can be looked up as a sibling.
            nav.MoveToParent();

            if (nav.MoveToChild("AnimationSnapToFloorOffset", ""))
            {
                Common.Base.Types.Float3 offset = ConvertToFloat3(nav);
                matrix.d -= offset;
            }

            return ConvertToXPathNavigator(matrix, "Position");
        }

        /// <summary>
        /// Same as FixupPosition, but for the Target element. Only the translation row is shifted.
        /// </summary>
        public System.Xml.XPath.XPathNavigator FixupTarget(System.Xml.XPath.XPathNavigator nav)
        {
            Common.Base.Types.Matrix34 matrix = ConvertToMatrix34(nav);
            nav.MoveToParent();

            if (nav.MoveToChild("AnimationSnapToFloorOffset", ""))
            {
                Common.Base.Types.Float3 offset = ConvertToFloat3(nav);
                matrix.d -= offset;
            }

            return ConvertToXPathNavigator(matrix, "Target");
        }

        public System.Xml.XPath.XPathNavigator FixupSnapToFloorOffset(System.Xml.XPath.XPathNavigator nav)
        {
            Common.Base.Types.Float3 offset = ConvertToFloat3(nav);
            return ConvertToXPathNavigator(offset, "AdditionalOffset");
        }

        /// <summary>
        /// Reads the first four child elements in document order as rows a, b, c and d, whatever
        /// their names. Each must have X, Y and Z attributes in invariant number format, or Parse
        /// throws. On return the cursor is back on the matrix element.
        /// </summary>
        static Common.Base.Types.Matrix34 ConvertToMatrix34(System.Xml.XPath.XPathNavigator matrixNodeTree)
        {
            Common.Base.Types.Matrix34 retval = new Common.Base.Types.Matrix34();

            matrixNodeTree.MoveToFirstChild();
            retval.a.X = System.Single.Parse(matrixNodeTree.GetAttribute("X", ""), System.Globalization.NumberFormatInfo.InvariantInfo);
            retval.a.Y = System.Single.Parse(matrixNodeTree.GetAttribute("Y", ""), System.Globalization.NumberFormatInfo.InvariantInfo);
            retval.a.Z = System.Single.Parse(matrixNodeTree.GetAttribute("Z", ""), System.Globalization.NumberFormatInfo.InvariantInfo);

            matrixNodeTree.MoveToNext();
            retval.b.X = System.Single.Parse(matrixNodeTree.GetAttribute("X", ""), System.Globalization.NumberFormatInfo.InvariantInfo);
            retval.b.Y = System.Single.Parse(matrixNodeTree.GetAttribute("Y", ""), System.Globalization.NumberFormatInfo.InvariantInfo);
            retval.b.Z = System.Single.Parse(matrixNodeTree.GetAttribute("Z", ""), System.Globalization.NumberFormatInfo.InvariantInfo);

            matrixNodeTree.MoveToNext();
            retval.c.X = System.Single.Parse(matrixNodeTree.GetAttribute("X", ""), System.Globalization.NumberFormatInfo.InvariantInfo);
            retval.c.Y = System.Single.Parse(matrixNodeTree.GetAttribute("Y", ""), System.Globalization.NumberFormatInfo.InvariantInfo);
            retval.c.Z = System.Single.Parse(matrixNodeTree.GetAttribute("Z", ""), System.Globalization.NumberFormatInfo.InvariantInfo);

            matrixNodeTree.MoveToNext();
            retval.d.X = System.Single.Parse(matrixNodeTree.GetAttribute("X", ""), System.Globalization.NumberFormatInfo.InvariantInfo);
            retval.d.Y = System.Single.Parse(matrixNodeTree.GetAttribute("Y", ""), System.Globalization.NumberFormatInfo.InvariantInfo);
            retval.d.Z = System.Single.Parse(matrixNodeTree.GetAttribute("Z", ""), System.Globalization.NumberFormatInfo.InvariantInfo);

            matrixNodeTree.MoveToParent();

            return retval;
        }

        static Common.Base.Types.Float3 ConvertToFloat3(System.Xml.XPath.XPathNavigator vecNodeTree)
        {
            Common.Base.Types.Float3 retVal = new Common.Base.Types.Float3();
            retVal.X = System.Single.Parse(vecNodeTree.GetAttribute("X", ""), System.Globalization.NumberFormatInfo.InvariantInfo);
            retVal.Y = System.Single.Parse(vecNodeTree.GetAttribute("Y", ""), System.Globalization.NumberFormatInfo.InvariantInfo);
            retVal.Z = System.Single.Parse(vecNodeTree.GetAttribute("Z", ""), System.Globalization.NumberFormatInfo.InvariantInfo);
            return retVal;
        }

        /// <summary>
        /// Writes the rows as elements named A to D, computed as 'A' + i. Numbers use the invariant
        /// culture so that a decimal comma never reaches the file.
        /// </summary>
        System.Xml.XPath.XPathNavigator ConvertToXPathNavigator(Common.Base.Types.Matrix34 matrix, string name)
        {
            string xml = "<" + name + ">";
            for (int i = 0; i < 4; i++)
            {
                Common.Base.Types.Float3 row = new Common.Base.Types.Float3();
                if (i == 0) row = matrix.a;
                else if (i == 1) row = matrix.b;
                else if (i == 2) row = matrix.c;
                else if (i == 3) row = matrix.d;

                xml += "<" + ((char)('A' + i));
                xml += " X=\"" + row.X.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "\"";
                xml += " Y=\"" + row.Y.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "\"";
                xml += " Z=\"" + row.Z.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "\"";
                xml += "/>";
            }
            xml += "</" + name + ">";
            
            return XPathHelpers.BuildNavigatorFromXmlString(xml);
        }

        System.Xml.XPath.XPathNavigator ConvertToXPathNavigator(Common.Base.Types.Float3 f, string name)
        {
            return XPathHelpers.BuildNavigatorFromXmlString("<" + name + " " +
                " X=\"" + f.X.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "\"" +
                " Y=\"" + f.Y.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "\"" +
                " Z=\"" + f.Z.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "\"" +
                "/>");
        }

        public System.Uri XmlNamespace { get { return new Uri("bsxsl:Extension_12_01"); } }
    }

    /// <summary>
    /// XSLT extension for the 11.06 step.
    /// </summary>
    public class XsltExtension_11_06 : Daldarix.Common.Asset.Versioning.IVersionConverterXslExtension
    {
        /// <summary>
        /// Reverses the division by 4π done in XsltExtension_11_05.ConvertFloatValue. Example: 0.1
        /// becomes about 1.2566.
        /// </summary>
        public double PatchMessedUpFloatValue(double val)
        {
            // undo the patch
            return val * (4f * (float)Math.PI);
        }

        public double ConvertFloatValue(double val)
        {
            // Raises the value to the power 0.45454, which is about 1/2.2. Example: 0.5 becomes
            // about 0.73. A negative input with this fractional power returns NaN.
            return Math.Pow(val, 0.45454);
        }

        public Uri XmlNamespace { get { return new Uri("bsxsl:Extension_11_06"); } }

    }

    /// <summary>
    /// XSLT extension for the 11.05 step. It converts colour and light values.
    /// </summary>
    public class XsltExtension_11_05 : Daldarix.Common.Asset.Versioning.IVersionConverterXslExtension
    {
        public double ConvertColorValue(double val)
        {
            // Scales a byte channel to the range 0 to 1, then raises it to the power 0.45454.
            // Example: 128 becomes about 0.73, and 255 stays 1.
            return Math.Pow((val / 255d), 0.45454);
        }

        public double ConvertFloatValue(double val)
        {
            // Example: 1.0 becomes 1/(4π), which is about 0.0796.
            // XsltExtension_11_06.PatchMessedUpFloatValue multiplies this factor back out.
            return Math.Pow(val, 0.45454) / (4f * (float)Math.PI);
        }

        public Uri XmlNamespace { get { return new Uri("bsxsl:Extension_11_05"); } }

    }


    /// <summary>
    /// XSLT extension for the 0.30 step. It is stateful: the Store* methods must be called by the
    /// stylesheet before any Resolve* call, because the resolvers read only the maps those methods
    /// fill. Every lookup is by GUID across the whole conversion.
    /// </summary>
    public class XsltExtension_0_30 : Daldarix.Common.Asset.Versioning.IVersionConverterXslExtension
    {
        /// <summary>
        /// Maps a joint node's GUID to the GUID of the BaseNode two levels up from it, as recorded
        /// by StoreJointNodeToJointNodeParentMap.
        /// </summary>
        Dictionary<Guid, Guid> JNtoJNParent = new Dictionary<Guid, Guid>();

        /// <summary>
        /// We are collecting PartList/PartInstanceList guids in different places (jointNodes, inventoryParts, and materialGroup objects)
        /// So I'm putting them all in one place.
        /// This works for the Inventory object itself, but I'm detaching inventory and allowing for queries for part lists to match against 
        /// the inventoryPart (defining), its references, the variant, it's references, or the joint node defining the part instance
        /// list (group). This makes it so that I don't have to disambiguate where Part Guids terminate, or track if it's group or not
        /// if the variant alternative references it. 
        /// 
        /// EXAMPLE: INVENTORY
        /// <Inventory>
        ///  <JointNodes>
        ///   <JointNode Guid="799D49B5-03CF-4775-9B93-F4A8460ECEC9"><PartInstanceList><guid>D934C26F-DE61-4556-9C00-DA89D77DEA4C</guid></PartInstanceList>
        ///
        ///  <PartInstances>
        ///   <PartInstance Guid="5360076B-A963-40AC-8A43-4B3D9E010A6E"><PartList><guid>11076212-D6E0-4E01-A6D0-94AD056630E6 -- part guid</guid></PartList></PartInstance>
        /// </Inventory>{
        /// So this is all that would be relevant here as far as the part list goes.
        Dictionary<Guid, List<Guid>> inventoryNodePartLists = new Dictionary<Guid, List<Guid>>();


        public XsltExtension_0_30()
        {
        }

        #region Record Keeping

        /// <summary>
        /// I don't know if there is an easier way to do this, but... this extracts the <NODE><BaseNode>[BASE NODE MEMBERS]</BaseNode></NODE>
        /// Where NODE would be a joint node, so that we can be current as we walk the joint node structure.
        /// </summary>
        public void StoreJointNodeToJointNodeParentMap(System.Xml.XPath.XPathNavigator nodePath)
        {
            // Expects the cursor on the joint node element. ReadGuidListFromElement returns with
            // the cursor on that same element, which is what lets the two MoveToParent calls below
            // reach the parent's BaseNode.
            Guid JointNodeGuid = new System.Guid(nodePath.GetAttribute("Guid", ""));

            // get the part list
            List<Guid> parts = ReadGuidListFromElement(nodePath, "PartInstanceList");
            // A GUID recorded again overwrites the earlier list. Joint nodes, part instances and
            // material groups all share this one map.
            inventoryNodePartLists[JointNodeGuid] = parts;

            // A missing Guid attribute gives an empty string, and new Guid throws on it. This
            // aborts the conversion.
            nodePath.MoveToParent();
            nodePath.MoveToParent();
            // get the BaseNode/@Guid
            nodePath.MoveToChild("BaseNode", "");
            Guid parentNode = new System.Guid(nodePath.GetAttribute("Guid", ""));
            // record this...
            
            JNtoJNParent[JointNodeGuid] = parentNode;
        }

        public void StorePartInstanceToInventoryPartMap(System.Xml.XPath.XPathNavigator nodePath)
        {
            Guid piGuid = new Guid(nodePath.GetAttribute("Guid", ""));
            List<Guid> parts = ReadGuidListFromElement(nodePath, "PartList");
            inventoryNodePartLists[piGuid] = parts;
        }

        public void StoreMaterialGroupNodeToPartListMap(System.Xml.XPath.XPathNavigator nodePath)
        {
            Guid matGroupJNGuid = new System.Guid(nodePath.GetAttribute("Guid", ""));
            List<Guid> parts = ReadGuidListFromElement(nodePath, "PartInstanceList");
            inventoryNodePartLists[matGroupJNGuid] = parts;
        }


        #endregion Record Keeping

        #region Locate JN-equivalent stack to insert
        /// <summary>
        /// Returns &lt;ParentTransformGuid&gt; holding Guid.Empty (all zeros) when no parent can be
        /// resolved, for example an unrecorded joint or a joint under a ListNode.
        /// </summary>
        public System.Xml.XPath.XPathNavigator ResolveJointVariantParentTransform(System.Xml.XPath.XPathNavigator nodePath)
        {
            // get the identity of the joint node from the JointNode variant...
            nodePath.MoveToChild("JointGuid", "");
            System.Guid r_jointNodeGuid = new System.Guid(nodePath.Value);
            nodePath.MoveToParent();

            // starting at the current JointVariantNode, locate its parentNode equilivent, according to the 
            // upgrade understanding gained...
            Guid newJointVariantParentGuid = FindNewJointVariantParent(nodePath, r_jointNodeGuid);

            // Note: If this was an asset copy, there will already be an instance of this JointNodeVariant that points to the original
            // referenced joint node.. so try to find it. This would be a subvariant of the oldjointnode (parentNode)
            // If this JV references a Joint within a ListNode, we will come back Empty, since that joint node won't be connected...

            return XPathHelpers.BuildNavigatorFromXmlString(
                string.Format("<ParentTransformGuid>{0}</ParentTransformGuid>", 
                newJointVariantParentGuid.ToString()));
        }

        /// <summary>
        /// This function is called when we encounter a JointNodeVariant. The general logic is, we want to find
        /// the TreeNode that references the joint node off of which this JointVariant is rooted. 
        /// So, for instance, if the referenced joint node is
        /// /TreeNode/BaseNode(type=JointNode)[Guid=<THIS>],
        /// we just move to parent twice and get the TreeNode/@Guid. 
        /// However, if the joint node is rooted on a joint node variant, we want
        /// the FIRST TreeNode referenced by the Variant, which we can find by continuing to move up the graph until
        /// we reach a TreeNode that rests on a JointNode. We then start descending again until we find a JointNodeVariant that
        /// references that JointNode. When it encounters a JointNodeVariant, it follows the path it has until it references a JointNode.
        /// 
        /// At this point, we want the TreeNode that contains the Variant, which is variant->TreeNode->Parent.
        /// 
        /// I had to do this recursively because of the XML/NAV data structure because I saw no way to cleanly navigate upward and downward after
        /// reaching the JointNodePath in a single sweep. I could have kept a record by appending to a string as I move upward, but then
        /// I would need to reprocess this string upon another upward traversal.>
        /// </summary>
        /// <param name="nodePath"></param>
        /// <param name="currentJointNodeGuid"></param>
        /// <returns></returns>
        public Guid FindNewJointVariantParent(System.Xml.XPath.XPathNavigator nodePath, Guid currentJointNodeGuid)
        {
            // at this point, the cursor is still pointing at the current JointVariantNode, so get its BaseNode/@Guid:
            Guid jventTreeNode = new System.Guid(nodePath.GetAttribute("Guid", ""));

            // returns Empty if we encounter missing data ...
            if (JNtoJNParent.ContainsKey(currentJointNodeGuid) == false)
            {
                // Returned when the referenced joint was never recorded by
                // StoreJointNodeToJointNodeParentMap, so that maps must be filled first.
                return System.Guid.Empty;
            }

            Guid newTreeNodeParent = JNtoJNParent[currentJointNodeGuid];
            // now we (possibly) ping pong up and down the Variant tree
            // up and down until we find a JointNodeVariant whose TreeNode parent/@Guid == currentjointNodeGuid
            while (true)
            {
                // move to the treenode of the jNodeVariant we just processed, and its parent
                if (nodePath.MoveToParent() == false) return System.Guid.Empty; // in case data omitted...
                // Each loop pass climbs two levels from one BaseNode to the next, skipping any
                // chain of JointVariantNodes until a non-variant BaseNode is reached.
                if (nodePath.MoveToParent() == false) return System.Guid.Empty;// in case data omitted...
                nodePath.MoveToChild("BaseNode", ""); // now we are back at the base node
                
                // if this is not a JointVariant, go ahead and return the node's childrens' results
                if (IsCurrentPathABaseNodeOfType(nodePath, "JointVariantNode") == false)
                {
                    break;
                }
            }
            nodePath.MoveToParent();// so we are again at the TreeNode
            // This searches down from that TreeNode for the variant whose JointGuid equals the
            // recorded parent of the referenced joint.
            return DigThroughJointsForJointVariantThatRefersToJointNode(nodePath, newTreeNodeParent);
        }

        private Guid DigThroughJointsForJointVariantThatRefersToJointNode(System.Xml.XPath.XPathNavigator nodePath, Guid currentJointNodeParentGuid)
        {
            // A depth-first search over the siblings. ListNodes and non-matching variants are
            // skipped, and the first match in document order wins. On a miss the cursor is moved
            // back to the parent.
            nodePath.MoveToFirstChild();
            do
            {
                // This would just be a subnode with a properties list.
                if (IsCurrentPathABaseNodeOfType(nodePath, "ListNode"))
                {
                    // In a do/while loop, continue still runs the MoveToNext condition, so the
                    // loop moves on to the next sibling.
                    continue;
                }
                // if its a JointNodeVariant, see if it references the node we are looking for.
                if (IsCurrentPathABaseNodeOfType(nodePath, "JointVariantNode"))
                {
                    nodePath.MoveToChild("JointGuid", "");
                    Guid referencedJoint = new System.Guid(nodePath.Value);
                    nodePath.MoveToParent();// back at the base node...
                    // this is the terminal point we are looking for.
                    Guid thisTreeNode = new Guid(nodePath.GetAttribute("Guid", ""));
                    // A variant that references some other joint is not searched below. Only
                    // elements named TreeNode are descended into.
                    if (referencedJoint == currentJointNodeParentGuid)
                    {
                        return thisTreeNode;
                    }

                }
                else // try digging deeper into this TreeNode
                    if (nodePath.Name == "TreeNode")
                    {
                        Guid foundTreeNodeGuid = DigThroughJointsForJointVariantThatRefersToJointNode(nodePath, currentJointNodeParentGuid);
                        if (foundTreeNodeGuid != Guid.Empty)
                        {
                            return foundTreeNodeGuid;
                        }
                    }
            }
            while (nodePath.MoveToNext());
            // back up before returning                
            nodePath.MoveToParent();
            return System.Guid.Empty;
        }
        #endregion Locate JN-equivalent stack to insert




        #region Resolve current JV Part variant replacement with ModelInstance Variant
        // Variant part lists Guid's mean other things now in 0.3+, but
        // I need it to invert the List into a new set of PartListGuids that are 
        // formed based on where the properties variant is pointing and where I can find the PartInstanceVariantNode that 
        // references an inventory part that in turn references the part being replaced. 
        public System.Xml.XPath.XPathNavigator ResolveJointVariantPartList(System.Xml.XPath.XPathNavigator nodePath)
        {
            // NOW GO FIND REFERENCED JOINTNODE, AND RETURN ITS PART LIST 
            nodePath.MoveToChild("JointGuid", "");
            // Throws if JointGuid is missing or not a valid GUID.
            System.Guid r_jointNodeGuid = new System.Guid(nodePath.Value);
            nodePath.MoveToParent();


            // FIND THE PartInstanceList/PartInstance[Guid=Window2-TorqueyThing].PartList/Guid(s). that is what we need.
            // The window 2 torquey thing references the InventoryWindow2Interior-Torquey, need to go find the Part Instance that references it...
            List<Guid> parts = FindInventoryPartsList(r_jointNodeGuid);
            // The results follow the order of the joint's parts. The same PartInstanceVariantNode
            // can be added twice if two parts resolve to it.
            List<Guid> finalPartList = new List<Guid>();
            foreach (System.Guid r_InventoryPartGuid in parts)
            {

                // Window2 -> JN Window2 has 2 PartInstances,
                // one references TorqueyThing, the other references VenetianBlinds, 
                //
                // this function gets called on jnWindow2 -> PartInstanceList[guid=Window2,TorqyThing,VenetianBlinds]
                // so we will get back the PVN that refs the PartInstance which refs Window2,
                // the PVN that refs the PartInstance which refs TorqyThing
                // and the PVN that refs the Part Instance which refs venetianBlinds,
                // we will need to filter to only accept TorquyThing which refs Window2.
                List<Guid> referencingParts = new List<Guid>();

                // We can't find a part list that is part of a joint node if the inventory node is child of a propinstancenode or model or car.
                // do nothing in such a case.
                if (inventoryNodePartLists.ContainsKey(r_InventoryPartGuid))
                {
                    referencingParts.AddRange(inventoryNodePartLists[r_InventoryPartGuid]);
                }

                // Each lookup climbs up from nodePath and leaves the cursor moved, so later
                // iterations start from wherever the previous search stopped, not from the
                // variant.
                foreach (Guid r_PartGuid in referencingParts)
                {
                    Guid newPartsList = FindPartInstanceVarianNodeThatReferencesInventoryPart(nodePath, r_PartGuid);
                    if (newPartsList != System.Guid.Empty)
                    {
                        finalPartList.Add(newPartsList);
                    }
                }
            }
            return XPathHelpers.BuildNavigatorFromXmlString(BuildGuidListXml(finalPartList, "PartList"));
        }
        /// <summary>
        /// Identical to ResolveJointVariantPartList except for the source element,
        /// MaterialGroupGuid. A change to one should be mirrored in the other.
        /// </summary>
        public System.Xml.XPath.XPathNavigator ResolveMaterialGroupVariantPartList(System.Xml.XPath.XPathNavigator nodePath)
        {
            // NOW GO FIND REFERENCED JOINTNODE, AND RETURN ITS PART LIST 
            nodePath.MoveToChild("MaterialGroupGuid", "");
            System.Guid r_jointNodeGuid = new System.Guid(nodePath.Value);
            nodePath.MoveToParent();


            // FIND THE PartInstanceList/PartInstance[Guid=Window2-TorqueyThing].PartList/Guid(s). that is what we need.
            // The window 2 torquey thing references the InventoryWindow2Interior-Torquey, need to go find the Part Instance that references it...
            List<Guid> parts = FindInventoryPartsList(r_jointNodeGuid);
            List<Guid> finalPartList = new List<Guid>();
            foreach (System.Guid r_InventoryPartGuid in parts)
            {

                // Window2 -> JN Window2 has 2 PartInstances,
                // one references TorqueyThing, the other references VenetianBlinds, 
                //
                // this function gets called on jnWindow2 -> PartInstanceList[guid=Window2,TorqyThing,VenetianBlinds]
                // so we will get back the PVN that refs the PartInstance which refs Window2,
                // the PVN that refs the PartInstance which refs TorqyThing
                // and the PVN that refs the Part Instance which refs venetianBlinds,
                // we will need to filter to only accept TorquyThing which refs Window2.
                List<Guid> referencingParts = new List<Guid>();

                // We can't find a part list that is part of a joint node if the inventory node is child of a propinstancenode or model or car.
                // do nothing in such a case.
                if (inventoryNodePartLists.ContainsKey(r_InventoryPartGuid))
                {
                    referencingParts.AddRange(inventoryNodePartLists[r_InventoryPartGuid]);
                }

                foreach (Guid r_PartGuid in referencingParts)
                {
                    Guid newPartsList = FindPartInstanceVarianNodeThatReferencesInventoryPart(nodePath, r_PartGuid);
                    if (newPartsList != System.Guid.Empty)
                    {
                        finalPartList.Add(newPartsList);
                    }
                }
            }
            return XPathHelpers.BuildNavigatorFromXmlString(BuildGuidListXml(finalPartList, "PartList"));
        }


        /// <summary>
        /// GUIDs are written in lower case, D format. An empty list yields an empty element,
        /// &lt;PartList&gt;&lt;/PartList&gt;.
        /// </summary>
        string BuildGuidListXml(List<Guid> newPartsList, string element)
        {
            string strNewList = "<" + element + ">";
            foreach (Guid newPart in newPartsList)
            {
                strNewList += "<guid>" + newPart.ToString() + "</guid>";
            }
            strNewList += "</" + element + ">";
            return strNewList;
        }

        /// <summary>
        /// An unknown GUID gives an empty list, so the resolvers return an empty PartList instead
        /// of throwing.
        /// </summary>
        List<Guid> FindInventoryPartsList(Guid JN)
        {
            if (inventoryNodePartLists.ContainsKey(JN))
            {
                return inventoryNodePartLists[JN];
            }
            return new List<Guid>();
        }

        /// <summary>
        /// Climbs to the nearest enclosing model, car or prop instance node, then searches its tree
        /// for a PartInstanceVariantNode whose InventoryPartGuid matches. If the root is reached
        /// first, it returns Guid.Empty.
        /// </summary>
        public Guid FindPartInstanceVarianNodeThatReferencesInventoryPart(System.Xml.XPath.XPathNavigator nodePath, Guid referencedPart)
        {
            // move to the treenode of the jNodeVariant we just processed, and its parent
            while (true)
            {
                if (nodePath.MoveToParent() == false) return System.Guid.Empty; // in case data omitted...
                if (nodePath.MoveToParent() == false) return System.Guid.Empty;// in case data omitted...
                nodePath.MoveToChild("BaseNode", ""); // now we are back at the base node


                // stop once we reach a model, car or prop instance node
                if (IsCurrentPathABaseNodeOfType(nodePath, "ModelInstanceNode") == true
                    || IsCurrentPathABaseNodeOfType(nodePath, "CarInstanceNode") == true
                    || IsCurrentPathABaseNodeOfType(nodePath, "PropInstanceNode") == true
                    )
                {
                    break;
                }
            }
            // move to the TreeNode
            nodePath.MoveToParent();

            return DigThroughPartInstanceVariantNodesToFindOneThatReferencesPart(nodePath, referencedPart);
        }

        Guid DigThroughPartInstanceVariantNodesToFindOneThatReferencesPart(System.Xml.XPath.XPathNavigator nodePath, Guid referencedPart)
        {
            // Same walk as DigThroughJointsForJointVariantThatRefersToJointNode, but it matches
            // PartInstanceVariantNode on InventoryPartGuid and returns that node's Guid.
            nodePath.MoveToFirstChild();
            do
            {
                // This would just be a subnode with a properties list.
                if (IsCurrentPathABaseNodeOfType(nodePath, "ListNode"))
                {
                    continue;
                }
                // if its a PartInstanceVariantNode, see if it references the node we are looking for.
                if (IsCurrentPathABaseNodeOfType(nodePath, "PartInstanceVariantNode"))
                {
                    nodePath.MoveToChild("InventoryPartGuid", "");
                    Guid referencedPartGuid = new System.Guid(nodePath.Value);
                    nodePath.MoveToParent();// back at the base node...
                    // this is the terminal point we are looking for.
                    if (referencedPartGuid == referencedPart)
                    {
                        return new Guid(nodePath.GetAttribute("Guid", ""));
                    }
                }
                else
                    if (nodePath.Name == "TreeNode")
                    {
                        Guid foundTreeNodeGuid = DigThroughPartInstanceVariantNodesToFindOneThatReferencesPart(nodePath, referencedPart);
                        if (foundTreeNodeGuid != Guid.Empty)
                        {
                            return foundTreeNodeGuid;
                        }
                    }
            }
            while (nodePath.MoveToNext());

            // back up before returning                
            nodePath.MoveToParent();
            return System.Guid.Empty;
        }
        #endregion Resolve current JV Part variant replacement with ModelInstance Variant


        #region HelpersEtc
        bool IsCurrentPathABaseNodeOfType(System.Xml.XPath.XPathNavigator path, string type)
        {
          // Compares the xsi:type attribute for an exact match, and the comparison is
          // case-sensitive. If no xsi prefix is in scope, the lookup returns null and the result
          // is false.
          return  path.GetAttribute("type", path.LookupNamespace("xsi")) == type;
        }

        /// <summary>
        /// Reads every child's text as a GUID and leaves the cursor on the original element. If the
        /// named child is missing, MoveToChild fails and this throws or misreads, so the stylesheet
        /// should only call it where the list exists.
        /// </summary>
        List<Guid> ReadGuidListFromElement(System.Xml.XPath.XPathNavigator path, string elementname)
        {
            List<Guid> l = new List<Guid>();
            path.MoveToChild(elementname, "");
            // Only a self-closing element counts as empty. An element written as <X></X> with no
            // content reaches MoveToFirstChild with no children.
            if (path.IsEmptyElement)
            {
                path.MoveToParent();
                return l;
            }
            path.MoveToFirstChild();

            do
            {
                l.Add(new Guid(path.Value));
            }
            while (path.MoveToNext());
            // go back to the last location…
            path.MoveToParent();
            path.MoveToParent();

            return l;

        }
        #endregion HelpersEtc


        /// <summary>
        /// Must match the namespace prefix that the 0.30 stylesheet uses for these calls.
        /// </summary>
        public Uri XmlNamespace { get { return new Uri("bsxsl:Extension_0_30"); } }
    }

}
