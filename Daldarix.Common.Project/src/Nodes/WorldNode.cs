namespace Daldarix.Common.Project.Nodes
{
    using System;
    using System.Reflection;

    /// <summary>
    /// The basic world node.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public class WorldNode : BaseNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WorldNode" /> class.
        /// </summary>
        public WorldNode()
        {
        }
    }
}
