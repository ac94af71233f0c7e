using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;

using Daldarix.Common.Asset.Versioning;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.AnimationResources;

namespace Daldarix.Common.Project.Versioning
{
    /// <summary>
    /// Upgrade helper for project files, version 30_01: links every model set to its own animation
    /// set and drops animation nodes no set refers to.
    /// </summary>
    public class XsltExtension_30_01 : IVersionConverterXslExtension
    {
        /// <summary>
        /// The namespace URI is how the stylesheet binds to this extension, so changing it breaks
        /// every stylesheet call into these methods.
        /// </summary>
        public Uri XmlNamespace => new Uri("bsxsl:Extension_30_01");

        /// <summary>
        /// This is an internal version upgrader.  It is not portable for end-users to run, nor does it offer that ability.
        /// </summary>
        public XPathNavigator TransformAnimationSetsAndModelSets(XPathNavigator node)
        {
            // The navigator's XML is copied into a new document, so all edits here touch only this
            // copy, and the result is rebuilt from it at the end.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(node.OuterXml);
            int count = 0;
            List<XmlNode> existingAnimationSetNodes = new List<XmlNode>();
            List<XmlNode> modelSetNodes = new List<XmlNode>();
            XmlNodeList baseNodes = doc.GetElementsByTagName("BaseNode");
            XmlNode worldNode = null;
            XmlNode lastAnimationSetNode = null;
            //Get a list of AnimationSetNodes and ModelSetNodes, plus keep a pointer to the WorldNode
            foreach (XmlNode baseNode in baseNodes)
            {
                // Every BaseNode must carry an xsi:type attribute, or this line throws a
                // NullReferenceException.
                if (baseNode.Attributes["xsi:type"].Value.Equals("WorldNode"))
                {
                    // The parent TreeNode is kept because new animation sets are inserted among
                    // its children.
                    worldNode = baseNode.ParentNode;
                }
                else if (baseNode.Attributes["xsi:type"].Value.Equals("AnimationSetNode"))
                {
                    existingAnimationSetNodes.Add(baseNode.ParentNode);
                    lastAnimationSetNode = baseNode.ParentNode;
                }
                else if (baseNode.Attributes["xsi:type"].Value.Equals("ModelSetNode"))
                {
                    // Model sets keep their BaseNode, while animation sets keep the parent
                    // TreeNode, so later lookups on each list use different levels.
                    modelSetNodes.Add(baseNode);
                    count++;
                }
            }
            bool animationSetsCreated = false;
            //start building a new AnimationSetNode for each ModelSetNode
            for (int i = 0; i < count; ++i)
            {
                XmlNode modelSetNode = modelSetNodes[i];
                // Model set i pairs with animation set i in document order. An animation set is
                // only created when there are fewer sets than model sets, so three model sets and
                // one animation set give two new sets.
                if (existingAnimationSetNodes.Count < i + 1)
                {
                    animationSetsCreated = true;
                    XmlElement addedAnimationSetNode = BuildAnimationSet(doc);
                    existingAnimationSetNodes.Add(addedAnimationSetNode);
                    // With no animation set yet, the first new one goes right after the world
                    // node's first child. Each later one follows the previous new set, which keeps
                    // the sets in order. A project with model sets but no WorldNode throws here.
                    if (lastAnimationSetNode == null)
                    {
                        worldNode.InsertAfter(addedAnimationSetNode, worldNode.FirstChild);
                    }
                    else
                    {
                        worldNode.InsertAfter(addedAnimationSetNode, lastAnimationSetNode);
                    }

                    lastAnimationSetNode = addedAnimationSetNode;
                }
                XmlNode animationSetNode = existingAnimationSetNodes[i].FirstChild;
                // Renames the automatic label inside the set name to the motion study name. Names
                // without the label are left unchanged.
                animationSetNode.Attributes["Name"].Value = animationSetNode.Attributes["Name"].Value.Replace(AnimationResource.ASC_Animation_Set_AutoLabel, ApplicationLayerResource.Motion_Study_Name);
                // Existing links are left as they are, so a model set that was already upgraded is
                // not linked a second time.
                if (modelSetNode["AnimationSetNodeGuidList"] == null)
                {
                    XmlElement animationSetNodeGuidList = doc.CreateElement("AnimationSetNodeGuidList");
                    XmlElement animationSetNodeGuidListGuid = doc.CreateElement("guid");
                    animationSetNodeGuidListGuid.InnerText = animationSetNode.Attributes["Guid"].Value;
                    animationSetNodeGuidList.AppendChild(animationSetNodeGuidListGuid);
                    modelSetNode.AppendChild(animationSetNodeGuidList);
                }
                if (modelSetNode["CurrentAnimationSetGuid"] == null)
                {
                    XmlElement currentAnimationSetGuid = doc.CreateElement("CurrentAnimationSetGuid");
                    currentAnimationSetGuid.InnerText = animationSetNode.Attributes["Guid"].Value;
                    modelSetNode.AppendChild(currentAnimationSetGuid);
                }
            }
            // Animations were written for sets that already existed. Once new sets appear, any
            // animation an asset refers to outside its model set's sets is cloned into that model
            // set's current set.
            if (animationSetsCreated)
            {
                List<XmlNode> updatedAnimationSetNodes = new List<XmlNode>();

                foreach (XmlNode modelSetNode in modelSetNodes)
                {
                    XmlElement animationSetNodeToModelSetList = (XmlElement)modelSetNode["AnimationSetNodeGuidList"];
                    //Get direct children of ModelSetNode - which are assets
                    foreach (XmlNode modelSetNodeChild in modelSetNode.ParentNode.ChildNodes)
                    {
                        XmlNode modelSetNodeChildeBase = modelSetNodeChild["BaseNode"];
                        if (modelSetNodeChildeBase != null)
                        {
                            XmlNode modelSetNodeChildAnimations = modelSetNodeChildeBase["AnimationNodeGuidList"];
                            if (modelSetNodeChildAnimations != null)
                            {
                                updatedAnimationSetNodes.Add(modelSetNodeChildeBase);
                                foreach (XmlNode modelSetNodeChildAnimationsChild in modelSetNodeChildAnimations.ChildNodes)
                                {
                                    string guid = modelSetNodeChildAnimationsChild.InnerText;
                                    // The search is limited to sets listed in this model set's
                                    // AnimationSetNodeGuidList. Only when it misses does the code
                                    // find the animation anywhere, clone it, and point the asset
                                    // at the clone's new Guid.
                                    if (FindAnimationNodeByAnimationGuid(guid, existingAnimationSetNodes, animationSetNodeToModelSetList.ChildNodes) == null)
                                    {
                                        XmlNode tmpNodeWithoutContext = FindAnimationNodeByAnimationGuid(guid, existingAnimationSetNodes);
                                        XmlNode animationNodeToAdd = CloneAnimationAndResolveGuids(tmpNodeWithoutContext);

                                        FindAnimationSetByGuid(modelSetNode["CurrentAnimationSetGuid"].InnerText, existingAnimationSetNodes).AppendChild(animationNodeToAdd);
                                        modelSetNodeChildAnimationsChild.InnerText = animationNodeToAdd["BaseNode"].Attributes["Guid"].InnerText;
                                    }
                                }
                            }
                        }
                    }
                }

                // baseNodes is a live XmlNodeList, so it is copied into a list first to get a
                // fixed snapshot.
                List<XmlNode> baseNodeSnapshot = new List<XmlNode>();
                foreach (XmlNode baseNode in baseNodes)
                {
                    baseNodeSnapshot.Add(baseNode);
                }

                // Assets not handled above get a copy of each referenced animation in every set
                // that lacks it. The new Guid is appended to their list, so one asset may end up
                // referring to one clone per set.
                foreach (XmlNode animationModelSetNode in baseNodeSnapshot)
                {
                    if (!updatedAnimationSetNodes.Contains(animationModelSetNode))
                    {
                        XmlNode animNodeGuidList = animationModelSetNode["AnimationNodeGuidList"];
                        if (animNodeGuidList != null)
                        {
                            // The children are copied first because the loop appends to the same
                            // list it reads from.
                            List<XmlNode> animChildren = new List<XmlNode>();
                            foreach (XmlNode child in animNodeGuidList.ChildNodes)
                            {
                                animChildren.Add(child);
                            }

                            foreach (XmlNode child in animChildren)
                            {
                                string guid = child.InnerText;
                                foreach (XmlNode animNode in existingAnimationSetNodes)
                                {
                                    if (FindAnimationNodeByAnimationGuid(guid, new List<XmlNode> { animNode }) == null)
                                    {
                                        XmlNode tmpNodeWithoutContext = FindAnimationNodeByAnimationGuid(guid, existingAnimationSetNodes);
                                        XmlNode animationNodeToAdd = CloneAnimationAndResolveGuids(tmpNodeWithoutContext);

                                        animNode.AppendChild(animationNodeToAdd);

                                        XmlNode newChild = doc.CreateNode(XmlNodeType.Element, "guid", "");
                                        newChild.InnerText = animationNodeToAdd["BaseNode"].Attributes["Guid"].InnerText;
                                        animNodeGuidList.AppendChild(newChild);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Figure out which animations are in at least one AnimationSetNodeGuidList
            List<string> animationGuidsFound = new List<string>();
            foreach (XmlNode baseNode in baseNodes)
            {
                XmlNode animationNodeGuidList = baseNode["AnimationNodeGuidList"];
                if (animationNodeGuidList != null)
                {
                    foreach (XmlNode animationNode in animationNodeGuidList.ChildNodes)
                    {
                        animationGuidsFound.Add(animationNode.InnerText);
                    }
                }
            }

            //Construct a list of AnimationNodes that are in no AnimationSetNodeGuidList
            List<XmlNode> animationNodesNotFound = new List<XmlNode>();
            // The first child of each set TreeNode is the set's own BaseNode. All later children
            // are animation TreeNodes.
            foreach (XmlNode animationSetNodeParent in existingAnimationSetNodes)
            {
                XmlNode animationSetNode = animationSetNodeParent.FirstChild;
                foreach (XmlNode childNode in animationSetNodeParent.ChildNodes)
                {
                    if (childNode != animationSetNode)
                    {
                        XmlNode animationNode = childNode["BaseNode"];
                        if (animationNode != null)
                        {
                            if (!animationGuidsFound.Contains(animationNode.Attributes["Guid"].Value))
                            {
                                animationNodesNotFound.Add(childNode);
                            }
                        }
                    }
                }
            }

            //Delete a list of AnimationNodes that are in no AnimationSetNodeGuidList
            foreach (XmlNode animationNode in animationNodesNotFound)
            {
                animationNode.ParentNode.RemoveChild(animationNode);
            }

            //Convert the XmlDocument to an XPathNavigator
            return XPathHelpers.BuildNavigatorFromXmlString(doc.FirstChild.OuterXml);
        }

        /// <summary>
        /// Given an animation node, use a deep clone of it to build a copy of it and resolve all of the child guids to match the clone.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private XmlNode CloneAnimationAndResolveGuids(XmlNode node)
        {
            XmlNode clone = node.Clone();
            XmlAttribute guidAttrib = clone["BaseNode"].Attributes["Guid"];
            Guid childGuid = Guid.NewGuid();
            guidAttrib.Value = childGuid.ToString();
            //resolve keyframe guids - note that the underlying data model has a flaw whereby it declared AnimationKeyframeNodeGuidList to
            //be nullable - it does not validate that the Guids in the collection are all valid - since
            //we have this issue with batch processing here, we need to be sure to update the guids in the cloned
            //list to properly point to our newly created animations keyframe nodes in the cloned node.

            //the foreach loop estimates/guesses at the underlying data model to the best of my ability,
            //but we can't guarantee that the data model won't need adjustments in order for this routine
            //to work.  Modify the data model such that
            //it remains internally consistent if you change it.
            foreach (XmlNode animationChild in clone)
            {
                XmlNode animationKeyframeAttrib = animationChild["BaseNode"];
                if (animationKeyframeAttrib != null)
                {
                    if (animationKeyframeAttrib.Attributes["xsi:type"].Value.Equals("AnimationKeyframeNode"))
                    {
                        // This assumes the clone's BaseNode has an AnimationKeyframeNodeGuidList
                        // whenever it has a keyframe child.
                        foreach (XmlNode animKeyframeGuidListGuid in clone["BaseNode"]["AnimationKeyframeNodeGuidList"].ChildNodes)
                        {
                            //this line will find the guid reference that matches the keyframe that we have ceated
                            //in the next set of lines directly.
                            if (animKeyframeGuidListGuid.InnerText.Equals(animationKeyframeAttrib.Attributes["Guid"].Value))
                            {
                                // The same new Guid is written to the list entry and to the
                                // keyframe's attribute, so the two always match.
                                animKeyframeGuidListGuid.InnerText = animationKeyframeAttrib.Attributes["Guid"].Value = (childGuid = Guid.NewGuid()).ToString();
                            }
                        }
                    }
                }
            }

            return clone;
        }

        /// <summary>
        /// Given a guid for an animation, search an AnimationSetNode list for the animation node that corresponds with it.
        /// </summary>
        /// <param name="animGuid">Guid of the animation being sought</param>
        /// <param name="animSetNodes">A List containing all animation set nodes where the animation node could be found</param>
        /// <param name="animSetGuids">An optional list of animation set Guids containing guids for animation set nodes within
        /// which the target Animation Node must be contained.  If this parameter is null, this routine will search all animation sets to find
        /// the source of the Animation Node</param>
        /// <returns>An XmlNode that is the AnimationNode corresponding to the animation Guid.</returns>
        private XmlNode FindAnimationNodeByAnimationGuid(string animGuid, List<XmlNode> animSetNodes, XmlNodeList animSetGuids = null)
        {
            List<string> animSetGuidsList = null;
            if (animSetGuids != null)
            {
                animSetGuidsList = new List<string>();
                foreach (XmlNode node in animSetGuids)
                {
                    animSetGuidsList.Add(node.InnerText);
                }
            }

            foreach (XmlNode animSetNode in animSetNodes)
            {
                XmlNode animSetBase = animSetNode.FirstChild;
                if (animSetGuidsList == null || animSetGuidsList.Contains(animSetBase.Attributes["Guid"].Value))
                {
                    foreach (XmlNode childNode in animSetNode.ChildNodes)
                    {
                        if (childNode != animSetBase)
                        {
                            XmlNode animation = childNode["BaseNode"];
                            if (animation != null)
                            {
                                if (animation.Attributes["Guid"].Value.Equals(animGuid))
                                {
                                    return childNode;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Given a guid, find the animation set node from amongst all animation set nodes
        /// that matches the guid.
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="animSetNodes"></param>
        /// <returns></returns>
        private XmlNode FindAnimationSetByGuid(string guid, List<XmlNode> animSetNodes)
        {
            // No early return, so with duplicate Guids the last matching set wins. Null is
            // returned when none match, which the caller above does not check for.
            XmlNode animationSetNode = null;
            foreach (XmlNode animSetNode in animSetNodes)
            {
                if (animSetNode.FirstChild.Attributes["Guid"].Value.Equals(guid))
                {
                    animationSetNode = animSetNode;
                }
            }

            return animationSetNode;
        }

        /// <summary>
        /// Build a new AnimationSetNode with default values for all of the properties.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private XmlElement BuildAnimationSet(XmlDocument doc)
        {
            XmlElement treeNode = doc.CreateElement("TreeNode");
            XmlElement baseNode = doc.CreateElement("BaseNode");
            baseNode.SetAttribute("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
            baseNode.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            XmlAttribute type = doc.CreateAttribute("xsi:type", "http://www.w3.org/2001/XMLSchema-instance");
            type.Value = "AnimationSetNode";
            baseNode.Attributes.Append(type);
            baseNode.SetAttribute("Guid", Guid.NewGuid().ToString());
            baseNode.SetAttribute("Name", ApplicationLayerResource.Motion_Study_Name);
            XmlElement sortIndex = doc.CreateElement("SortIndex");
            sortIndex.InnerText = "-1";
            baseNode.AppendChild(sortIndex);
            XmlElement duration = doc.CreateElement("Duration");
            duration.InnerText = "0";
            baseNode.AppendChild(duration);
            XmlElement defaultFramesPerSecond = doc.CreateElement("DefaultFramesPerSecond");
            defaultFramesPerSecond.InnerText = "30";
            baseNode.AppendChild(defaultFramesPerSecond);
            XmlElement autoSetDuration = doc.CreateElement("AutomaticallySetDurationToLastKeyframeTime");
            autoSetDuration.InnerText = "false";
            baseNode.AppendChild(autoSetDuration);
            treeNode.AppendChild(baseNode);
            return treeNode;
        }
    }
}
