using System.Reflection;
using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.Exchange.Scene
{
    /// <summary>
    /// Everything a provider knows about one scene node. Each kind of data is null when the node
    /// has none; a node usually carries only one or two kinds.
    /// </summary>
    [DataContract(IsReference = true)]
    [Obfuscation(Exclude = true)]
    public class SceneNodeData
    {
        public SceneNodeData(SceneNodeId sceneNodeId)
        {
            this.SceneNodeId = sceneNodeId;
            this.IsVisible = new AnimatableBool { DefaultValue = true };
            this.Opacity = new AnimatableFloat { DefaultValue = 1f };
        }

        [DataMember]
        public SceneNodeId SceneNodeId { get; private set; }

        /// <summary>
        /// True by default. A hidden node hides its whole subtree.
        /// </summary>
        [DataMember]
        public AnimatableBool IsVisible { get; set; }

        /// <summary>
        /// 1 (opaque) by default.
        /// </summary>
        [DataMember]
        public AnimatableFloat Opacity { get; set; }

        [DataMember]
        public ModelData ModelData { get; set; }

        [DataMember]
        public LocalTransformationData LocalTransformationData { get; set; }

        [DataMember]
        public MeshData MeshData { get; set; }

        [DataMember]
        public NurbsSurfaceData NurbsSurfaceData { get; set; }

        [DataMember]
        public LightData LightData { get; set; }

        [DataMember]
        public CameraData CameraData { get; set; }

        [DataMember]
        public EnvironmentData EnvironmentData { get; set; }

        [DataMember]
        public DecalData DecalData { get; set; }

        [DataMember]
        public AnimationData AnimationData { get; set; }

        [DataMember]
        public ConfigurationData ConfigurationData { get; set; }

        [DataMember]
        public BlindData BlindData { get; set; }

        /// <summary>
        /// A copy under another id that shares every data object with this one, so a change to
        /// the mesh of either shows in both.
        /// </summary>
        public SceneNodeData ShallowCloneWithId(SceneNodeId sceneNodeId)
        {
            SceneNodeData clone = (SceneNodeData)this.MemberwiseClone();
            clone.SceneNodeId = sceneNodeId;
            return clone;
        }
    }
}
