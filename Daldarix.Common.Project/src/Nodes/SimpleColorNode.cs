namespace Daldarix.Common.Project.Nodes
{
    using System;
    using System.Reflection;

    using Daldarix.Common.Base.Types;

    /// <summary>
    /// This is more of a “color” but the APP freaks out if you try to import that because we have a GUI thing with the same name...
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public class SimpleColorNode : BaseNode
    {
        /// <summary>
        /// Gets or sets the element color.
        /// </summary>
        public Color3F ElementColor { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleColorNode" /> class.
        /// </summary>
        public SimpleColorNode()
        {
        }
    }

    
}
