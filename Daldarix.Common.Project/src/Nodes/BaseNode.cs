using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Common.Project.Nodes
{
    // Root of all project nodes. XmlSerializer can only read or write a derived type through a
    // BaseNode-typed member if that type is listed in XmlInclude here. A new node type left off
    // this list cannot be serialized that way.
    [Serializable]
    [XmlInclude(typeof(AnimationPathNode))]
    [XmlInclude(typeof(AnimationKeyframeNode))]
    [XmlInclude(typeof(AnimationSetNode))]
    [XmlInclude(typeof(BackgroundNode))]
    [XmlInclude(typeof(BackgroundPlateNode))]
    [XmlInclude(typeof(BaseNode))]
    [XmlInclude(typeof(CameraNode))]
    [XmlInclude(typeof(CarInstanceNode))]
    [XmlInclude(typeof(CutPlaneNode))]
    [XmlInclude(typeof(DecalNode))]
    [XmlInclude(typeof(ForegroundPlateNode))]
    [XmlInclude(typeof(FrameSequenceAnimationNode))]
    [XmlInclude(typeof(CameraSequenceAnimationNode))]
    [XmlInclude(typeof(MaterialSequenceAnimationNode))]
    [XmlInclude(typeof(GroupedAnimationNode))]
    [XmlInclude(typeof(CameraSwitchKeyframeNode))]
    [XmlInclude(typeof(ImportSettingsNode))]
    [XmlInclude(typeof(AnimationListNode))]
    [XmlInclude(typeof(InventoryMaterialNode))]
    [XmlInclude(typeof(InventoryNode))]
    [XmlInclude(typeof(InventoryPartNode))]
    [XmlInclude(typeof(InventoryTextureNode))]
    [XmlInclude(typeof(LightSetNode))]
    [XmlInclude(typeof(LightNode))]
    [XmlInclude(typeof(ModelInstanceNode))]
    [XmlInclude(typeof(PatternInstanceNode))]
    [XmlInclude(typeof(PatternedModelInstanceNode))]
    [XmlInclude(typeof(ModelSetNode))]
    [XmlInclude(typeof(PartInstanceVariantNode))]
    [XmlInclude(typeof(ProjectNode))]
    [XmlInclude(typeof(PropInstanceNode))]
    [XmlInclude(typeof(RenderJobNode))]
    [XmlInclude(typeof(FileInfoSerializable))]
    [XmlInclude(typeof(RotationAnimationNode))]
    [XmlInclude(typeof(SceneNode))]
    [XmlInclude(typeof(WorldNode))]
    [XmlInclude(typeof(PhysicsPointNode))]
    [XmlInclude(typeof(ConfigurationNode))]
    [XmlInclude(typeof(VideoTextureAnimationNode))]
    [XmlInclude(typeof(SimpleTextureInfoNode))]
    [XmlInclude(typeof(FunctionNode))]
    [XmlInclude(typeof(MdlEnum))]
    [XmlInclude(typeof(DsPbrEnum))]
    [XmlInclude(typeof(SimpleColorNode))]
    [Obfuscation(Exclude = true)]
    public class BaseNode : IBaseNode
    {
        public BaseNode()
        {
            // A new node always gets a new GUID.
            // For cloning we'll NOT be using the copy constructor but instead use de/serialization, where
            // the particular node instance GUID will be preserved (if set), so our clone equivalence check will work.
            // That's why I set it here, so it won't be random when deserializing the class.
            Guid = Guid.NewGuid();
            // All nodes are active and enabled by default when first created.
            Active = true;
            Enabled = true;
            // Empty rather than null, so the Name attribute always has a value.
            Name = string.Empty;
            // -1 means no custom order. The default order for the node type applies.
            SortIndex = -1;
        }
        // Stored as an attribute so a loaded node keeps its saved identity instead of the fresh
        // guid from the constructor.
        [XmlAttribute]
        [Browsable(false)]
        public Guid Guid { get; set; }
        /// <summary>
        /// List of direct children this node has.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public List<BaseNode> ChildNodes => childNodes;

        // The parent and child links are XmlIgnore. A deserialized node therefore starts with no
        // children and a null parent.
        private readonly List<BaseNode> childNodes = new List<BaseNode>();
        /// <summary>
        /// Direct parent node of this node.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public BaseNode ParentNode { get; set; }
        [XmlAttribute]
        [Description("A human-readable name for this node.")]
        [Browsable(false)]
        public string Name { get; set; }
        /// <summary>
        /// Toggles on/off scenegraph processing for this node and its children.  Does
        /// not correlate to visiblity.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(true)]
        [Category("Behavior")]
        [Description("Make this object active.")]
        public bool Active { get; set; }
        /// <summary>
        /// Make this node inactive or active in the scenegraph.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(true)]
        [Category("Behavior")]
        [Description("Make this object active.")]
        public bool Enabled { get; set; }
        /// <summary>
        /// Overrides the default sort index (determined by node type)
        /// for user-customized ordering of nodes within the treeview.
        /// </summary>
        public int SortIndex { get; set; }
        /// <summary>
        /// Nice string representation breakdown of what is in this base node.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Includes the object hash so two instances with the same Guid, such as a node and its
            // clone, can be told apart in logs.
            return $"{GetType().FullName} : {Name} (Object hash:{GetHashCode()}) {Guid}";
        }
        /// <summary>
        /// Return all the node guids in this instance.
        /// </summary>
        /// <returns></returns>
        public virtual IList<Guid> GetAllReferencedNodes()
        {
            // Returns null here, not an empty list. Callers must handle null for node types that
            // do not override this.
            return null;
        }
        // Does nothing here. A node type that holds references overrides this to swap them.
        public virtual void ChangeGuidReference(Guid oldGuid, Guid newGuid)
        {
            
        }
        // The child is not removed from any earlier parent's list and is not checked for
        // duplicates. Adding the same node twice lists it twice.
        public void AddChild(BaseNode childNode)
        {
            childNodes.Add(childNode);
            childNode.ParentNode = this;
        }
    }
}
