namespace Daldarix.Common.Project.Nodes
{
    using System;
    using System.Reflection;

    /// <summary>
    /// The basic scene node.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public class SceneNode : BaseNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SceneNode" /> class.
        /// </summary>
        public SceneNode()
        {
        }
    }
}
