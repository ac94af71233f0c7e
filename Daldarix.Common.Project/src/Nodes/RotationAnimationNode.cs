using System;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

using Daldarix.Common.Base.Types;
using Daldarix.Common.Project.Animation;

namespace Daldarix.Common.Project.Nodes
{
    /// <summary>
    /// The basic animation node.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public class RotationAnimationNode : AnimationNode
    {
        /// <summary>
        /// Gets or sets the animation data.
        /// </summary>
        /// <value>
        /// The animation data.
        /// </value>
        [XmlElement("__SerializableRotationAnimationData")]
        public RotationAnimationData RotationAnimationData { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="RotationAnimationNode"/> class.
        /// </summary>
        public RotationAnimationNode()
        {
        }
    }
}
