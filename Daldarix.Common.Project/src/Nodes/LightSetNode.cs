namespace Daldarix.Common.Project.Nodes
{
    using System;

    /// <summary>
    /// Set of LightNodes
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class LightSetNode : BaseNode
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LightSetNode()
            : base()
        { }
    }
}
